using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using DirectShowLib;
using Microsoft.Win32;
using raldaZo;
using SELRABEX.raldaZo;
using Xunit;

namespace Tests
{
    /// <summary>Vmr9Capture on the DirectShow stand-in's cameras, as the controls create it: on a panel of a shown form.</summary>
    public class Vmr9CaptureTests : IDisposable
    {
        private const string Camera = "Stand-in Camera", Analog = "Stand-in Analog Capture";
        private const string Mjpeg = "Stand-in MJPEG Compressor", Broken = "Stand-in Broken Codec";
        private static readonly string ListDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "VMR9Capture");
        private readonly Form _form = new Form { ClientSize = new Size(400, 300) };
        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, BackColor = Color.Navy };
        private readonly string _dir = TestUtil.TempDir("vmr9capture");
        private readonly List<string> _dialogs = new List<string>();
        private Vmr9Capture _capture;
        private Bitmap _grab;

        public Vmr9CaptureTests()
        {
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", null);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\SELRABEX", false);
            if (Directory.Exists(ListDir))
                foreach (string list in Directory.GetFiles(ListDir, "*.xml"))
                    File.Delete(list);
            _form.Controls.Add(_panel);
            _form.Show();
        }

        public void Dispose()
        {
            if (_capture != null && _capture.Recording)
                _capture.Stop();
            _capture?.Dispose();
            _form.Dispose();
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", null);
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>Creates the engine, answering its offer to scan compressors and declining the codec download.</summary>
        private Vmr9Capture Open(DialogResult verify = DialogResult.No)
        {
            using (TestUtil.DialogAnswerer answers = Answer(f => verify))
                _capture = new Vmr9Capture(_panel, _form.Handle);
            _capture.CaptureComplete += (bmp, real, published) => _grab = bmp;
            return _capture;
        }

        /// <summary>Message boxes get the handler's answer (the codec download offer always No); the texts go to _dialogs.</summary>
        private TestUtil.DialogAnswerer Answer(Func<Form, DialogResult?> answer)
        {
            return new TestUtil.DialogAnswerer(f =>
            {
                _dialogs.Add(TestUtil.DialogText(f));
                return TestUtil.DialogText(f).Contains("xvid codec package") ? DialogResult.No : answer(f);
            });
        }

        /// <summary>Runs the steps on the settings dialog once it shows, outside the answering timer so its own message boxes are answered too.</summary>
        private void InSettings(Action<Form> steps)
        {
            using (Answer(f =>
            {
                if (!(f is FrmVmr9CapSettings))
                    return DialogResult.OK;
                f.BeginInvoke(new MethodInvoker(() => steps(f)));
                return null;
            }))
                _capture.ShowSettings(true);
        }

        private static T Find<T>(Form f, Func<T, bool> which) where T : Control
        {
            return f.Controls.OfType<T>().First(which);
        }

        private static void WriteList(string device, params string[] compressors)
        {
            Directory.CreateDirectory(ListDir);
            using (StreamWriter w = new StreamWriter(Path.Combine(ListDir, device + ".xml")))
                new XmlSerializer(typeof(string[])).Serialize(w, compressors);
        }

        private static string[] ReadList(string device)
        {
            using (StreamReader r = new StreamReader(Path.Combine(ListDir, device + ".xml")))
                return (string[])new XmlSerializer(typeof(string[])).Deserialize(r);
        }

        private Bitmap Grab(int waitMs = 200)
        {
            TestUtil.Wait(waitMs);
            _grab = null;
            _capture.CaptureFrame();
            Assert.NotNull(_grab);
            return _grab;
        }

        private static int Count(Bitmap bmp, Rectangle area, Func<Color, bool> match)
        {
            int n = 0;
            for (int y = area.Top; y < area.Bottom; y++)
                for (int x = area.Left; x < area.Right; x++)
                    if (match(bmp.GetPixel(x, y)))
                        n++;
            return n;
        }

        private static bool White(Color c) { return c.R > 240 && c.G > 240 && c.B > 240; }

        private static bool Red(Color c) { return c.R > 240 && c.G < 16 && c.B < 16; }

        [Fact]
        public void StartPreview_RunsTheFirstCameraIntoThePanel()
        {
            Open();
            int ready = 0;
            _capture.Ready += () => ready++;

            _capture.StartPreview();

            Assert.True(ready > 0);
            Assert.True(_capture.IsReady());
            Assert.Equal(Camera, _capture.DeviceName);
            Assert.Equal(320, _capture.FrameWidth);
            Assert.Equal(240, _capture.FrameHeight);
            Bitmap first = Grab(), later = Grab();
            Assert.Equal(new Size(320, 240), first.Size);
            Assert.False(Enumerable.Range(0, 320).All(x => first.GetPixel(x, 120) == later.GetPixel(x, 120)));
            // The renderer paints into the panel: its letterboxed picture covers the navy background.
            using (Bitmap screen = new Bitmap(_panel.Width, _panel.Height))
            {
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(_panel.PointToScreen(Point.Empty), Point.Empty, _panel.Size);
                Assert.Equal(Color.FromArgb(191, 191, 191), screen.GetPixel(_panel.Width / 16, _panel.Height / 2));
            }
        }

        [Fact]
        public void StartPreview_WithNoCamera_ThrowsDeviceNotReady()
        {
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", "none");
            Open();

            Assert.Throws<DeviceNotReadyException>(() => _capture.StartPreview());
            Assert.Equal("", _capture.DeviceName);
            Assert.False(_capture.IsReady());
            Assert.Empty(_dialogs);
        }

        [Fact]
        public void Record_PauseResumeStop_WritesAPlayableAvi()
        {
            Open();
            _capture.StartPreview();
            int recording = 0;
            _capture.MediaRecording += () => recording++;
            string take = Path.Combine(_dir, "take.avi");

            _capture.Record(take);
            Assert.True(_capture.Recording);
            long size = new FileInfo(take).Length;
            TestUtil.Wait(600);
            Assert.True(new FileInfo(take).Length > size);
            Assert.True(_capture.CapturedVideoFrames > 5);

            _capture.Pause();
            Assert.True(_capture.Paused);
            long frozen = _capture.CapturedVideoFrames;
            size = new FileInfo(take).Length;
            TestUtil.Wait(400);
            Assert.Equal(frozen, _capture.CapturedVideoFrames);
            Assert.Equal(size, new FileInfo(take).Length);

            _capture.Pause();
            Assert.False(_capture.Paused);
            TestUtil.Wait(400);
            long frames = _capture.CapturedVideoFrames;
            Assert.True(frames > frozen + 5);
            _capture.Stop();

            Assert.False(_capture.Recording);
            Assert.True(_capture.IsReady());
            Assert.Equal(2, recording);
            byte[] avi = File.ReadAllBytes(take);
            Assert.Equal("RIFFAVI ", Encoding.ASCII.GetString(avi, 0, 4) + Encoding.ASCII.GetString(avi, 8, 4));
            Assert.Equal(avi.Length - 8, BitConverter.ToInt32(avi, 4));
            int written = BitConverter.ToInt32(avi, 48);
            Assert.InRange(written, frames - 5, frames + 5);
            Assert.Equal(320, BitConverter.ToInt32(avi, 64));
            Assert.Equal(240, BitConverter.ToInt32(avi, 68));
            Assert.Equal("idx1", Encoding.ASCII.GetString(avi, avi.Length - 8 - written * 16, 4));
        }

        [Fact]
        public void Record_WhenTheDeviceStopsDelivering_IsStoppedWithinTwoWatchWindows()
        {
            WriteList(Camera, Mjpeg, "None");
            Open();
            _capture.StartPreview();
            string take = Path.Combine(_dir, "take.avi");
            _capture.Record(take);
            TestUtil.Wait(1000);

            // Another preview of the same camera takes the device over, so the recording gets no more frames.
            Panel other = new Panel { Dock = DockStyle.Bottom, Height = 60 };
            _form.Controls.Add(other);
            using (Answer(f => DialogResult.OK))
            using (Vmr9Capture second = new Vmr9Capture(other, _form.Handle))
            {
                second.StartPreview();
                Assert.True(TestUtil.Pump(() => !_capture.Recording, 20000));
            }

            Assert.Contains(_dialogs, d => d.StartsWith("Recording has been stopped, no frames have been captured for five seconds or more."));
            Assert.True(_capture.IsReady());
        }

        [Fact]
        public void WhileRecording_RecordAndCompressorScanAreRefused()
        {
            Open();
            _capture.StartPreview();
            string take = Path.Combine(_dir, "take.avi"), second = Path.Combine(_dir, "second.avi");
            _capture.Record(take);

            _capture.Record(second);
            using (Answer(f => DialogResult.OK))
                _capture.ReScanCompressors();

            Assert.True(_capture.Recording);
            Assert.False(File.Exists(second));
            Assert.Contains("Please stop the recording operation before performing a compressor scan.", _dialogs);
            TestUtil.Wait(200);
            long size = new FileInfo(take).Length;
            TestUtil.Wait(300);
            Assert.True(new FileInfo(take).Length > size);
        }

        [Fact]
        public void CaptureFrame_ShowsOverlayTextAndImagesAsTheyAreChanged()
        {
            Open();
            _capture.StartPreview();
            Rectangle textArea = new Rectangle(10, 20, 240, 50), imageArea = new Rectangle(205, 155, 30, 30);
            string png = Path.Combine(_dir, "red.png");
            using (Bitmap red = new Bitmap(40, 40))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                red.Save(png, ImageFormat.Png);
            }
            Assert.Equal(0, Count(Grab(0), textArea, White));

            _capture.OverlayText(1, "OVERLAY", VideoOverlayHelper.Alignment.AlignLeft, VideoOverlayHelper.FontStyle.FontStyleBold, 40, Color.Yellow, 10, 20, "Arial", false, false);
            Assert.True(Count(Grab(), textArea, White) > 200);
            _capture.HideText(1);
            Assert.Equal(0, Count(Grab(), textArea, White));
            _capture.ShowText(1);
            Assert.True(Count(Grab(), textArea, White) > 200);

            _capture.OverlayImage(2, png, 200, 150, 255);
            Assert.Equal(900, Count(Grab(), imageArea, Red));
            _capture.HideImage(2);
            Assert.Equal(0, Count(Grab(), imageArea, Red));
            _capture.ShowImage(2);
            Assert.Equal(900, Count(Grab(), imageArea, Red));
            _capture.ReleaseImage(2);
            _capture.ShowImage(2);
            Assert.Equal(0, Count(Grab(), imageArea, Red));
        }

        [Fact]
        public void ShowSettings_ChangingDeviceAndCompressor_RebuildsThePreviewAndSavesThem()
        {
            WriteList(Camera, Mjpeg, "None");
            WriteList(Analog, Mjpeg, "None");
            Open();
            _capture.StartPreview();
            int ready = 0;
            _capture.Ready += () => ready++;

            InSettings(f =>
            {
                Find<ComboBox>(f, c => c.Items.Contains(Analog)).SelectedItem = Analog;
                Find<ComboBox>(f, c => c.Items.Contains(Mjpeg)).SelectedItem = Mjpeg;
                Find<Button>(f, b => b.Text == "OK").PerformClick();
            });

            Assert.Equal(Analog, _capture.DeviceName);
            Assert.Equal(Mjpeg, _capture.CompressorName);
            Assert.True(ready >= 2);
            Assert.True(_capture.IsReady());
            Assert.True(_capture.IsAnalogSource);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\SELRABEX"))
            {
                Assert.Equal(Analog, key.GetValue("source"));
                Assert.Equal(Mjpeg, key.GetValue("compressor"));
            }
            Assert.Equal(new[] { "Settings" }, _dialogs);
        }

        [Fact]
        public void ShowSettings_UnverifiedCompressors_AFailedOneKeepsThePreviewAndTheListShowsWhatIsActive()
        {
            Open();
            _capture.StartPreview();
            bool readyAfterBroken = false;
            object shownAfterBroken = null, shownAfterMjpeg = null;

            InSettings(f =>
            {
                Find<CheckBox>(f, c => c.Text == "Hide non verified Compressors").Checked = false;
                ComboBox compressors = Find<ComboBox>(f, c => c.Items.Contains(Broken));
                compressors.SelectedItem = Broken;
                readyAfterBroken = _capture.IsReady();
                shownAfterBroken = compressors.SelectedItem;
                compressors.SelectedItem = Mjpeg;
                shownAfterMjpeg = compressors.SelectedItem;
                Find<Button>(f, b => b.Text == "OK").PerformClick();
            });

            Assert.Contains(_dialogs, d => d.StartsWith("The selected compression filter failed to load, and your previous compressor is still active."));
            Assert.True(readyAfterBroken);
            Assert.Equal("None", shownAfterBroken);
            Assert.Equal(Mjpeg, shownAfterMjpeg);
            Assert.Equal(Mjpeg, _capture.CompressorName);
            Assert.True(_capture.IsReady());
        }

        [Fact]
        public void ShowSettings_WithNoDeviceYet_SelectsAndAppliesTheFirstListedSource()
        {
            WriteList(Camera, Mjpeg, "None");
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", "none");
            Open();
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", null);
            object shown = null;
            string applied = null;

            InSettings(f =>
            {
                shown = Find<ComboBox>(f, c => c.Items.Contains(Camera)).SelectedItem;
                applied = _capture.DeviceName;
                Find<Button>(f, b => b.Text == "OK").PerformClick();
            });

            Assert.Equal(Camera, shown);
            Assert.Equal(Camera, applied);
            Assert.True(_capture.IsReady());
        }

        [Fact]
        public void ShowSettings_RescanDropsTheCodecThatCannotConnect_AndTheListCanHideUnverifiedOnes()
        {
            Open();
            _capture.StartPreview();

            InSettings(f => Find<Button>(f, b => b.Text == "Rescan Compressors").PerformClick());

            Assert.Equal(new[] { Mjpeg, "None" }, ReadList(Camera));
            Assert.Contains(Mjpeg, _capture.DescribePreviewGraph());
            Assert.DoesNotContain(Broken, _capture.DescribePreviewGraph());
            Assert.True(_capture.IsReady());

            int all = 0, verified = 0;
            InSettings(f =>
            {
                CheckBox safe = Find<CheckBox>(f, c => c.Text == "Hide non verified Compressors");
                ComboBox compressors = Find<ComboBox>(f, c => c.Items.Contains("None"));
                safe.Checked = false;
                all = compressors.Items.Count;
                safe.Checked = true;
                verified = compressors.Items.Count;
                Find<Button>(f, b => b.Text == "OK").PerformClick();
            });
            Assert.Equal(3, all);
            Assert.Equal(2, verified);
        }

        [Fact]
        public void AnalogDevice_ReportsAndChangesItsTvFormat()
        {
            Environment.SetEnvironmentVariable("DSHOW_STANDIN_CAMERAS", Analog);
            Open();
            int loaded = 0;
            _capture.AnalogSourceLoaded += () => loaded++;

            _capture.StartPreview();

            Assert.True(loaded > 0);
            Assert.True(_capture.CompatibleAnalogFormats.HasFlag(AnalogVideoStandard.PAL_B | AnalogVideoStandard.NTSC_M));
            _capture.AnalogFormat = AnalogVideoStandard.NTSC_M;
            Assert.Equal(AnalogVideoStandard.NTSC_M, _capture.AnalogFormat);
            _capture.AnalogFormat = AnalogVideoStandard.NTSC_433;
            Assert.Equal(AnalogVideoStandard.NTSC_M, _capture.AnalogFormat);
            Assert.Contains("Stand-in Analog Crossbar", _capture.DescribePreviewGraph());
        }

        [Fact]
        public void DescribePreviewGraph_ListsHardwareVerifiedCompressorsStillInstalledAndThePreview()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\SELRABEX"))
                key.SetValue("source", Camera);
            WriteList(Camera, Mjpeg, "Gone Codec", "None");
            Open();
            _capture.StartPreview();

            string description = _capture.DescribePreviewGraph();

            Assert.Empty(_dialogs);
            string[] lines = description.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "Capture Hardware:", Camera, Analog, "Compatible Filters", Mjpeg, "None", "Current preview" }, lines.Take(7));
            Assert.Contains("GMFBridge Sink", lines);
            foreach (string filter in new[] { "source filter", "mjpeg decompressor", "Smart Tee", "Overlay Filter", "Color Space Converter", "vmr" })
                Assert.Contains(filter, lines);
        }
    }
}
