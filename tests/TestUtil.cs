using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// WinForms, the registry, the settings and LibVLC are process-wide here, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Message pumping, dialog answering and test media shared by the tests.</summary>
    internal static class TestUtil
    {
        /// <summary>Pumps messages until the condition holds or the time runs out; returns the condition.</summary>
        public static bool Pump(Func<bool> until, int timeoutMs = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!until())
            {
                if (sw.ElapsedMilliseconds > timeoutMs)
                    return until();
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>Pumps messages for the given time.</summary>
        public static void Wait(int ms)
        {
            Pump(() => false, ms);
        }

        /// <summary>The text of a message box form under Mono (MessageBox+MessageBoxForm), else its caption.</summary>
        public static string DialogText(Form f)
        {
            FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return fi != null ? (string)fi.GetValue(f) : f.Text;
        }

        /// <summary>
        /// Answers every dialog that opens while it is in use: the handler sees each new modal form once
        /// (message boxes and the project's dialogs) and returns the result to close it with, or null to
        /// leave it open. The texts of the dialogs seen are kept in Seen.
        /// </summary>
        public sealed class DialogAnswerer : IDisposable
        {
            private readonly Timer _timer = new Timer { Interval = 100 };
            private readonly HashSet<Form> _handled = new HashSet<Form>();
            private readonly HashSet<Form> _before;
            public readonly List<string> Seen = new List<string>();

            public DialogAnswerer(Func<Form, DialogResult?> answer)
            {
                _before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
                _timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (_before.Contains(f) || _handled.Contains(f) || !f.Visible || !f.Modal)
                            continue;
                        _handled.Add(f);
                        Seen.Add(DialogText(f));
                        DialogResult? r = answer(f);
                        if (r.HasValue)
                        {
                            f.DialogResult = r.Value;
                            f.Close();
                        }
                    }
                };
                _timer.Start();
            }

            public void Dispose()
            {
                _timer.Stop();
                _timer.Dispose();
            }
        }

        /// <summary>Answers every dialog with the same result.</summary>
        public static DialogAnswerer Answer(DialogResult result)
        {
            return new DialogAnswerer(f => result);
        }

        /// <summary>The tests' scratch folder; what an earlier run left there is removed first.</summary>
        private static readonly string Root = ClearedRoot();

        private static string ClearedRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "velteDorTests");
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            return root;
        }

        public static string TempDir(string name)
        {
            string dir = Path.Combine(Root, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Writes an uncompressed 24-bit AVI of the given size, rate and length whose frames are a grey
        /// background with a white bar that moves one step per frame; frame n has its bar at x = n * 4.
        /// </summary>
        public static string WriteAvi(string path, int width, int height, int fps, int frames)
        {
            int stride = (width * 3 + 3) & ~3;
            int frameSize = stride * height;
            using (BinaryWriter w = new BinaryWriter(File.Create(path), Encoding.ASCII))
            {
                int moviSize = 4 + frames * (8 + frameSize);
                int hdrlSize = 4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40));
                int riffSize = 4 + (8 + hdrlSize) + (8 + moviSize) + (8 + frames * 16);
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(riffSize); w.Write(Encoding.ASCII.GetBytes("AVI "));
                w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(hdrlSize); w.Write(Encoding.ASCII.GetBytes("hdrl"));
                w.Write(Encoding.ASCII.GetBytes("avih")); w.Write(56);
                w.Write(1000000 / fps); w.Write(frameSize * fps); w.Write(0); w.Write(0x10);
                w.Write(frames); w.Write(0); w.Write(1); w.Write(frameSize);
                w.Write(width); w.Write(height); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(4 + (8 + 56) + (8 + 40)); w.Write(Encoding.ASCII.GetBytes("strl"));
                w.Write(Encoding.ASCII.GetBytes("strh")); w.Write(56);
                w.Write(Encoding.ASCII.GetBytes("vids")); w.Write(Encoding.ASCII.GetBytes("DIB "));
                w.Write(0); w.Write((short)0); w.Write((short)0); w.Write(0);
                w.Write(1); w.Write(fps); w.Write(0); w.Write(frames); w.Write(frameSize); w.Write(-1); w.Write(0);
                w.Write((short)0); w.Write((short)0); w.Write((short)width); w.Write((short)height);
                w.Write(Encoding.ASCII.GetBytes("strf")); w.Write(40);
                w.Write(40); w.Write(width); w.Write(height); w.Write((short)1); w.Write((short)24);
                w.Write(0); w.Write(frameSize); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
                w.Write(Encoding.ASCII.GetBytes("LIST")); w.Write(moviSize); w.Write(Encoding.ASCII.GetBytes("movi"));
                byte[] frame = new byte[frameSize];
                for (int n = 0; n < frames; n++)
                {
                    for (int y = 0; y < height; y++)
                        for (int x = 0; x < width; x++)
                        {
                            byte v = (x >= (n * 4) % width && x < (n * 4) % width + 8) ? (byte)255 : (byte)96;
                            int i = y * stride + x * 3;
                            frame[i] = frame[i + 1] = frame[i + 2] = v;
                        }
                    w.Write(Encoding.ASCII.GetBytes("00db")); w.Write(frameSize); w.Write(frame);
                }
                w.Write(Encoding.ASCII.GetBytes("idx1")); w.Write(frames * 16);
                for (int n = 0; n < frames; n++)
                {
                    w.Write(Encoding.ASCII.GetBytes("00db")); w.Write(0x10); w.Write(4 + n * (8 + frameSize)); w.Write(frameSize);
                }
            }
            return path;
        }
    }
}
