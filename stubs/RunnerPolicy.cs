// Stand-in for the licence test. No licence logic or key ships with this code, so this
// stand-in refuses every runner; nothing here or elsewhere makes it pass.
namespace App
{
    internal static class RunnerPolicy
    {
        internal static bool TestLicense(AppRunner runner)
        {
            return false;
        }
    }
}
