namespace velteDor
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Asks for a network stream address. The list offers the saved stream history, newest first
    /// and without repeats; the address can also be typed.
    /// </summary>
    public class FrmStreamOpen : Form
    {
        private Label _label1;
        private ComboBox _cbSource;
        private Button _btnOk;
        private Button _btnCancel;

        public FrmStreamOpen()
        {
            this.InitializeComponent();
            // The history is appended on every play, so the last entries are the newest.
            this._cbSource.Items.AddRange(velteDor.Properties.Settings.Default.streamHistory.Cast<string>().Reverse().Distinct().ToArray());
        }

        /// <summary>
        /// The address as entered, without surrounding spaces.
        /// </summary>
        public string Source
        {
            get
            {
                return this._cbSource.Text.Trim();
            }
        }

        private void InitializeComponent()
        {
            this._label1 = new System.Windows.Forms.Label();
            this._cbSource = new System.Windows.Forms.ComboBox();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // _label1
            this._label1.Location = new System.Drawing.Point(8, 8);
            this._label1.Name = "_label1";
            this._label1.Size = new System.Drawing.Size(384, 16);
            this._label1.TabIndex = 0;
            this._label1.Text = "Stream address (rtsp://, http://, udp:// ...)";
            // _cbSource
            this._cbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDown;
            this._cbSource.Location = new System.Drawing.Point(8, 28);
            this._cbSource.Name = "_cbSource";
            this._cbSource.Size = new System.Drawing.Size(384, 21);
            this._cbSource.TabIndex = 1;
            // _btnOk
            this._btnOk.Location = new System.Drawing.Point(236, 60);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(75, 24);
            this._btnOk.TabIndex = 2;
            this._btnOk.Text = "OK";
            this._btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // _btnCancel
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(317, 60);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 24);
            this._btnCancel.TabIndex = 3;
            this._btnCancel.Text = "Cancel";
            // FrmStreamOpen
            this.AcceptButton = this._btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(400, 92);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._cbSource);
            this.Controls.Add(this._label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmStreamOpen";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open Stream";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// An empty address keeps the form open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            if (this.Source == "")
            {
                this._cbSource.Focus();
                return;
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
