namespace velteDor
{
    using System.Windows.Forms;

    /// <summary>
    /// Asks, after a recording is stopped, whether the survey is over. The owner reads the answer
    /// from DialogResult; Tag holds the video control that opened it.
    /// </summary>
    public class FrmSurveyOver : Form
    {
        private Label _lbQuestion;
        private Button _btnOk;
        private Button _btnCancel;

        public FrmSurveyOver()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this._lbQuestion = new System.Windows.Forms.Label();
            this._btnOk = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // _lbQuestion
            this._lbQuestion.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lbQuestion.Location = new System.Drawing.Point(8, 8);
            this._lbQuestion.Name = "_lbQuestion";
            this._lbQuestion.Size = new System.Drawing.Size(304, 48);
            this._lbQuestion.TabIndex = 0;
            this._lbQuestion.Text = "The recording has stopped.\nIs the survey over?";
            // _btnOk
            this._btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnOk.Location = new System.Drawing.Point(72, 64);
            this._btnOk.Name = "_btnOk";
            this._btnOk.Size = new System.Drawing.Size(116, 28);
            this._btnOk.TabIndex = 1;
            this._btnOk.Text = "Yes, finish survey";
            // _btnCancel
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(196, 64);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(116, 28);
            this._btnCancel.TabIndex = 2;
            this._btnCancel.Text = "No, continue";
            // FrmSurveyOver
            this.AcceptButton = this._btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(320, 100);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnOk);
            this.Controls.Add(this._lbQuestion);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmSurveyOver";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Survey";
            this.ResumeLayout(false);

        }
    }
}
