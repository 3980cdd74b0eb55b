namespace App
{
    /// <summary>
    /// Holds the command-line arguments.
    /// </summary>
    internal sealed class CommandLineOptions
    {
        internal readonly string[] Arguments;

        private CommandLineOptions(string[] args)
        {
            this.Arguments = args;
        }

        internal static CommandLineOptions Create(string[] args)
        {
            return new CommandLineOptions(args);
        }
    }

    /// <summary>
    /// Holds the options the licence test is run against.
    /// </summary>
    internal sealed class AppRunner
    {
        internal readonly CommandLineOptions Options;

        internal AppRunner(CommandLineOptions options)
        {
            this.Options = options;
        }
    }
}
