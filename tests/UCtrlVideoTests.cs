using System;
using System.Linq;
using System.Windows.Forms;
using SELRABEX.raldaZo;
using velteDor.uCtrl;
using Xunit;

namespace Tests
{
    public class UCtrlVideoTests : IDisposable
    {
        public UCtrlVideoTests()
        {
            VideoHost.Settings["preferedSource"] = "FFMPEG";
        }

        public void Dispose()
        {
            VideoJobs.Restore();
        }

        [Fact]
        public void OpensWithItsTabsIconsAndMenusAndMovesAVlcSourceToFfmpeg()
        {
            VideoHost.Settings["preferedSource"] = "VLC";
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
            {
                TabControl tabs = h.Field<TabControl>("_tabVidContext");
                Assert.Equal(new[] { "Video", "Live", "Stream", "Touch", "Enlarge" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Text));
                Assert.Equal(new[] { 1, 0, 2, 3, 3 }, tabs.TabPages.Cast<TabPage>().Select(p => p.ImageIndex));
                Assert.Equal(4, tabs.ImageList.Images.Count);
                Assert.NotNull(h.Field<Button>("cbRecord").Image);
                Assert.NotNull(h.Field<Button>("cbVideoPlay").BackgroundImage);
                Assert.Equal(new[] { "Aspect Ratio", "Video Source Settings", "Advanced", "View Log" }, h.Field<ContextMenuStrip>("_videoMenu").Items.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Same(h.Field<ContextMenuStrip>("_subMenuSave"), h.Field<wyDay.Controls.SplitButton>("cbCaptureSave").SplitMenuStrip);
                // The control always starts on DirectShow and saves the migrated preference.
                Assert.IsType<Vmr9Player>(h.Field<IVmr9Player>("_video"));
                Assert.Equal("FFMPEG", VideoHost.Settings["preferedSource"]);
                VideoHost.Settings.Reload();
                Assert.Equal("FFMPEG", VideoHost.Settings["preferedSource"]);
            }
        }

        /// <summary>The trackbar seek in it also keeps the bar's milliseconds (6300 ms is 6.3 s).</summary>
        [Fact]
        public void VideoTabOpensPlaysSeeksExportsReleasesAndDeletes()
        {
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
                VideoJobs.VideoTab(h);
        }

        [Fact]
        public void VideoSourceDialogSwitchesThePlayerAndReloadsTheFile()
        {
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
                VideoJobs.SourceSwitch(h);
        }

        [Fact]
        public void LiveTabRecordsPausesStopsThenExportsSavesAndDiscards()
        {
            VideoJobs.UseCapture(VideoJobs.Camera, VideoJobs.Compressor);
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
                VideoJobs.LiveTab(h);
        }

        [Fact]
        public void LiveTabWarnsWithoutACompressorAndShowsNoDeviceWithoutACamera()
        {
            Assert.Contains(VideoJobs.OpenLiveTab(new UCtrlVideo(), VideoJobs.Camera, null, out string status), t => t.StartsWith("You have no video compressor set!"));
            Assert.Equal("Ready", status);
            VideoJobs.OpenLiveTab(new UCtrlVideo(), "none", VideoJobs.Compressor, out status);
            Assert.Equal("No Device", status);
        }

        [Fact]
        public void TouchAndEnlargePagesRaiseDetachVideoAndReturnToTheLastTab()
        {
            using (VideoHost h = new VideoHost(new UCtrlVideo()))
            {
                TabControl tabs = h.Field<TabControl>("_tabVidContext");
                h.Tab(2);
                h.Tab(3);
                Assert.Equal(new[] { "Detach True" }, h.Events);
                Assert.Equal("Stream", tabs.SelectedTab.Text);
                Assert.Equal(3, tabs.TabCount);

                // Re-enabled, the pages come back as Enlarge then Touch.
                h.Video.DetachEnabled = true;
                Assert.Equal("Enlarge", tabs.TabPages[3].Text);
                h.Tab(3);
                Assert.Equal(new[] { "Detach True", "Detach False" }, h.Events);
                Assert.False(h.Video.DetachEnabled);
            }
        }

        [Fact]
        public void FrmBusyShowsTaskAndTipsAndItsBarRunsByItselfWhenAuto()
        {
            using (FrmBusy auto = new FrmBusy("Converting video", "Keep the camera connected.", true))
            using (FrmBusy manual = new FrmBusy("Saving", "", false))
            {
                auto.MaxVal = 5;
                auto.Show();
                manual.Show();
                Assert.Equal("Converting video", auto.Task);
                Assert.Equal("Keep the camera connected.", auto.Tips);
                // The bar climbs one step a tick and wraps at its maximum.
                Assert.True(TestUtil.Pump(() => auto.Val >= 3, 5000));
                Assert.True(TestUtil.Pump(() => auto.Val < 2, 5000));
                Assert.Equal(0, manual.Val);
                // A maximum lowered to the bar's value keeps it running and wrapping.
                Assert.True(TestUtil.Pump(() => auto.Val >= 3, 5000));
                auto.MaxVal = 2;
                Assert.True(TestUtil.Pump(() => auto.Val == 1, 5000));
            }
        }
    }
}
