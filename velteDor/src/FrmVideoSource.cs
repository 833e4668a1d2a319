namespace velteDor
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Lets the user choose the preferred video source: "VLC" or a DirectShow decoder ("FFMPEG",
    /// "LAV"). OK saves the choice to the settings; the caller then rebuilds its player. Cancel
    /// changes nothing.
    /// </summary>
    public class FrmVideoSource : Form
    {
        private GroupBox _gbSource;
        private RadioButton _rbVlc;
        private RadioButton _rbFfmpeg;
        private RadioButton _rbLav;
        private Button _btnOk;
        private Button _btnCancel;

        public FrmVideoSource()
        {
            this.InitializeComponent();
            // The radio button texts are the setting's values; an unknown value checks none.
            foreach (RadioButton rb in this._gbSource.Controls)
            {
                rb.Checked = rb.Text == velteDor.Properties.Settings.Default.preferedSource;
            }
        }

        private void InitializeComponent()
        {
            this._gbSource = new System.Windows.Forms.GroupBox();
            this._rbVlc = new System.Windows.Forms.RadioButton();
            this._rbFfmpeg = new System.Windows.Forms.RadioButton();
            this._rbLav = new System.Windows.Forms.RadioButton();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._gbSource.SuspendLayout();
            this.SuspendLayout();
            // _gbSource
            this._gbSource.Controls.Add(this._rbVlc);
            this._gbSource.Controls.Add(this._rbFfmpeg);
            this._gbSource.Controls.Add(this._rbLav);
            this._gbSource.Location = new System.Drawing.Point(8, 8);
            this._gbSource.Name = "_gbSource";
            this._gbSource.Size = new System.Drawing.Size(224, 100);
            this._gbSource.TabIndex = 0;
            this._gbSource.TabStop = false;
            this._gbSource.Text = "Preferred video source";
            // _rbVlc
            this._rbVlc.Location = new System.Drawing.Point(12, 20);
            this._rbVlc.Name = "_rbVlc";
            this._rbVlc.Size = new System.Drawing.Size(200, 24);
            this._rbVlc.TabIndex = 0;
            this._rbVlc.Text = "VLC";
            // _rbFfmpeg
            this._rbFfmpeg.Location = new System.Drawing.Point(12, 44);
            this._rbFfmpeg.Name = "_rbFfmpeg";
            this._rbFfmpeg.Size = new System.Drawing.Size(200, 24);
            this._rbFfmpeg.TabIndex = 1;
            this._rbFfmpeg.Text = "FFMPEG";
            // _rbLav
            this._rbLav.Location = new System.Drawing.Point(12, 68);
            this._rbLav.Name = "_rbLav";
            this._rbLav.Size = new System.Drawing.Size(200, 24);
            this._rbLav.TabIndex = 2;
            this._rbLav.Text = "LAV";
            // _btnOk
            this._btnOk.Location = new System.Drawing.Point(76, 116);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 24);
            this._btnOk.TabIndex = 1;
            this._btnOk.Text = "OK";
            this._btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // _btnCancel
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(157, 116);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 24);
            this._btnCancel.TabIndex = 2;
            this._btnCancel.Text = "Cancel";
            // FrmVideoSource
            this.AcceptButton = this._btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(240, 148);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._gbSource);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmVideoSource";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Video Source";
            this._gbSource.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Saves the checked source; with none checked the setting is left as it is.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            foreach (RadioButton rb in this._gbSource.Controls)
            {
                if (rb.Checked)
                {
                    velteDor.Properties.Settings.Default.preferedSource = rb.Text;
                    velteDor.Properties.Settings.Default.Save();
                }
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
