using System;
using System.CodeDom.Compiler;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.CSharp;
using ViewlineUtils;
using Xunit;

namespace Tests
{
    /// <summary>RemoteInstaller called as the settings dialog and the compressor scan call it, against a zip served on 127.0.0.1.</summary>
    public class RemoteInstallerTests
    {
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string Url(int port)
        {
            return "http://127.0.0.1:" + port + "/latestinstallers/xvid-installer.zip";
        }

        /// <summary>Answers one request on the port with a zip holding the file under the entry name.</summary>
        private static HttpListener Serve(int port, string entry, string file)
        {
            byte[] zip;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive z = new ZipArchive(ms, ZipArchiveMode.Create, true))
                    z.CreateEntryFromFile(file, entry);
                zip = ms.ToArray();
            }
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            http.BeginGetContext(ar =>
            {
                HttpListenerContext c = http.EndGetContext(ar);
                c.Response.OutputStream.Write(zip, 0, zip.Length);
                c.Response.Close();
            }, null);
            return http;
        }

        [Fact]
        public void DownloadsUnpacksAndRunsTheInstaller()
        {
            // Under Mono, Process.Start runs a managed exe (an unpacked script would lack its run bit).
            // The installer takes a while, so the mark is there on return only if the call waited for it.
            string dir = TestUtil.TempDir("RemoteInstaller");
            string setup = Path.Combine(dir, "setup.exe");
            CompilerResults cr = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = setup },
                "class Setup { static void Main() { System.Threading.Thread.Sleep(500); System.IO.File.WriteAllText(\"installed.txt\", \"xvid\"); } }");
            Assert.Empty(cr.Errors);
            string work = Path.Combine(dir, "ViewlineUpdates");
            int port = FreePort();
            using (Serve(port, "xvid/setup.exe", setup))
            using (TestUtil.DialogAnswerer a = TestUtil.Answer(DialogResult.OK))
            {
                new RemoteInstaller(work).InstallRemoteSetup(Url(port), true);
                Assert.Empty(a.Seen);
            }
            Assert.Equal("xvid", File.ReadAllText(Path.Combine(work, "xvid-installer", "installed.txt")));
        }

        [Theory]
        [InlineData(false)] // nothing answers at the address
        [InlineData(true)]  // the zip holds no installer
        public void FailuresAreReportedNotThrown(bool serve)
        {
            string dir = TestUtil.TempDir("RemoteInstaller");
            string readme = Path.Combine(dir, "readme.txt");
            File.WriteAllText(readme, "no installer here");
            int port = FreePort();
            using (serve ? Serve(port, "readme.txt", readme) : null)
            using (TestUtil.DialogAnswerer a = TestUtil.Answer(DialogResult.OK))
            {
                new RemoteInstaller(Path.Combine(dir, "ViewlineUpdates")).InstallRemoteSetup(Url(port), true);
                Assert.Single(a.Seen, s => s.StartsWith("The installer could not be downloaded and started."));
            }
        }
    }
}
