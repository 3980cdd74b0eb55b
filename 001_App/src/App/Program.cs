using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.IO;
using System.Security.Cryptography.X509Certificates;


namespace App
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
namespace App
{
    internal sealed class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Runs first so a failed signature check throws out of Main before any embedded part
            // is loaded or any option is parsed.
            StrongNameVerifier.EnsureStrongName();

            ConsoleBootstrap.Initialize();


            CommandLineOptions options = null;
            AppRunner controlFrame;
            try
            {
                options = CommandLineOptions.Create(args);
                controlFrame = new AppRunner(options);
                if (!RunnerPolicy.TestLicense(controlFrame))
                {
                    return 1;
                }
            }
            catch (Exception e )
            {
                Console.WriteLine(e.Message);
                // An exception type with a private instance field under this pooled name supplies
                // its own exit code. The field must hold an int, or the cast throws.
                FieldInfo fieldInfo = e.GetType().GetField(StringPool.DecodeString(1), BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldInfo != null)
                {
                    return (int)fieldInfo.GetValue(e);
                }
                return 1;
            }


            // Zero only when the options parse, the runner is built and the license test passes.
            return 0;
        }

        public Program()
        {
        }
    }
}
