using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SELRABEX.raldaZo;
using velteDor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A video control docked in a shown form and joined as a host joins it: VidChange opens the
    /// path with ChangeVid, VidDelete calls VideoDelete. The events the control raises are kept.
    /// </summary>
    internal sealed class VideoHost : IDisposable
    {
        public readonly Form Form = new Form { ClientSize = new Size(520, 420) };
        public readonly Control Control;
        public readonly List<string> Events = new List<string>();
        public bool Capable;

        public VideoHost(Control control)
        {
            Control = control;
            control.Dock = DockStyle.Fill;
            Form.Controls.Add(control);
            Video.VidChange += (path, placeHolder) => { Events.Add("VidChange " + placeHolder + " " + path); Video.ChangeVid(path); };
            Video.VidDelete += () => { Events.Add("VidDelete"); Video.VideoDelete(); };
            Video.DetachVideo += touch => Events.Add("Detach " + touch);
            Video.FinishSurvey += p => Events.Add("FinishSurvey");
            Video.CaptureComplete += (bmp, frame, pos) => Events.Add("Grab " + bmp.Width + "x" + bmp.Height);
            Video.CapCapable += c => Capable = c;
            Form.Show();
            TestUtil.Wait(200);
        }

        public IVideo Video => (IVideo)Control;

        public T Field<T>(string name) => (T)Control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Control);

        public void Click(string button) => Field<Button>(button).PerformClick();

        public string Text(string control) => Field<Control>(control).Text;

        /// <summary>Selects a tab as a user does; dialogs it opens are answered by the caller.</summary>
        public void Tab(int index) { Video.ActiveTab = index; TestUtil.Wait(100); }

        /// <summary>velteDor's per-user settings (the class is internal).</summary>
        public static ApplicationSettingsBase Settings => (ApplicationSettingsBase)typeof(IVideo).Assembly
            .GetType("velteDor.Properties.Settings").GetProperty("Default").GetValue(null);

        /// <summary>Answers Mono's open/save dialog by typing the path and pressing Open or Save.</summary>
        public static DialogResult? ChooseFile(Form dialog, string path)
        {
            dialog.Controls.OfType<ComboBox>().Last(c => c.GetType() == typeof(ComboBox)).Text = path;
            dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            return null;
        }

        /// <summary>Checks the radio button with the text in a dialog and presses its OK.</summary>
        public static DialogResult? Choose(Form dialog, string text)
        {
            foreach (Control c in dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Append(c)))
                if (c is RadioButton rb && rb.Text == text)
                    rb.Checked = true;
            dialog.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
            return null;
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
        }
    }

    /// <summary>The jobs both controls do alike, run through either of them.</summary>
    internal static class VideoJobs
    {
        /// <summary>An 8 s clip at 10 fps, 64x48: frame n is at n / 10 s.</summary>
        public static string Clip(string name) => TestUtil.WriteAvi(Path.Combine(TestUtil.TempDir(name), "clip.avi"), 64, 48, 10, 80);

        /// <summary>
        /// Open through the dialog (VidChange, then the host's ChangeVid), details, grab, play,
        /// pause, stop, trackbar and frame-box seeking, export, release and delete.
        /// </summary>
        public static void VideoTab(VideoHost h)
        {
            string clip = Clip("video"), copy = Path.Combine(Path.GetDirectoryName(clip), "copy.avi");
            using (new TestUtil.DialogAnswerer(f => VideoHost.ChooseFile(f, clip)))
                h.Click("cbOpenVideo");
            Assert.Equal("VidChange False " + clip, h.Events.Single());
            Assert.Equal("Duration(00:00:08) FPS[10] 64x48 FFMPEG", h.Text("_tbVideoDetails"));
            Assert.True(h.Capable);
            int n = 0;
            h.Video.CaptureImage(0, ref n);
            Assert.Equal("Grab 64x48", h.Events.Last());

            IVmr9Player player = h.Field<IVmr9Player>("_video");
            h.Click("cbVideoPlay");
            Assert.True(player.Playing && h.Video.Active);
            Assert.True(TestUtil.Pump(() => h.Field<NumericUpDown>("_nudFrame").Value >= 5, 5000));
            h.Click("cbVideoPause");
            Assert.True(player.Paused && !h.Video.Active);
            h.Click("cbVideoStop");
            Assert.Equal(0, player.Position.TotalSeconds);
            Assert.Equal("00:00:00", h.Text("_tbDuration"));

            // A trackbar jump of over 4 s seeks; the frame box follows. A frame seeks too.
            h.Field<GradientControls.ColorTrackBar>("_ctbVid").Value = 6300;
            Assert.Equal(6.3, player.Position.TotalSeconds, 3);
            Assert.Equal(63, h.Field<NumericUpDown>("_nudFrame").Value);
            h.Field<NumericUpDown>("_nudFrame").Value = 20;
            Assert.Equal(2, player.Position.TotalSeconds, 3);
            Assert.Equal("00:00:02", h.Text("_tbDuration"));

            using (new TestUtil.DialogAnswerer(f => VideoHost.ChooseFile(f, copy)))
                h.Click("cbExportVideo");
            Assert.Equal(File.ReadAllBytes(clip), File.ReadAllBytes(copy));

            // Release keeps the file; Delete asks the host, whose VideoDelete removes it.
            Assert.True(h.Video.VideoRelease());
            Assert.True(File.Exists(clip));
            Assert.Equal("No Video File", h.Text("_tbVideoDetails"));
            h.Video.ChangeVid(copy);
            h.Click("cbDeleteVideo");
            Assert.Equal("VidDelete", h.Events.Last());
            Assert.False(File.Exists(copy));
            Assert.Equal("No Video File", h.Text("_tbVideoDetails"));
            Assert.False(h.Capable);

            // The Open button's split menu opens a file for a placeholder.
            using (new TestUtil.DialogAnswerer(f => VideoHost.ChooseFile(f, clip)))
                h.Field<ToolStripMenuItem>("_saveToPlaceholderToolStripMenuItem1").PerformClick();
            Assert.Equal("VidChange True " + clip, h.Events.Last());
        }

        /// <summary>
        /// FrmVideoSource: OK saves the choice and the file is reloaded in a new player; Cancel
        /// changes nothing.
        /// </summary>
        public static void SourceSwitch(VideoHost h)
        {
            // With nothing loaded, OK shows the load's error and "No Video File".
            using (TestUtil.DialogAnswerer answers = new TestUtil.DialogAnswerer(f => f is FrmVideoSource ? VideoHost.Choose(f, "FFMPEG") : DialogResult.OK))
            {
                h.Field<ToolStripMenuItem>("_videoSourceSettingsToolStripMenuItem").PerformClick();
                Assert.Equal(2, answers.Seen.Count);
            }
            Assert.Equal("No Video File", h.Text("_tbVideoDetails"));
            h.Video.ChangeVid(Clip("source"));
            IVmr9Player first = h.Field<IVmr9Player>("_video");
            using (new TestUtil.DialogAnswerer(f => VideoHost.Choose(f, "LAV")))
                h.Field<ToolStripMenuItem>("_videoSourceSettingsToolStripMenuItem").PerformClick();
            Assert.Equal("LAV", VideoHost.Settings["preferedSource"]);
            IVmr9Player second = h.Field<IVmr9Player>("_video");
            Assert.NotSame(first, second);
            Assert.Equal("Duration(00:00:08) FPS[10] 64x48 LAV", h.Text("_tbVideoDetails"));
            Assert.Equal(8, second.Duration.TotalSeconds);

            using (TestUtil.Answer(DialogResult.Cancel))
                h.Field<ToolStripMenuItem>("_videoSourceSettingsToolStripMenuItem").PerformClick();
            Assert.Equal("LAV", VideoHost.Settings["preferedSource"]);
            Assert.Same(second, h.Field<IVmr9Player>("_video"));
        }

        /// <summary>Puts back the stand-in's default cameras and the default source.</summary>
        public static void Restore()
        {
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", null);
            VideoHost.Settings["preferedSource"] = "FFMPEG";
            VideoHost.Settings.Save();
        }

        public const string Camera = "Stand-in Camera", Compressor = "Stand-in MJPEG Compressor";

        /// <summary>
        /// The stand-in's cameras (a list or "none") and the device and compressor (null: none)
        /// saved where Vmr9Capture reads them.
        /// </summary>
        public static void UseCapture(string cameras, string compressor)
        {
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", cameras);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SELRABEX"))
            {
                k.SetValue("source", Camera);
                if (compressor == null)
                    k.DeleteValue("compressor", false);
                else
                    k.SetValue("compressor", compressor);
            }
        }

        /// <summary>
        /// Answers the dialogs of the live tab: No to the compressor scan prompt, the survey with
        /// OK, a save dialog with the path, message boxes with OK.
        /// </summary>
        public static TestUtil.DialogAnswerer LiveAnswers(string savePath = null) => new TestUtil.DialogAnswerer(f =>
            TestUtil.DialogText(f).StartsWith("No verified compressor list") ? DialogResult.No
            : f.GetType().Name == "DialogForm" ? VideoHost.ChooseFile(f, savePath) : DialogResult.OK);

        /// <summary>Opens the live tab of a new control; returns its status and the dialogs seen.</summary>
        public static List<string> OpenLiveTab(Control control, string cameras, string compressor, out string status)
        {
            UseCapture(cameras, compressor);
            using (VideoHost h = new VideoHost(control))
            using (TestUtil.DialogAnswerer answers = LiveAnswers())
            {
                h.Tab(1);
                status = h.Text("_lbStatus");
                Assert.Equal(status == "Ready", h.Capable && h.Field<Button>("cbRecord").Enabled);
                return answers.Seen;
            }
        }

        /// <summary>
        /// Preview, grab, record, pause and resume, tab switching refused while recording, stop,
        /// export (a copy), save to header and to placeholder (VidChange), discard (deletes).
        /// LargeVideo stops on the second press and asks FrmSurveyOver, whose OK finishes the survey.
        /// </summary>
        public static void LiveTab(VideoHost h)
        {
            string take = Path.Combine(Path.GetTempPath(), "VMR9Capture") + @"\\temp.avi";
            string copy = Path.Combine(TestUtil.TempDir("live"), "take.avi");
            Button record = h.Field<Button>("cbRecord"), pause = h.Field<Button>("cbPause");
            using (TestUtil.DialogAnswerer answers = LiveAnswers(copy))
            {
                h.Tab(1);
                Assert.Equal("Ready", h.Text("_lbStatus"));
                Assert.DoesNotContain(answers.Seen, t => t.StartsWith("You have no video compressor"));
                int n = 0;
                h.Video.CaptureImage(0, ref n);
                Assert.Equal("Grab 320x240", h.Events.Last());

                h.Click("cbRecord");
                Assert.Equal("Stop", record.Text);
                Assert.True(TestUtil.Pump(() => File.Exists(take) && new FileInfo(take).Length > 1000000));
                h.Click("cbPause");
                Assert.Equal("Continue", pause.Text);
                Assert.True(h.Field<IVmr9Capture>("_capture").Paused);
                h.Click("cbPause");
                Assert.Equal("Pause", pause.Text);

                h.Tab(0);
                h.Tab(2);
                Assert.Equal(1, h.Video.ActiveTab);
                Assert.Contains("Please stop the current recording process before loading the video pane.", answers.Seen);
                Assert.Contains("Please stop the current recording process before loading the stream pane.", answers.Seen);

                Assert.True(TestUtil.Pump(() => record.Enabled, 3000));
                h.Click("cbRecord");
                if (h.Control is LargeVideo)
                {
                    Assert.True(h.Field<IVmr9Capture>("_capture").Recording);
                    h.Click("cbRecord");
                    Assert.Equal("FinishSurvey", h.Events.Last());
                }
                Assert.False(h.Field<IVmr9Capture>("_capture").Recording);
                Assert.True(h.Field<GroupBox>("_gbCurrentRecording").Enabled);
                // The Save button flashes until the take is saved, exported or discarded.
                Assert.True(TestUtil.Pump(() => h.Field<Button>("cbCaptureSave").BackColor == Color.White, 2500));
                Assert.Equal("Record", record.Text);

                h.Click("cbCaptureExport");
                Assert.Equal(File.ReadAllBytes(take), File.ReadAllBytes(copy));
                h.Click("cbCaptureSave");
                Assert.Equal("VidChange False " + take, h.Events.Last());
                Assert.StartsWith("Duration(00:00:0", h.Text("_tbVideoDetails"));
                Assert.EndsWith("] 320x240 FFMPEG", h.Text("_tbVideoDetails"));
                h.Field<ToolStripMenuItem>("_saveToPlaceholderToolStripMenuItem").PerformClick();
                Assert.Equal("VidChange True " + take, h.Events.Last());

                h.Click("cbDiscardCapture");
                Assert.False(File.Exists(take));
                Assert.False(h.Field<GroupBox>("_gbCurrentRecording").Enabled);
                Assert.True(record.Enabled);
            }
        }
    }

    public class LargeVideoTests : IDisposable
    {
        public LargeVideoTests()
        {
            VideoHost.Settings["preferedSource"] = "FFMPEG";
        }

        public void Dispose()
        {
            VideoJobs.Restore();
        }

        [Fact]
        public void OpensWithItsTabsIconsAndMenus()
        {
            using (VideoHost h = new VideoHost(new LargeVideo()))
            {
                TabControl tabs = h.Field<TabControl>("_tabVidContext");
                Assert.Equal(new[] { "Video", "Live", "Stream", "Enlarge" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Equal(new[] { 1, 0, 2, 3 }, tabs.TabPages.Cast<TabPage>().Select(p => p.ImageIndex));
                Assert.Equal(4, tabs.ImageList.Images.Count);
                Assert.NotNull(h.Field<Button>("cbRecord").Image);
                Assert.NotNull(h.Field<Button>("cbVideoPlay").BackgroundImage);
                Assert.Equal(new[] { "Aspect Ratio", "Video Source Settings" }, h.Field<ContextMenuStrip>("_videoMenu").Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Equal(new[] { "Settings", "Refresh", "Aspect Ratio", "Video Help", "Analog Format" }, h.Field<ContextMenu>("_captureMenu").MenuItems.Cast<MenuItem>().Select(i => i.Text));
                Assert.Same(h.Field<ContextMenuStrip>("_subMenuOpen"), h.Field<wyDay.Controls.SplitButton>("cbOpenVideo").SplitMenuStrip);
                // Any source but "VLC" plays files through DirectShow.
                Assert.IsType<Vmr9Player>(h.Field<IVmr9Player>("_video"));
                Assert.Equal(0, h.Video.ActiveTab);
            }
        }

        [Fact]
        public void VideoTabOpensPlaysSeeksExportsReleasesAndDeletes()
        {
            using (VideoHost h = new VideoHost(new LargeVideo()))
                VideoJobs.VideoTab(h);
        }

        [Fact]
        public void VideoSourceDialogSwitchesThePlayerAndReloadsTheFile()
        {
            using (VideoHost h = new VideoHost(new LargeVideo()))
                VideoJobs.SourceSwitch(h);
        }

        [Fact]
        public void SavedSettingsKeepTheirDefaultsAndAStreamAddedToTheHistory()
        {
            // A first start has no user.config (Mono's settings provider keeps its folder in a static field).
            string folder = (string)typeof(LocalFileSettingsProvider).Assembly.GetType("System.Configuration.CustomizableFileSettingsProvider")
                .GetField("userLocalPath", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            File.Delete(Path.Combine(folder, "user.config"));
            // Fresh instances read user.config as the next start does. The address is added in place
            // and saved, as UpdateStreamHistory does.
            ApplicationSettingsBase first = (ApplicationSettingsBase)Activator.CreateInstance(VideoHost.Settings.GetType());
            ((System.Collections.Specialized.StringCollection)first["streamHistory"]).Add("http://localhost/live.ts");
            first.Save();
            ApplicationSettingsBase next = (ApplicationSettingsBase)Activator.CreateInstance(VideoHost.Settings.GetType());
            Assert.Equal("FFMPEG", next["preferedSource"]);
            Assert.Equal(new[] { "http://localhost/live.ts" }, ((System.Collections.Specialized.StringCollection)next["streamHistory"]).Cast<string>());
        }

        [Fact]
        public void LiveTabRecordsStopsWithTwoPressesAndTheSurveyThenExportsSavesAndDiscards()
        {
            VideoJobs.UseCapture(VideoJobs.Camera, VideoJobs.Compressor);
            using (VideoHost h = new VideoHost(new LargeVideo()))
                VideoJobs.LiveTab(h);
        }

        [Fact]
        public void LiveTabWarnsWithoutACompressorAndShowsNoDeviceWithoutACamera()
        {
            Assert.Contains(VideoJobs.OpenLiveTab(new LargeVideo(), VideoJobs.Camera, null, out string status), t => t.StartsWith("You have no video compressor set!"));
            Assert.Equal("Ready", status);
            VideoJobs.OpenLiveTab(new LargeVideo(), "none", VideoJobs.Compressor, out status);
            Assert.Equal("No Device", status);
        }

        [Fact]
        public void DetachPageRaisesDetachVideoAndGoesAway()
        {
            using (VideoHost h = new VideoHost(new LargeVideo()))
            {
                TabControl tabs = h.Field<TabControl>("_tabVidContext");
                h.Tab(2);
                h.Tab(3);
                Assert.Equal(new[] { "Detach True" }, h.Events);
                Assert.False(h.Video.DetachEnabled);
                Assert.Equal(3, tabs.TabCount);
                // The page the user came from is shown again.
                Assert.Equal(2, h.Video.ActiveTab);

                h.Video.DetachEnabled = true;
                Assert.Equal("Enlarge", tabs.TabPages[3].Text);
            }
        }
    }
}
