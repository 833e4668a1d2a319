/*
 * Shows a fixed, topmost, screen-centred busy dialog with a task caption, read-only tips text, an
 * image and a progress bar. The constructor fills the caption and tips and, when asked, starts a
 * timer that cycles the bar without caller input. Callers can instead drive the bar through Val
 * and MaxVal, and can change the texts while the form is shown.
 */
namespace velteDor.uCtrl
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FrmBusy : Form
    {
        private Label _lbTask;
        private TextBox _tbTips;
        private Label _label2;
        private PictureBox _pictureBox1;
        private ProgressBar _progressBar1;
        private Timer _timer1;
        private IContainer components;

        /// <summary>
        /// When auto is false the timer stays off, so the bar stays at its initial value unless Val
        /// is set.
        /// </summary>
        public FrmBusy(string sTask, string sTip, bool auto)
        {
            this.InitializeComponent();
            this._lbTask.Text = sTask;
            this._tbTips.Text = sTip;
            if (auto)
            {
                this._timer1.Enabled = true;
            }
        }

        /// <summary>
        /// The timer was created inside components, so disposing that container also disposes the
        /// timer along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._lbTask = new System.Windows.Forms.Label();
            this._tbTips = new System.Windows.Forms.TextBox();
            this._label2 = new System.Windows.Forms.Label();
            this._pictureBox1 = new PictureBox();
            this._progressBar1 = new System.Windows.Forms.ProgressBar();
            this._timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).BeginInit();
            this.SuspendLayout();
            // _lbTask
            this._lbTask.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._lbTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbTask.Location = new System.Drawing.Point(8, 8);
            this._lbTask.Name = "_lbTask";
            this._lbTask.Size = new System.Drawing.Size(384, 32);
            this._lbTask.TabIndex = 0;
            // _tbTips
            this._tbTips.Location = new System.Drawing.Point(8, 80);
            this._tbTips.Multiline = true;
            this._tbTips.Name = "_tbTips";
            this._tbTips.ReadOnly = true;
            this._tbTips.Size = new System.Drawing.Size(384, 72);
            this._tbTips.TabIndex = 1;
            // _label2
            this._label2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._label2.Location = new System.Drawing.Point(8, 64);
            this._label2.Name = "_label2";
            this._label2.Size = new System.Drawing.Size(72, 16);
            this._label2.TabIndex = 2;
            this._label2.Text = "Tips";
            // _pictureBox1
            this._pictureBox1.Image = velteDor.Properties.Resources.viewline300;
            this._pictureBox1.Location = new System.Drawing.Point(8, 160);
            this._pictureBox1.Name = "_pictureBox1";
            this._pictureBox1.Size = new System.Drawing.Size(382, 48);
            this._pictureBox1.SizeMode = PictureBoxSizeMode.Zoom;
            this._pictureBox1.TabIndex = 3;
            this._pictureBox1.TabStop = false;
            // _progressBar1
            this._progressBar1.Location = new System.Drawing.Point(8, 40);
            this._progressBar1.Name = "_progressBar1";
            this._progressBar1.Size = new System.Drawing.Size(384, 16);
            this._progressBar1.TabIndex = 4;
            // _timer1
            this._timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // FrmBusy
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(402, 216);
            this.Controls.Add(this._progressBar1);
            this.Controls.Add(this._pictureBox1);
            this.Controls.Add(this._label2);
            this.Controls.Add(this._tbTips);
            this.Controls.Add(this._lbTask);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FrmBusy";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ViewLine is Busy";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this._pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Incrementing past Maximum would throw, so the step stops at Maximum (a lowered
            // MaxVal may have pulled Value there) and the bar wraps to Minimum once it reaches
            // Maximum; with the default 0..100 range it climbs one step per tick and restarts at
            // 0.
            this._progressBar1.Value = Math.Min(this._progressBar1.Value + 1, this._progressBar1.Maximum);
            if (this._progressBar1.Value >= this._progressBar1.Maximum)
            {
                this._progressBar1.Value = this._progressBar1.Minimum;
            }
        }

        public string Task
        {
            get
            {
                return this._lbTask.Text;
            }
            set
            {
                this._lbTask.Text = value;
            }
        }

        public string Tips
        {
            get
            {
                return this._tbTips.Text;
            }
            set
            {
                this._tbTips.Text = value;
            }
        }

        /// <summary>
        /// ProgressBar rejects values outside Minimum..Maximum with an exception. While the timer
        /// runs, the next tick overwrites whatever is set here.
        /// </summary>
        public int Val
        {
            get
            {
                return this._progressBar1.Value;
            }
            set
            {
                this._progressBar1.Value = value;
            }
        }

        /// <summary>
        /// ProgressBar pulls Value down to the new Maximum if it now exceeds it. The timer then
        /// wraps the bar to Minimum on its next tick.
        /// </summary>
        public int MaxVal
        {
            get
            {
                return this._progressBar1.Maximum;
            }
            set
            {
                this._progressBar1.Maximum = value;
            }
        }
    }
}
