namespace App
{
    /// <summary>
    /// Runs after the signed-build check and before any option is parsed.
    /// </summary>
    internal static class ConsoleBootstrap
    {
        internal static void Initialize()
        {
            EmbeddedAssemblyLoader.Touch();
        }
    }
}
