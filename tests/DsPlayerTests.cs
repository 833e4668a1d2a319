using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using SELRABEX.raldaZo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DsPlayer on the DirectShow stand-in, playing AVI files the tests write into a preview panel that
    /// lies inside its form, the video window's owner.
    /// </summary>
    public class DsPlayerTests : IDisposable
    {
        private readonly Form _form = new Form { ClientSize = new Size(380, 260) };
        private readonly Panel _panel = new Panel { Location = new Point(40, 10), Size = new Size(320, 240) };
        private readonly DsPlayer _player;
        private readonly string _dir = TestUtil.TempDir("dsplayer");
        private int _ready, _offline, _stopping;
        private Bitmap _grab;

        public DsPlayerTests()
        {
            _form.Controls.Add(_panel);
            _form.Show();
            _player = new DsPlayer(_panel, _form.Handle);
            _player.Ready += () => _ready++;
            _player.Offline += () => _offline++;
            _player.Stopping += () => _stopping++;
            _player.CaptureComplete += bmp => _grab = bmp;
        }

        public void Dispose()
        {
            _player.Dispose();
            _form.Dispose();
            GC.Collect();
        }

        /// <summary>2 s at 25 fps, 160x120; frame n has its white bar at x = 4n; the bottom 10 rows are black.</summary>
        private string Avi()
        {
            string path = TestUtil.WriteAvi(Path.Combine(_dir, "clip.avi"), 160, 120, 25, 50);
            byte[] bytes = File.ReadAllBytes(path);
            int stride = 160 * 3;
            for (int at = IndexOf(bytes, "movi") + 4; at + 8 <= bytes.Length && Encoding.ASCII.GetString(bytes, at, 4) == "00db"; at += 8 + stride * 120)
                Array.Clear(bytes, at + 8, stride * 10); // DIB rows are stored bottom-up
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private static int IndexOf(byte[] bytes, string text)
        {
            for (int i = 0; i + text.Length <= bytes.Length; i++)
                if (Encoding.ASCII.GetString(bytes, i, text.Length) == text)
                    return i;
            return -1;
        }

        private Bitmap Grab()
        {
            _grab = null;
            _player.CaptureFrame();
            Assert.NotNull(_grab);
            return _grab;
        }

        private static bool IsBarAt(Bitmap bmp, int x)
        {
            return bmp.GetPixel(x, 50).R == 255 && bmp.GetPixel(x + 12, 50).R == 96;
        }

        [Fact]
        public void PlayFile_CuesTheFirstFrameAndReportsTheFile()
        {
            _player.PlayFile(Avi());

            Assert.Equal(1, _ready);
            Assert.Equal(0, _offline);
            Assert.Equal(2.0, _player.Duration.TotalSeconds, 3);
            Assert.InRange(_player.Position.TotalSeconds, 0, 0.05);
            Assert.Equal(160, _player.FrameWidth);
            Assert.Equal(120, _player.FrameHeight);
            Assert.Equal(1, _player.CurrentFrame);
            Assert.False(_player.Playing);
            // The cued frame shows in the panel (stretched to it): grey, with the bar at the left edge.
            Assert.True(TestUtil.Pump(() => ScreenPixel(200, 120).R == 96 && ScreenPixel(4, 120).R == 255, 3000));
        }

        private Color ScreenPixel(int x, int y)
        {
            using (Bitmap pixel = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(pixel))
                    g.CopyFromScreen(_panel.PointToScreen(new Point(x, y)), Point.Empty, new Size(1, 1));
                return pixel.GetPixel(0, 0);
            }
        }

        [Fact]
        public void PlayPauseStop_MoveHoldAndRewind_AndPlaybackStopsAtTheEnd()
        {
            _player.PlayFile(Avi());

            _player.Play();
            Assert.True(_player.Playing);
            TestUtil.Wait(1000);
            _player.Pause();
            Assert.True(_player.Paused);
            double held = _player.Position.TotalSeconds;
            Assert.InRange(held, 0.7, 1.5);
            Assert.InRange(_player.CurrentFrame, 15, 40);
            Assert.InRange(_player.AvgFrameRate, 22, 27);
            TestUtil.Wait(300);
            Assert.Equal(held, _player.Position.TotalSeconds);

            _player.Stop();
            Assert.Equal(1, _stopping);
            Assert.True(_player.Stopped);
            Assert.Equal(TimeSpan.Zero, _player.Position);

            // Played to the end, the player's own timer stops it and rewinds.
            _player.Play();
            Assert.True(TestUtil.Pump(() => _player.Stopped, 4000));
            Assert.Equal(2, _stopping);
            Assert.Equal(TimeSpan.Zero, _player.Position);
        }

        [Fact]
        public void Seek_MovesRelativelyAndShowsTheFrameThere()
        {
            _player.PlayFile(Avi());

            _player.Seek(1.0);
            Assert.InRange(_player.Position.TotalSeconds, 1.0, 1.03);
            Assert.True(IsBarAt(Grab(), 100));

            _player.Seek(-0.4);
            Assert.InRange(_player.Position.TotalSeconds, 0.6, 0.63);
            Assert.True(IsBarAt(Grab(), 60));
        }

        [Fact]
        public void CaptureFrame_RaisesCaptureCompleteWithTheUprightFrame()
        {
            _player.PlayFile(Avi());

            Bitmap bmp = Grab();

            Assert.Equal(new Size(160, 120), bmp.Size);
            Assert.True(IsBarAt(bmp, 0));
            Assert.Equal(96, bmp.GetPixel(80, 2).R);
            Assert.Equal(0, bmp.GetPixel(80, 117).R);
        }

        [Fact]
        public void CaptureFrame_ReleasesTheBitmapItMakes()
        {
            _player.PlayFile(TestUtil.WriteAvi(Path.Combine(_dir, "large.avi"), 640, 480, 25, 2));
            Grab().Dispose();
            long before = Memory();
            for (int i = 0; i < 40; i++)
                Grab().Dispose();
            // Each 640x480 bitmap left behind would hold 0.9 MB.
            Assert.InRange(Memory() - before, long.MinValue, 12 << 20);
        }

        private static long Memory()
        {
            using (Process self = Process.GetCurrentProcess())
                return self.WorkingSet64;
        }

        [Fact]
        public void PlayFile_WithNoHandlersAttached_LoadsAGoodFileAndThrowsTheFailureOfABadOne()
        {
            string text = Path.Combine(_dir, "notes.avi");
            File.WriteAllText(text, "not a video");
            using (DsPlayer player = new DsPlayer(_panel, _form.Handle))
            {
                player.PlayFile(Avi());
                Assert.Equal(2.0, player.Duration.TotalSeconds, 3);
                Assert.IsType<COMException>(Assert.ThrowsAny<Exception>(() => player.PlayFile(text)));
            }
        }

        [Fact]
        public void PlayFile_OfAFileThatIsNotVideo_RaisesOfflineAndThrows()
        {
            string wav = Path.Combine(_dir, "sound.wav");
            using (BinaryWriter w = new BinaryWriter(File.Create(wav), Encoding.ASCII))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 800); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(800); w.Write(new byte[800]);
            }
            string text = Path.Combine(_dir, "notes.avi");
            File.WriteAllText(text, "not a video");

            Exception audio = Assert.ThrowsAny<Exception>(() => _player.PlayFile(wav));
            Assert.Equal("SELRABEX.raldaZo.NotSupportedException", audio.GetType().FullName);
            Assert.Contains("The media is not supported", audio.Message);
            Assert.Equal(1, _offline);
            Assert.IsType<COMException>(Assert.ThrowsAny<Exception>(() => _player.PlayFile(text)));
            Assert.Equal(2, _offline);
            Assert.Equal(0, _ready);
            Assert.Equal(TimeSpan.Zero, _player.Duration);
        }

        [Fact]
        public void WithNoFile_ReportsZeroAndIgnoresTheControls()
        {
            _player.Play();
            _player.Pause();
            _player.Stop();
            _player.Seek(1);
            _player.CaptureFrame();

            Assert.Equal(TimeSpan.Zero, _player.Position);
            Assert.Equal(TimeSpan.Zero, _player.Duration);
            Assert.Equal(0, _player.AvgFrameRate);
            Assert.Equal(0, _player.CurrentFrame);
            Assert.Equal(0, _player.FrameWidth);
            Assert.False(_player.Playing);
            Assert.Null(_grab);
            Assert.Equal(0, _stopping);
        }
    }
}
