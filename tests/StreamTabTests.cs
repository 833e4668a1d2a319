using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SELRABEX.raldaZo;
using velteDor;
using velteDor.uCtrl;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The controls' stream tab (both controls) and LargeVideo's video tab on VLC, with streams
    /// served from 127.0.0.1. The preferred source is "VLC" and the stream history is restored after.
    /// </summary>
    public class StreamTabTests : IDisposable
    {
        private readonly string _dir = TestUtil.TempDir("stream");
        private readonly object _source = VideoHost.Settings["preferedSource"];
        private readonly string[] _history = ((StringCollection)VideoHost.Settings["streamHistory"]).Cast<string>().ToArray();
        private static readonly string Take = Path.Combine(Path.GetTempPath(), "VMR9Capture", "temp.mp4");

        public StreamTabTests()
        {
            VideoHost.Settings["preferedSource"] = "VLC";
        }

        public void Dispose()
        {
            VideoHost.Settings["preferedSource"] = _source;
            StringCollection history = new StringCollection();
            history.AddRange(_history);
            VideoHost.Settings["streamHistory"] = history;
            VideoHost.Settings.Save();
        }

        /// <summary>Opens the address through FrmStreamOpen as a user types it, and waits until it streams.</summary>
        private static void Open(VideoHost h, string url)
        {
            using (new TestUtil.DialogAnswerer(f =>
            {
                if (!(f is FrmStreamOpen))
                    return null;
                Control[] all = f.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToArray();
                all.OfType<ComboBox>().Single().Text = url;
                return DialogResult.OK;
            }))
                h.Click("_butOpenStream");
            Assert.True(TestUtil.Pump(() => h.Text("_lblStreamControl") == "Streaming"));
        }

        /// <summary>Records the playing stream to the temp take and stops; the take is pending.</summary>
        private static void Record(VideoHost h, Action whileRecording = null)
        {
            h.Click("_buttonRecordStream");
            Assert.Equal("Stop", h.Text("_buttonRecordStream"));
            Assert.Equal("Recording", h.Text("_lblStreamControl"));
            whileRecording?.Invoke();
            Assert.True(TestUtil.Pump(() => File.Exists(Take) && new FileInfo(Take).Length > 4000));
            h.Click("_buttonRecordStream");
            Assert.Equal("Record", h.Text("_buttonRecordStream"));
            Assert.True(h.Field<GroupBox>("_gbStreamRecording").Enabled);
            Assert.False(h.Field<Button>("_butOpenStream").Enabled || h.Field<Button>("_buttonRecordStream").Enabled);
        }

        /// <summary>Save, export and discard each end the pending take and give back Open and Record.</summary>
        private static void AssertTakeCleared(VideoHost h)
        {
            Assert.False(h.Field<GroupBox>("_gbStreamRecording").Enabled);
            Assert.True(h.Field<Button>("_butOpenStream").Enabled && h.Field<Button>("_buttonRecordStream").Enabled);
        }

        private static void StopStream(VideoHost h)
        {
            h.Click("_butStopStream");
            Assert.True(TestUtil.Pump(() => h.Text("_lblStreamControl") == "Ready"));
            Assert.Equal("Please open a stream", h.Text("_lblStatus"));
            Assert.False(h.Field<Button>("_butStopStream").Enabled || h.Field<Button>("_buttonRecordStream").Enabled);
        }

        [Fact]
        public void LargeVideoOpensGrabsRecordsExportsAndStopsAStream()
        {
            using (StreamServer server = new StreamServer(VlcHost.WriteTs(_dir, 20)))
            using (VideoHost h = new VideoHost(new LargeVideo()))
            {
                h.Tab(2);
                Open(h, server.Url);
                Assert.Equal(server.Url, h.Text("_lblStatus"));
                Assert.True(h.Field<Button>("_butStopStream").Enabled && h.Field<Button>("_buttonRecordStream").Enabled);
                Assert.True(h.Video.CanCapture() && h.Capable, "not capable");
                Assert.Equal(server.Url, ((StringCollection)VideoHost.Settings["streamHistory"]).Cast<string>().Last());

                // One grab gives one still, though the video tab's player is a VLCPlayer as well.
                Bitmap grab = null;
                long frame = 0;
                int grabs = 0;
                h.Video.CaptureComplete += (b, f, pos) => { grab = b; frame = f; grabs++; };
                int n = 0;
                Assert.True(TestUtil.Pump(() => h.Field<IVmr9Player>("_stream").Position.TotalSeconds > 0.5));
                h.Video.CaptureImage(0, ref n);
                Assert.True(TestUtil.Pump(() => grab != null), "no grab");
                TestUtil.Wait(300);
                Assert.Equal(1, grabs);
                Assert.Equal(new Size(160, 120), grab.Size);
                Assert.Equal(-2, frame);

                // The stream cannot be stopped while it is being recorded.
                Record(h, () =>
                {
                    using (TestUtil.DialogAnswerer answer = TestUtil.Answer(DialogResult.OK))
                    {
                        h.Click("_butStopStream");
                        Assert.Equal(new[] { "Please stop or save your current recording operation first." }, answer.Seen);
                    }
                    Assert.True(h.Video.CanCapture());
                });
                Assert.True(VlcHost.IsTs(Take));

                string export = Path.Combine(_dir, "export.mp4");
                using (new TestUtil.DialogAnswerer(f => VideoHost.ChooseFile(f, export)))
                    h.Click("cbStreamExport");
                Assert.True(File.ReadAllBytes(Take).SequenceEqual(File.ReadAllBytes(export)));
                AssertTakeCleared(h);
                StopStream(h);
            }
        }

        [Fact]
        public void LargeVideoSavesATakeToTheHeaderOrAPlaceholderAndDiscardsOne()
        {
            using (StreamServer server = new StreamServer(VlcHost.WriteTs(_dir, 20)))
            using (VideoHost h = new VideoHost(new LargeVideo()))
            {
                h.Tab(2);
                Open(h, server.Url);
                Record(h);
                h.Click("_spSaveStreamrecording");
                string path = Path.Combine(Path.GetTempPath(), "VMR9Capture") + @"\temp.mp4";
                Assert.Equal("VidChange False " + path, h.Events.Last());
                AssertTakeCleared(h);
                // The host opened the saved take on the video tab's VLC player.
                Assert.StartsWith("Duration(00:00:", h.Text("_tbVideoDetails"));
                Assert.True(TestUtil.Pump(() => h.Field<VLCPlayer>("_video").Paused));

                Record(h);
                h.Field<ToolStripMenuItem>("_toolStripStreamPlaceholder").PerformClick();
                Assert.Equal("VidChange True " + path, h.Events.Last());
                AssertTakeCleared(h);
                Assert.True(TestUtil.Pump(() => h.Field<VLCPlayer>("_video").Paused));

                Record(h);
                h.Click("cbStreamDiscard");
                Assert.False(File.Exists(Take));
                AssertTakeCleared(h);
                StopStream(h);
                // Stopping the take on the video tab stops the control's display timer, which
                // would otherwise read the player after the control is disposed.
                h.Tab(0);
                h.Click("cbVideoStop");
            }
        }

        [Fact]
        public void UCtrlVideoRecordsAStreamAndRefusesRecordWhenItHasEnded()
        {
            using (StreamServer server = new StreamServer(VlcHost.WriteTs(_dir, 3)))
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
            {
                h.Tab(2);
                Open(h, server.Url);
                // A live take waiting to be saved keeps its buttons while a stream is recorded.
                GroupBox liveTake = h.Field<GroupBox>("_gbCurrentRecording");
                liveTake.Enabled = true;
                Record(h, () => Assert.True(liveTake.Enabled));
                h.Click("cbStreamDiscard");
                AssertTakeCleared(h);

                // Once the stream has played to its end Record is refused.
                IVmr9Player stream = h.Field<IVmr9Player>("_stream");
                Assert.True(TestUtil.Pump(() => !stream.Playing));
                using (TestUtil.DialogAnswerer answer = TestUtil.Answer(DialogResult.OK))
                {
                    h.Click("_buttonRecordStream");
                    Assert.Equal(new[] { "Please open a video stream." }, answer.Seen);
                }
                Assert.Equal("Record", h.Text("_buttonRecordStream"));
                StopStream(h);
            }
        }

        [Fact]
        public void DisposingTheControlReleasesAPlayingStream()
        {
            using (StreamServer server = new StreamServer(VlcHost.WriteTs(_dir, 20)))
            {
                VideoHost h = new VideoHost(new UCtrlVideo());
                h.Tab(2);
                Open(h, server.Url);
                LibVLCSharp.Shared.MediaPlayer native = VlcHost.NativeOf(h.Field<VLCPlayer>("_stream"));
                h.Dispose();
                // A player left playing keeps reading the stream and the process from exiting.
                Assert.True(native.NativeReference == IntPtr.Zero || !native.IsPlaying);
            }
        }

        [Fact]
        public void LargeVideoPlaysAFileOnVlc()
        {
            using (VideoHost h = new VideoHost(new LargeVideo()))
            {
                VLCPlayer video = h.Field<VLCPlayer>("_video");
                h.Video.ChangeVid(TestUtil.WriteAvi(Path.Combine(_dir, "clip.avi"), 160, 120, 25, 100));
                Assert.Equal("Duration(00:00:04) FPS[25] 160x120 LibVLC", h.Text("_tbVideoDetails"));
                Assert.Equal(100, h.Video.MaxFrames);
                Assert.True(TestUtil.Pump(() => video.Paused));
                Assert.Equal("Duration(00:00:04) FPS[25] 160x120 LibVLC", h.Text("_tbVideoDetails"));
                // Choosing VLC again keeps this player and reloads the file in it.
                using (new TestUtil.DialogAnswerer(f => VideoHost.Choose(f, "VLC")))
                    h.Field<ToolStripMenuItem>("_videoSourceSettingsToolStripMenuItem").PerformClick();
                Assert.Same(video, h.Field<VLCPlayer>("_video"));
                Assert.Equal("Duration(00:00:04) FPS[25] 160x120 LibVLC", h.Text("_tbVideoDetails"));
                Assert.True(TestUtil.Pump(() => video.Paused));

                h.Click("cbVideoPlay");
                Assert.True(TestUtil.Pump(() => video.Position.TotalSeconds > 0.5));
                Assert.True(h.Video.Active && h.Video.CanCapture());
                h.Click("cbVideoPause");
                Assert.True(TestUtil.Pump(() => video.Paused));
                h.Click("cbVideoStop");
                Assert.True(TestUtil.Pump(() => video.Stopped));
            }
        }
    }
}
