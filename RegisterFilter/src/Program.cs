using System;
using System.Diagnostics;
using System.IO;

namespace RegisterFilter
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string axPath = Path.Combine(baseDir, "IAT_YUV.ax");
                if (!File.Exists(axPath))
                {
                    return 2;
                }

                string windir = Environment.GetEnvironmentVariable("SystemRoot");
                string regsvr32 = Path.Combine(windir, "SysWOW64", "regsvr32.exe");

                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = regsvr32;
                psi.Arguments = "/s \"" + axPath + "\"";
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;

                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
            catch
            {
                return 1;
            }
        }
    }
}
