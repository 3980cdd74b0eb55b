/*
 * Starts the built 001_App.exe under mono with the argument run. The run must stop at strong-name
 * validation: the combined output must contain the runtime's failure message, and the exit code
 * must be nonzero.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    public class AppStartTests
    {
        [Fact]
        public void StartEndsAtTheSignedBuildCheck()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "001_App.exe") + "\" run")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();

                Assert.Contains("Strong name validation for the assembly '001_App'  failed", output);
                Assert.NotEqual(0, process.ExitCode);
            }
        }
    }
}
