using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using velteDor;

namespace ExampleHost
{
    /// <summary>
    /// Shows LargeVideo (default) or UCtrlVideo ("uctrl") docked in a form; "rausch" sets IsRausch. It
    /// does the host's part of IVideo: opens what VidChange names, deletes what VidDelete asks for,
    /// grabs stills, saves them as PNG.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            bool useUCtrl = Array.IndexOf(args, "uctrl") >= 0;
            bool rausch = Array.IndexOf(args, "rausch") >= 0;

            IVideo video;
            if (useUCtrl)
                video = new velteDor.uCtrl.UCtrlVideo { IsRausch = rausch };
            else
                video = new LargeVideo { IsRausch = rausch };

            Form form = new Form { Text = "Video library example - " + video.GetType().Name, ClientSize = new Size(800, 600) };
            Label status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Text = "Ready" };
            Button grab = new Button { Dock = DockStyle.Right, Text = "Grab", Enabled = false };
            Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 28 };
            bar.Controls.Add(status);
            bar.Controls.Add(grab);
            video.Dock = DockStyle.Fill;
            form.Controls.Add((Control)video);
            form.Controls.Add(bar);

            string grabFolder = Path.Combine(Path.GetTempPath(), "ExampleHostGrabs");
            int grabCount = 0;

            video.VidChange += (path, placeHolder) =>
            {
                video.ChangeVid(path);
                status.Text = (placeHolder ? "Placeholder video: " : "Video: ") + path;
            };
            video.CapCapable += capable => grab.Enabled = capable;
            grab.Click += (s, e) =>
            {
                int capFrame = 0;
                video.CaptureImage(0, ref capFrame);
            };
            video.CaptureComplete += (bmp, frame, pos) =>
            {
                Directory.CreateDirectory(grabFolder);
                string file = Path.Combine(grabFolder, "grab" + (++grabCount) + ".png");
                bmp.Save(file, ImageFormat.Png);
                status.Text = "Grab of frame " + frame + " saved to " + file;
            };
            video.VidDelete += () =>
            {
                video.VideoDelete();
                status.Text = "Video deleted";
            };
            video.DetachVideo += isTouch => status.Text = "Detach requested" + (isTouch ? " (touch)" : "");
            video.FinishSurvey += param => status.Text = "Survey finished";

            Application.Run(form);
        }
    }
}
