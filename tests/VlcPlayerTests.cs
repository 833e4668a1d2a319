using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LibVLCSharp.Shared;
using SELRABEX.raldaZo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A VLCPlayer on a panel of a shown form, with the events it raised counted by name. LibVLC
    /// raises them on its own threads, so waits pump messages.
    /// </summary>
    internal sealed class VlcHost : IDisposable
    {
        public readonly Form Form = new Form { ClientSize = new Size(320, 240) };
        public readonly VLCPlayer Player;
        public readonly System.Collections.Concurrent.ConcurrentQueue<string> Events = new System.Collections.Concurrent.ConcurrentQueue<string>();
        public Bitmap Grab;

        public VlcHost()
        {
            Panel panel = new Panel { Dock = DockStyle.Fill };
            Form.Controls.Add(panel);
            Form.Show();
            Player = new VLCPlayer(panel);
            Player.Ready += () => Events.Enqueue("Ready");
            Player.Offline += () => Events.Enqueue("Offline");
            Player.MediaPlaying += () => Events.Enqueue("MediaPlaying");
            Player.Pausing += () => Events.Enqueue("Pausing");
            Player.Stopping += () => Events.Enqueue("Stopping");
            Player.CaptureComplete += (bmp, real, published) => Grab = bmp;
        }

        public int Count(string name) => Events.Count(e => e == name);

        /// <summary>Loads a file and waits until it is paused on its first frame.</summary>
        public void Load(string file)
        {
            Player.PlayFile(file);
            Assert.True(TestUtil.Pump(() => Count("Ready") > 0 && Player.Paused), "not loaded: " + string.Join(",", Events));
        }

        /// <summary>Plays and waits until the position moves.</summary>
        public void PlayOn()
        {
            Player.Play();
            Assert.True(TestUtil.Pump(() => Player.Position.TotalMilliseconds > 200));
        }

        public MediaPlayer Native => NativeOf(Player);

        /// <summary>The LibVLC player behind a VLCPlayer.</summary>
        public static MediaPlayer NativeOf(VLCPlayer player) => (MediaPlayer)typeof(VLCPlayer).GetField("_mediaPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player);

        public void Dispose()
        {
            Player.Stop();
            Player.Dispose();
            Form.Close();
            Form.Dispose();
        }

        /// <summary>An MPEG-2 transport stream of the test pattern, made with LibVLC from a WriteAvi file.</summary>
        public static string WriteTs(string dir, int seconds)
        {
            string avi = TestUtil.WriteAvi(Path.Combine(dir, "src.avi"), 160, 120, 10, seconds * 10);
            string ts = Path.Combine(dir, "src.ts");
            using (LibVLC lib = new LibVLC("--no-audio"))
            using (MediaPlayer mp = new MediaPlayer(lib))
            using (ManualResetEventSlim ended = new ManualResetEventSlim())
            {
                mp.EndReached += (s, e) => ended.Set();
                mp.Media = new Media(lib, avi, FromType.FromPath, $":sout=#transcode{{vcodec=mp2v,vb=800}}:std{{access=file,mux=ts,dst='{ts}'}}");
                mp.Play();
                Assert.True(ended.Wait(30000));
                mp.Stop();
            }
            return ts;
        }

        /// <summary>True when the file is a transport stream: sync bytes every 188 bytes.</summary>
        public static bool IsTs(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            return b.Length >= 188 * 10 && Enumerable.Range(0, b.Length / 188).All(i => b[i * 188] == 0x47);
        }
    }

    /// <summary>Serves one file over HTTP on 127.0.0.1 to every request, as a network stream.</summary>
    internal sealed class StreamServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly string Url;

        public StreamServer(string file)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/live.ts";
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            byte[] data = File.ReadAllBytes(file);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = _listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try
                            {
                                c.Response.ContentType = "video/mp2t";
                                c.Response.ContentLength64 = data.Length;
                                c.Response.OutputStream.Write(data, 0, data.Length);
                                c.Response.Close();
                            }
                            catch { }
                        });
                    }
                }
                catch { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() => _listener.Close();
    }

    public class VlcPlayerTests
    {
        private readonly string _dir = TestUtil.TempDir("vlc");

        private string Avi() => TestUtil.WriteAvi(Path.Combine(_dir, "clip.avi"), 160, 120, 25, 250);

        [Fact]
        public void PlayFileLoadsPausedWithDurationRateAndSize()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Load(Avi());
                Assert.Equal(1, h.Count("Ready"));
                Assert.Equal(TimeSpan.FromSeconds(10), h.Player.Duration);
                Assert.Equal(25, h.Player.PublishedFrameRate);
                Assert.Equal(25, h.Player.AvgFrameRate);
                Assert.Equal(new Size(160, 120), new Size(h.Player.FrameWidth, h.Player.FrameHeight));
                Assert.Equal("LibVLC", h.Player.Decoder);
                TestUtil.Wait(500);
                Assert.True(h.Player.Paused);
                Assert.True(h.Player.IsMediaLoaded);
                // The cue's Play is part of the load: the controls would lock the tab as if playing.
                Assert.Equal(0, h.Count("MediaPlaying"));
            }
        }

        [Fact]
        public void PlayPauseAndStopRaiseTheirEvents()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Load(Avi());
                int playing = h.Count("MediaPlaying");
                h.PlayOn();
                Assert.True(h.Player.Playing && h.Player.ReadyForCapture);
                Assert.True(TestUtil.Pump(() => h.Count("MediaPlaying") > playing));
                Assert.True(h.Player.CurrentFrame > 0);

                h.Player.Pause();
                Assert.Equal(1, h.Count("Pausing"));
                Assert.True(TestUtil.Pump(() => h.Player.Paused));
                // Paused, the position and frame stay where playback stopped, for the frame box and grabs.
                Assert.True(h.Player.Position.TotalMilliseconds > 200 && h.Player.CurrentFrame > 0, "at " + h.Player.Position);

                h.Player.Stop();
                Assert.Equal(1, h.Count("Stopping"));
                Assert.True(TestUtil.Pump(() => h.Player.Stopped));
            }
        }

        [Fact]
        public void SetPositionSeekExAndPlaybackRateMoveThePosition()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Load(Avi());
                h.PlayOn();
                h.Player.SetPosition(2);
                Assert.True(TestUtil.Pump(() => Math.Abs(h.Player.Position.TotalSeconds - 2) < 0.5), "at " + h.Player.Position);

                // The held seek buttons step by 2 s every tick: two steps go 4 s on from here.
                double from = h.Player.Position.TotalSeconds;
                h.Player.SeekEx(2);
                h.Player.SeekEx(2);
                Assert.True(TestUtil.Pump(() => h.Player.Position.TotalSeconds - from > 3.5), "at " + h.Player.Position);
                Assert.True(h.Player.Position.TotalSeconds - from < 5, "at " + h.Player.Position);
                h.Player.SeekEx(-2);
                Assert.True(TestUtil.Pump(() => h.Player.Position.TotalSeconds - from < 2.7), "at " + h.Player.Position);

                // At rate 2, two seconds of video go by in about one; at rate 1 they would take two.
                h.Player.SetPlaybackrate(2);
                Assert.Equal(2f, h.Native.Rate);
                from = h.Player.Position.TotalSeconds;
                System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
                Assert.True(TestUtil.Pump(() => h.Player.Position.TotalSeconds - from >= 2, 4000), "at " + h.Player.Position);
                Assert.InRange(clock.ElapsedMilliseconds, 500, 1700);
            }
        }

        [Fact]
        public void WideAspectAndCaptureFrameWork()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Load(Avi());
                h.Player.SwitchToWideAspect(true);
                Assert.Equal("16:9", h.Native.AspectRatio);
                h.Player.SwitchToWideAspect(false);
                Assert.Equal("4:3", h.Native.AspectRatio);

                // Paused at the start: the white bar of the first frames stands left of x 16 on grey.
                Assert.Null(h.Player.CaptureFrame());
                Assert.True(TestUtil.Pump(() => h.Grab != null));
                Assert.Equal(new Size(160, 120), h.Grab.Size);
                Assert.True(h.Grab.GetPixel(8, 60).R > 200 && h.Grab.GetPixel(40, 60).R < 140);
            }
        }

        [Fact]
        public void ActionsAreIgnoredWithoutMediaAndWhileLoading()
        {
            using (VlcHost h = new VlcHost())
            {
                // No media: nothing plays and nothing throws; Pausing and Stopping are still raised.
                h.Player.Play();
                h.Player.Pause();
                h.Player.SeekEx(2);
                h.Player.SwitchToWideAspect(true);
                h.Player.CaptureFrame();
                h.Player.Stop();
                TestUtil.Wait(300);
                Assert.Equal(new[] { "Pausing", "Stopping" }, h.Events);
                Assert.True(h.Player.Stopped);
                Assert.Null(h.Native.AspectRatio);
                Assert.Null(h.Grab);

                // While the file loads, Pause is ignored, so the load still ends paused.
                h.Player.PlayFile(Avi());
                h.Player.Pause();
                Assert.True(h.Player.Stopped);
                Assert.Equal(0, h.Player.CurrentFrame);
                Assert.True(TestUtil.Pump(() => h.Count("Ready") > 0 && h.Player.Paused));
                Assert.Equal(1, h.Count("Pausing"));
            }
        }

        [Fact]
        public void MissingFileLeavesItOffline()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Player.PlayFile(Path.Combine(_dir, "missing.avi"));
                TestUtil.Wait(1000);
                h.Player.Play();
                TestUtil.Wait(500);
                Assert.Empty(h.Events);
                Assert.False(h.Player.Playing);
                Assert.True(h.Player.Stopped);
                Assert.False(h.Player.IsMediaLoaded);
                Assert.Equal(TimeSpan.Zero, h.Player.Duration);
            }
        }

        [Fact]
        public void MissingFileAfterALoadLeavesThePlayerResponding()
        {
            using (VlcHost h = new VlcHost())
            {
                h.Load(Avi());
                h.Player.PlayFile(Path.Combine(_dir, "missing.avi"));
                // Nothing is loaded in its place: the file already loaded still answers and plays.
                Assert.True(h.Player.Paused);
                h.PlayOn();
                Assert.True(h.Player.Playing);
            }
        }

        [Fact]
        public void PlaysANetworkStreamAndRecordsItToAFileThatPlays()
        {
            string rec = Path.Combine(_dir, "rec.mp4");
            using (StreamServer server = new StreamServer(VlcHost.WriteTs(_dir, 20)))
            using (VlcHost h = new VlcHost())
            {
                h.Player.PlayNetworkStream(server.Url);
                Assert.True(TestUtil.Pump(() => h.Count("MediaPlaying") > 0 && h.Player.Playing));
                Assert.Equal(1, h.Count("Ready"));
                Assert.True(TestUtil.Pump(() => h.Player.Position.TotalSeconds > 0.5));
                Assert.False(h.Player.StreamRecording);

                h.Player.RecordStreamStart(rec);
                Assert.True(h.Player.StreamRecording);
                Assert.True(TestUtil.Pump(() => File.Exists(rec) && new FileInfo(rec).Length > 100000));
                h.Player.RecordStreamStop();
                Assert.False(h.Player.StreamRecording);
                Assert.True(h.Player.Playing);
            }
            Assert.True(VlcHost.IsTs(rec));
            using (VlcHost h = new VlcHost())
            {
                h.Load(rec);
                Assert.True(h.Player.Duration.TotalSeconds > 1);
            }
        }
    }
}
