using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SELRABEX.raldaZo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Vmr9Player as the controls create it (panel, host handle, the preferred source), on the
    /// DirectShow stand-in with AVI files the tests write.
    /// </summary>
    public class Vmr9PlayerTests : IDisposable
    {
        private readonly Form _form = new Form { ClientSize = new Size(320, 240) };
        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill };
        private readonly Vmr9Player _player;
        private readonly string _dir = TestUtil.TempDir("vmr9player");
        private int _ready, _offline, _playing, _stopping;
        private Bitmap _grab;
        private long _grabFrame = -1;

        public Vmr9PlayerTests()
        {
            _form.Controls.Add(_panel);
            _form.Show();
            _player = new Vmr9Player(_panel, _form.Handle, "FFMPEG");
            _player.Ready += () => _ready++;
            _player.Offline += () => _offline++;
            _player.MediaPlaying += () => _playing++;
            _player.Stopping += () => _stopping++;
            _player.CaptureComplete += (bmp, real, published) => { _grab = bmp; _grabFrame = published; };
        }

        public void Dispose()
        {
            _player.Dispose();
            _form.Dispose();
        }

        /// <summary>160x120 at 25 fps; frame n has its white bar at x = 4n.</summary>
        private string Avi(int frames)
        {
            return TestUtil.WriteAvi(Path.Combine(_dir, "clip.avi"), 160, 120, 25, frames);
        }

        /// <summary>The bar of the frame shown starts at x: white there, grey past its 8 pixels.</summary>
        private Bitmap GrabWithBarAt(int x)
        {
            _grab = null;
            Assert.Null(_player.CaptureFrame(false));
            Assert.NotNull(_grab);
            Assert.Equal(new Size(160, 120), _grab.Size);
            Assert.Equal(255, _grab.GetPixel(x, 60).R);
            Assert.Equal(96, _grab.GetPixel(x + 12, 60).R);
            return _grab;
        }

        [Fact]
        public void PlayFile_CuesTheFirstFramePausedThroughThePreferredDecoder()
        {
            _player.PlayFile(Avi(50));

            Assert.Equal(1, _ready);
            Assert.True(_player.Paused && !_player.Playing && _player.ReadyForCapture);
            Assert.Equal(2.0, _player.Duration.TotalSeconds, 3);
            Assert.Equal(25.0, _player.PublishedFrameRate, 3);
            Assert.Equal(160, _player.FrameWidth);
            Assert.Equal(120, _player.FrameHeight);
            Assert.Equal("FFMPEG", _player.Decoder);
            GrabWithBarAt(0);
            Assert.Equal(0, _grabFrame);
        }

        [Fact]
        public void PlayThenStopRewinds_AndPlaybackStopsAtTheEnd()
        {
            _player.PlayFile(Avi(15));
            _player.Play();
            Assert.Equal(1, _playing);
            Assert.True(_player.Playing);
            Assert.True(TestUtil.Pump(() => _player.Position.TotalSeconds > 0.2, 3000));
            _player.Stop();
            Assert.Equal(1, _stopping);
            Assert.Equal(0, _player.Position.TotalSeconds);
            Assert.False(_player.Playing || _player.Paused);

            // 0.6 s of video: the player stops by itself at the end and rewinds.
            _player.Play();
            Assert.True(TestUtil.Pump(() => _stopping == 2, 5000));
            Assert.Equal(0, _player.Position.TotalSeconds);
            Assert.False(_player.Playing);
        }

        [Fact]
        public void SetPositionIsAbsolute_SeekExStepsFromTheCurrentPosition_BothWithinTheFile()
        {
            _player.PlayFile(Avi(100));
            _player.SetPosition(1.0);
            Assert.Equal(1.0, _player.Position.TotalSeconds, 3);
            Assert.Equal(25, _player.CurrentPublishedFrame);
            GrabWithBarAt(100);

            // The held seek buttons step by 2 s.
            _player.SeekEx(2);
            Assert.Equal(3.0, _player.Position.TotalSeconds, 3);
            _player.SeekEx(-2);
            _player.SeekEx(-2);
            Assert.Equal(0, _player.Position.TotalSeconds, 3);
            _player.SeekEx(9);
            Assert.Equal(4.0, _player.Position.TotalSeconds, 3);
        }

        [Fact]
        public void SetPlaybackrate_ChangesTheSpeedAndDirection()
        {
            _player.PlayFile(Avi(250));
            _player.SetPosition(5);
            _player.Play();
            _player.SetPlaybackrate(2);
            TestUtil.Wait(1000);
            double forward = _player.Position.TotalSeconds - 5;
            _player.SetPlaybackrate(-2);
            double from = _player.Position.TotalSeconds;
            TestUtil.Wait(1000);
            double back = from - _player.Position.TotalSeconds;
            _player.Stop();
            Assert.InRange(forward, 1.5, 2.6);
            Assert.InRange(back, 1.5, 2.6);
        }

        [Fact]
        public void ThePreferenceFallsBackToTheGraphsChoice_AndAppliesToTheNextFile()
        {
            string clip = Avi(25);
            _player.UpdateUserSourcePref = "NoSuchDecoder";
            _player.PlayFile(clip);
            Assert.Equal("DirectShow", _player.Decoder);
            GrabWithBarAt(0);

            _player.UpdateUserSourcePref = "LAV";
            _player.PlayFile(clip, true);
            Assert.Equal("DirectShow", _player.Decoder);
            _player.PlayFile(clip);
            Assert.Equal("LAV", _player.Decoder);
            Assert.Equal(3, _ready);
        }

        [Fact]
        public void AnUnsupportedFileThrowsWithoutGoingOffline_AndReleaseFreesTheFile()
        {
            string text = Path.Combine(_dir, "notes.avi");
            File.WriteAllText(text, "not a video");
            Exception ex = Assert.ThrowsAny<Exception>(() => _player.PlayFile(text));
            Assert.StartsWith("The media is not supported.", ex.Message);
            // Offline would disable the controls' video tab; a failed load only throws.
            Assert.Equal(0, _offline);
            Assert.Equal(0, _ready);
            Assert.False(_player.ReadyForCapture);
            Assert.Null(_player.CaptureFrame(false));

            string clip = Avi(25);
            _player.PlayFile(clip);
            Assert.Equal(1, _ready);
            _player.ReleaseFile();
            File.Delete(clip);
            Assert.False(File.Exists(clip));
            Assert.Equal(TimeSpan.Zero, _player.Duration);
            Assert.Equal("", _player.Decoder);
        }
    }
}
