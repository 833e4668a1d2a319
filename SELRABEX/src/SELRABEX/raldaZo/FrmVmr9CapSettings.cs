/*
 * Settings dialog for choosing a capture source and a compressor; each choice is applied through
 * callbacks the owner passes in. Selecting an item calls the matching callback, then GetUpdate
 * asks the owner for the current device and compressor names and reloads the compressor list with
 * either the owner's verified list or every compressor. _listlock keeps the SelectedIndexChanged
 * handlers from reacting while the code itself fills or reselects the lists; it stays set from
 * construction until Load makes its first selection. OK closes with DialogResult.OK, and Rescan
 * closes with Retry.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ViewlineUtils;

namespace SELRABEX.raldaZo;

public class FrmVmr9CapSettings : Form
{
	private Button _btnCompressorSettings;

	private Button _btnSourceSettings;

	private ComboBox _cBoxCompressors;

	private ComboBox _cboxSources;

	private Button _btnOk;

	private Container _components;

	private Vmr9Capture.CallBack _changeSource;

	private Vmr9Capture.CallBackCompressor _changeCompressor;

	private Vmr9Capture.CallBackNoParam _sourceSettings;

	private Vmr9Capture.CallBackNoParam _compressorSettings;

	private Vmr9Capture.CallBackUpdate _updateDetails;

	private string _sDevice;

	private string _sCompressor;

	private Button _btnScan;

	/// <summary>
	/// True whenever a list change comes from code rather than the user; both selection handlers
	/// return early while it is set.
	/// </summary>
	private bool _listlock;

	private ArrayList _allDevices;

	private CheckBox _cbSafe;

	private LinkLabel llInstallXvid;

	private Label label1;

	private ArrayList _allCompressors;

	public FrmVmr9CapSettings(ArrayList alSources, ArrayList alCompressors, Vmr9Capture.CallBack source, Vmr9Capture.CallBackCompressor compressor, Vmr9Capture.CallBackNoParam sSettings, Vmr9Capture.CallBackNoParam cSettings, Vmr9Capture.CallBackUpdate cUpdate, string sDevice, string sCompressor, bool disablePropertyPages = false)
	{
		InitializeComponent();
		// Stays locked until Load finishes, so filling and preselecting the lists trigger no
		// callbacks.
		_listlock = true;
		_cboxSources.Items.AddRange(alSources.ToArray());
		_cBoxCompressors.Items.AddRange(alCompressors.ToArray());
		_allCompressors = alCompressors;
		_allDevices = alSources;
		_changeSource = source;
		_changeCompressor = compressor;
		_sourceSettings = sSettings;
		_compressorSettings = cSettings;
		_updateDetails = cUpdate;
		_cbSafe.Checked = true;
		_sDevice = sDevice;
		_sCompressor = sCompressor;
		// disablePropertyPages hides and disables both Properties buttons.
		_btnCompressorSettings.Visible = (_btnCompressorSettings.Enabled = !disablePropertyPages);
		_btnSourceSettings.Visible = (_btnSourceSettings.Enabled = !disablePropertyPages);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && _components != null)
		{
			_components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this._btnCompressorSettings = new System.Windows.Forms.Button();
		this._btnSourceSettings = new System.Windows.Forms.Button();
		this._cBoxCompressors = new System.Windows.Forms.ComboBox();
		this._cboxSources = new System.Windows.Forms.ComboBox();
		this._btnOk = new System.Windows.Forms.Button();
		this._btnScan = new System.Windows.Forms.Button();
		this._cbSafe = new System.Windows.Forms.CheckBox();
		this.llInstallXvid = new System.Windows.Forms.LinkLabel();
		this.label1 = new System.Windows.Forms.Label();
		base.SuspendLayout();
		this._btnCompressorSettings.Location = new System.Drawing.Point(280, 48);
		this._btnCompressorSettings.Name = "_btnCompressorSettings";
		this._btnCompressorSettings.Size = new System.Drawing.Size(88, 24);
		this._btnCompressorSettings.TabIndex = 7;
		this._btnCompressorSettings.Text = "Properties";
		this._btnCompressorSettings.Click += new System.EventHandler(btnCompressorSettings_Click);
		this._btnSourceSettings.Location = new System.Drawing.Point(280, 16);
		this._btnSourceSettings.Name = "_btnSourceSettings";
		this._btnSourceSettings.Size = new System.Drawing.Size(88, 24);
		this._btnSourceSettings.TabIndex = 6;
		this._btnSourceSettings.Text = "Properties";
		this._btnSourceSettings.Click += new System.EventHandler(btnSourceSettings_Click);
		this._cBoxCompressors.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this._cBoxCompressors.Location = new System.Drawing.Point(16, 48);
		this._cBoxCompressors.Name = "_cBoxCompressors";
		this._cBoxCompressors.Size = new System.Drawing.Size(256, 21);
		this._cBoxCompressors.TabIndex = 5;
		this._cBoxCompressors.SelectedIndexChanged += new System.EventHandler(cBoxCompressors_SelectedIndexChanged);
		this._cboxSources.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
		this._cboxSources.Location = new System.Drawing.Point(16, 16);
		this._cboxSources.Name = "_cboxSources";
		this._cboxSources.Size = new System.Drawing.Size(256, 21);
		this._cboxSources.TabIndex = 4;
		this._cboxSources.SelectedIndexChanged += new System.EventHandler(cboxSources_SelectedIndexChanged);
		this._btnOk.Location = new System.Drawing.Point(342, 166);
		this._btnOk.Name = "_btnOk";
		this._btnOk.Size = new System.Drawing.Size(72, 24);
		this._btnOk.TabIndex = 8;
		this._btnOk.Text = "OK";
		this._btnOk.Click += new System.EventHandler(btnOK_Click);
		this._btnScan.Location = new System.Drawing.Point(16, 78);
		this._btnScan.Name = "_btnScan";
		this._btnScan.Size = new System.Drawing.Size(144, 24);
		this._btnScan.TabIndex = 9;
		this._btnScan.Text = "Rescan Compressors";
		this._btnScan.Click += new System.EventHandler(btnScan_Click);
		this._cbSafe.Location = new System.Drawing.Point(184, 80);
		this._cbSafe.Name = "_cbSafe";
		this._cbSafe.Size = new System.Drawing.Size(184, 24);
		this._cbSafe.TabIndex = 10;
		this._cbSafe.Text = "Hide non verified Compressors";
		this._cbSafe.CheckedChanged += new System.EventHandler(cbSafe_CheckedChanged);
		this.llInstallXvid.Location = new System.Drawing.Point(13, 115);
		this.llInstallXvid.MaximumSize = new System.Drawing.Size(250, 13);
		this.llInstallXvid.Name = "llInstallXvid";
		this.llInstallXvid.Size = new System.Drawing.Size(233, 13);
		this.llInstallXvid.TabIndex = 11;
		this.llInstallXvid.TabStop = true;
		this.llInstallXvid.Text = "Install XVid - Recommended Encoder";
		this.llInstallXvid.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(llInstallXvid_LinkClicked);
		this.label1.AutoSize = true;
		this.label1.Location = new System.Drawing.Point(14, 137);
		this.label1.Name = "label1";
		this.label1.Size = new System.Drawing.Size(333, 13);
		this.label1.TabIndex = 12;
		this.label1.Text = "XVid is a third party product and will be downloaded from the Internet.";
		base.AcceptButton = this._btnOk;
		base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
		base.ClientSize = new System.Drawing.Size(416, 192);
		base.Controls.Add(this.label1);
		base.Controls.Add(this.llInstallXvid);
		base.Controls.Add(this._cbSafe);
		base.Controls.Add(this._btnScan);
		base.Controls.Add(this._btnOk);
		base.Controls.Add(this._btnCompressorSettings);
		base.Controls.Add(this._btnSourceSettings);
		base.Controls.Add(this._cBoxCompressors);
		base.Controls.Add(this._cboxSources);
		base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		base.MaximizeBox = false;
		base.MinimumSize = new System.Drawing.Size(432, 176);
		base.Name = "FrmVmr9CapSettings";
		base.ShowInTaskbar = false;
		base.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		base.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		this.Text = "Settings";
		base.TopMost = true;
		base.Load += new System.EventHandler(frmVMR9CapSettings_Load);
		base.ResumeLayout(false);
		base.PerformLayout();
	}

	private void btnSourceSettings_Click(object sender, EventArgs e)
	{
		_sourceSettings();
	}

	private void btnCompressorSettings_Click(object sender, EventArgs e)
	{
		_compressorSettings();
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.OK;
	}

	private void cboxSources_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (_listlock)
		{
			return;
		}
		_listlock = true;
		try
		{
			// A failed switch is reported, and GetUpdate still runs so the lists show what the
			// owner actually has selected.
			_changeSource(_cboxSources.Text);
		}
		catch (Exception ex)
		{
			MessageBox.Show("Error changing source: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
		finally
		{
			GetUpdate();
			_listlock = false;
		}
	}

	private void cBoxCompressors_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (_listlock)
		{
			return;
		}
		_listlock = true;
		try
		{
			_changeCompressor(_cBoxCompressors.Text, false);
		}
		catch (Exception ex)
		{
			MessageBox.Show("Error changing compressor: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
		finally
		{
			GetUpdate();
			_listlock = false;
		}
	}

	/// <summary>
	/// With the filter checked, the list is whatever the owner's update callback returns; otherwise
	/// the callback still runs to refresh the ref names, and all compressors are listed. An empty
	/// compressor name selects the None entry, and FindStringExact gives -1 for a missing name,
	/// which clears the selection.
	/// </summary>
	private void GetUpdate()
	{
		if (_cbSafe.Checked)
		{
			_cBoxCompressors.Items.Clear();
			_cBoxCompressors.Items.AddRange(_updateDetails(ref _sDevice, ref _sCompressor).ToArray());
		}
		else
		{
			_updateDetails(ref _sDevice, ref _sCompressor);
			_cBoxCompressors.Items.Clear();
			_cBoxCompressors.Items.AddRange(_allCompressors.ToArray());
		}
		if (_sCompressor != "")
		{
			_cBoxCompressors.SelectedIndex = _cBoxCompressors.FindStringExact(_sCompressor);
		}
		else
		{
			_cBoxCompressors.SelectedIndex = _cBoxCompressors.FindStringExact("None");
		}
		_cboxSources.SelectedIndex = _cboxSources.FindStringExact(_sDevice);
	}

	private void frmVMR9CapSettings_Load(object sender, EventArgs e)
	{
		if (_sDevice != "")
		{
			_cboxSources.SelectedIndex = _cboxSources.FindStringExact(_sDevice);
		}
		else if (_cboxSources.Items.Count > 0)
		{
			// Without a saved device the first listed source is selected and applied straight away
			// so the owner sets one up.
			_cboxSources.SelectedIndex = 0;
			_changeSource(_cboxSources.Text);
		}
		if (_sCompressor != "")
		{
			_cBoxCompressors.SelectedIndex = _cBoxCompressors.FindStringExact(_sCompressor);
		}
		else
		{
			_cBoxCompressors.SelectedIndex = _cBoxCompressors.FindStringExact("None");
		}
		_listlock = false;
	}

	private void btnScan_Click(object sender, EventArgs e)
	{
		base.DialogResult = DialogResult.Retry;
		Hide();
	}

	private void cbSafe_CheckedChanged(object sender, EventArgs e)
	{
		// Locked so that reselecting after the list reloads does not apply the compressor again.
		_listlock = true;
		GetUpdate();
		_listlock = false;
	}

	private void llInstallXvid_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
	{
		new RemoteInstaller(Path.Combine(Path.GetTempPath(), "ViewlineUpdates")).InstallRemoteSetup("https://updates.example/wp-content/downloads/latestinstallers/xvid-installer.zip", true);
	}
}
