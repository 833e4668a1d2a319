using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>RegisterFilter.exe run under Mono from its own folder, with the regsvr32 stand-in in stubs/windows.</summary>
    public class RegisterFilterTests
    {
        /// <summary>Copies the program to a new folder, puts an IAT_YUV.ax with the given text beside it (none when null) and runs it.</summary>
        private static int Run(string ax, bool systemRoot)
        {
            string dir = TestUtil.TempDir("RegisterFilter");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RegisterFilter.exe"), Path.Combine(dir, "RegisterFilter.exe"));
            if (ax != null)
                File.WriteAllText(Path.Combine(dir, "IAT_YUV.ax"), ax);
            ProcessStartInfo psi = new ProcessStartInfo("mono", "RegisterFilter.exe") { WorkingDirectory = dir, UseShellExecute = false };
            psi.EnvironmentVariables.Remove("SystemRoot");
            if (systemRoot)
                psi.EnvironmentVariables["SystemRoot"] = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "windows"));
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(30000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void RegistersTheModuleBesideTheExe()
        {
            Assert.Equal(0, Run("MZ module", true));
        }

        [Theory]
        [InlineData(null, true, 2)]          // no IAT_YUV.ax beside the exe
        [InlineData("MZ module", false, 1)]  // no SystemRoot: the exception path
        [InlineData("not a module", true, 3)] // regsvr32 refuses the file: its exit code is passed on
        public void ReportsFailuresByExitCode(string ax, bool systemRoot, int expected)
        {
            Assert.Equal(expected, Run(ax, systemRoot));
        }
    }
}
