using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using raldaZo;
using SELRABEX.raldaZo;
using ViewlineUtils;
using velteDor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RauschCapture as the controls join it (a preview panel on a shown form), on the driver and
    /// screen stand-ins. The stand-in screen has 24 rows of 80 columns, so the last row is 23.
    /// </summary>
    public class RauschCaptureTests : IDisposable
    {
        private readonly Form _form;
        private readonly RauschCapture _cap;

        public RauschCaptureTests()
        {
            RauschInstruments.ClearScreen();
            _form = new Form { Width = 400, Height = 300 };
            Panel panel = new Panel { Dock = DockStyle.Fill };
            _form.Controls.Add(panel);
            _form.Show();
            _cap = new RauschCapture(panel, _form.Handle);
        }

        public void Dispose()
        {
            if (!_cap.IsDisposed)
                _cap.Dispose();
            _form.Dispose();
        }

        private static string Row(int row) => RauschInstruments.ScreenLines[row].TrimEnd();

        private static bool ScreenBlank() => RauschInstruments.ScreenLines.All(l => l.Trim() == "");

        [Fact]
        public void StartPreview_RaisesReady()
        {
            bool ready = false;
            _cap.Ready += () => ready = true;
            _cap.StartPreview();
            Assert.True(ready);
            Assert.True(_cap.IsReady());
        }

        [Fact]
        public void Record_PauseResumeStop_FileGrowsOnlyWhileRecording()
        {
            string file = Path.Combine(TestUtil.TempDir("rausch"), "capture.mp4");
            int recordingEvents = 0, pausing = 0, stopping = 0;
            _cap.MediaRecording += () => recordingEvents++;
            _cap.Pausing += () => pausing++;
            _cap.Stopping += () => stopping++;
            _cap.StartPreview();

            _cap.Record(file);
            Assert.True(_cap.Recording);
            Assert.Equal(1, recordingEvents);
            Assert.True(TestUtil.Pump(() => File.Exists(file) && new FileInfo(file).Length > 100000, 3000));

            _cap.Pause();
            Assert.True(_cap.Paused);
            Assert.Equal(1, pausing);
            TimeSpan pos = _cap.Position;
            long size = new FileInfo(file).Length;
            TestUtil.Wait(400);
            Assert.Equal(pos, _cap.Position);
            Assert.Equal(size, new FileInfo(file).Length);

            _cap.Pause();
            Assert.False(_cap.Paused);
            Assert.Equal(2, recordingEvents);
            TestUtil.Wait(400);
            Assert.True(_cap.Position > pos);
            Assert.True(new FileInfo(file).Length > size);

            _cap.Stop();
            Assert.Equal(1, stopping);
            Assert.False(_cap.Recording);
            Assert.True(_cap.Stopped);
            size = new FileInfo(file).Length;
            TestUtil.Wait(300);
            Assert.Equal(size, new FileInfo(file).Length);
        }

        [Fact]
        public void CaptureFrame_RaisesCaptureCompleteWithDriverFrame()
        {
            Bitmap got = null;
            long real = 0, published = 0;
            _cap.CaptureComplete += (b, r, p) => { got = b; real = r; published = p; };
            _cap.StartPreview();
            _cap.CaptureFrame();
            Assert.NotNull(got);
            Assert.Equal(new Size(320, 240), got.Size);
            // the driver's test pattern: a white bar on the left, blue second from the right
            Assert.Equal(Color.White.ToArgb(), got.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), got.GetPixel(260, 5).ToArgb());
            Assert.Equal(-1, real);
            Assert.Equal(-1, published);
        }

        [Fact]
        public void OverlayText_WritesAtMappedCell_CentreTakesMiddleRow()
        {
            // AlignLeft keeps the row; positions are divided by 3 into cells: posX 32 -> column 10, posY 17 -> row 5
            _cap.OverlayText(1, "SPEED 12", VideoOverlayHelper.Alignment.AlignLeft, posX: 32, posY: 17);
            Assert.Equal(new string(' ', 10) + "SPEED 12", Row(5));
            // AlignCentre (the default) replaces the row with (23 - 1 line) / 2 = 11; the column stays
            _cap.OverlayText(2, "MID", posX: 6, posY: 60);
            Assert.Equal("  MID", Row(11));
            Assert.Equal("", Row(20));
        }

        [Fact]
        public void HideText_ClearsAndRedrawsOthers_ShowTextWritesAgain()
        {
            _cap.OverlayText(1, "ONE", VideoOverlayHelper.Alignment.AlignLeft, posY: 3);
            _cap.OverlayText(2, "TWO", VideoOverlayHelper.Alignment.AlignLeft, posY: 6);
            // text written on the screen by someone else is gone after the redraw
            RauschInstruments.WriteTextXY(9, 0, "OTHER");

            _cap.HideText(1);
            Assert.Equal("", Row(1));
            Assert.Equal("TWO", Row(2));
            Assert.Equal("", Row(9));

            _cap.ShowText(1);
            Assert.Equal("ONE", Row(1));
            Assert.Equal("TWO", Row(2));

            // an unknown id still clears and redraws
            RauschInstruments.WriteTextXY(9, 0, "OTHER");
            _cap.HideText(99);
            Assert.Equal("", Row(9));
            Assert.Equal("ONE", Row(1));
        }

        [Fact]
        public void Dispose_StopsRecordingAndClearsScreen_HideTextThenLeavesScreen()
        {
            string file = Path.Combine(TestUtil.TempDir("rausch"), "capture.mp4");
            _cap.StartPreview();
            _cap.OverlayText(1, "REC", VideoOverlayHelper.Alignment.AlignLeft);
            _cap.Record(file);
            TestUtil.Wait(200);

            _cap.Dispose();
            Assert.True(_cap.IsDisposed);
            Assert.True(ScreenBlank());
            long size = new FileInfo(file).Length;
            TestUtil.Wait(200);
            Assert.Equal(size, new FileInfo(file).Length);

            RauschInstruments.WriteTextXY(0, 0, "KEEP");
            _cap.HideText(1);
            Assert.Equal("KEEP", Row(0));
        }

        [Fact]
        public void Layout_ClampsToLastRow_WritesOneRowPerLine()
        {
            // a row past the screen is clamped to the last row (23)
            _cap.OverlayText(1, "LAST", VideoOverlayHelper.Alignment.AlignLeft, posY: 300);
            Assert.Equal("LAST", Row(23));

            // one row per line, each line trimmed
            _cap.OverlayText(2, "L1\r\n  L2 \nL3", VideoOverlayHelper.Alignment.AlignLeft, posX: 30, posY: 30);
            Assert.Equal(new[] { "L1", "L2", "L3" }, new[] { Row(10), Row(11), Row(12) }.Select(r => r.Trim()));
            Assert.Equal(10, Row(11).IndexOf("L2"));

            // lines that fall past the last row all land on it, each over the one before
            RauschInstruments.ClearScreen();
            _cap.OverlayText(3, "X\nYYYY\nZZ", VideoOverlayHelper.Alignment.AlignLeft, posY: 66);
            Assert.Equal("X", Row(22));
            Assert.Equal("ZZYY", Row(23));

            // centred rows for three lines: (23 - 3) / 2 = 10
            RauschInstruments.ClearScreen();
            _cap.OverlayText(4, "C1\nC2\nC3", posY: 3);
            Assert.Equal(new[] { "", "C1", "C2", "C3", "" }, Enumerable.Range(9, 5).Select(Row));
        }

        [Fact]
        public void LargeVideo_IsRausch_LiveTabRecordsCaptureMp4()
        {
            // the video tab on VLC, so that only the live tab's capture is under test
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(LargeVideo).Assembly
                .GetType("velteDor.Properties.Settings").GetProperty("Default").GetValue(null);
            object source = settings["preferedSource"];
            settings["preferedSource"] = "VLC";
            try
            {
                string file = Path.Combine(Path.GetTempPath(), "VMR9Capture", "capture.mp4");
                using (Form f = new Form { Width = 640, Height = 480 })
                using (TestUtil.DialogAnswerer answer = TestUtil.Answer(DialogResult.OK))
                {
                    LargeVideo lv = new LargeVideo { Dock = DockStyle.Fill, IsRausch = true };
                    lv.CapCapable += b => { };
                    f.Controls.Add(lv);
                    f.Show();
                    T Field<T>(string name) => (T)typeof(LargeVideo).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lv);
                    Field<TabControl>("_tabVidContext").SelectedIndex = 1;
                    Button record = Field<Button>("cbRecord");
                    Assert.True(TestUtil.Pump(() => record.Enabled, 3000));

                    record.PerformClick();
                    Assert.Equal("Stop", record.Text);
                    Assert.True(TestUtil.Pump(() => File.Exists(file) && new FileInfo(file).Length > 100000, 3000));
                    Assert.True(TestUtil.Pump(() => record.Enabled, 3000));
                    // the first press arms Stop, the second stops (the survey dialog is answered)
                    record.PerformClick();
                    record.PerformClick();
                    long size = new FileInfo(file).Length;
                    TestUtil.Wait(300);
                    Assert.Equal(size, new FileInfo(file).Length);
                    lv.Dispose();
                }
            }
            finally
            {
                settings["preferedSource"] = source;
            }
        }
    }
}
