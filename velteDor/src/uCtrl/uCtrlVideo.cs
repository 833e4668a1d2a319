/*
 * Hosts three video sources on one tabbed control: file playback through _video, a live capture
 * device through _capture (created on first use), and a network stream through _stream. Two
 * further tabs, Enlarge and Touch, only ask the host to detach the view. The player objects raise
 * state events (Ready, Offline, MediaPlaying, Stopping, MediaRecording), and the handlers here
 * turn them into button states and CapCapable notifications, marshalling to the UI thread where
 * they may arrive from elsewhere. Recordings go to fixed temp file names under a VMR9Capture
 * folder in the system temp path, and are then handed to the host through VidChange or copied out
 * on export. The selected tab index (0 video, 1 live, 2 stream) decides which source CanCapture,
 * CaptureImage, Pause and GetMediaPosition act on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using SELRABEX.raldaZo;
using DirectShowLib;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;

namespace velteDor.uCtrl
{
    /// <summary>
    /// Implements IVideo. The host drives the control through public members such as ChangeVid,
    /// VideoDelete, VideoRelease, CaptureImage and RestartCapture. It listens to the events below
    /// to learn whether a frame grab is possible and when recording starts, pauses, resumes or
    /// stops.
    /// </summary>
    public class UCtrlVideo : UserControl, IVideo
    {
        /// <summary>
        /// File player. The source-settings handler disposes and replaces it, so it may hold a
        /// Vmr9Player or a VLCPlayer. Code that keeps a reference across that handler would hold a
        /// disposed object.
        /// </summary>
        private SELRABEX.raldaZo.IVmr9Player _video = null;
        /// <summary>
        /// Live capture device. It stays null until SetVideoFirst or RestartCapture builds it, as a
        /// Vmr9Capture or a RauschCapture depending on IsRausch at that moment. Most handlers check
        /// it for null first; some, such as cbPause_Click and UpdateCaptureDisplay, assume it
        /// exists.
        /// </summary>
        private SELRABEX.raldaZo.IVmr9Capture _capture = null;
        /// <summary>
        /// Stream player, always a VLCPlayer. Stream-only calls cast it back to VLCPlayer.
        /// </summary>
        private SELRABEX.raldaZo.IVmr9Player _stream = null;
        /// <summary>
        /// Path of the loaded file. Null means nothing is loaded, loading failed or the player went
        /// offline. An empty string means the file was deleted or released. ChangeVid compares
        /// against it to skip reloading the same path.
        /// </summary>
        private string _sActiveVideo = null;
        /// <summary>
        /// Folder for temporary recordings. The record, save, export and discard handlers build
        /// file names by appending a name directly to this string.
        /// </summary>
        private string _sTempPath;
        /// <summary>
        /// Initial folder for the open and export dialogs. It is replaced by the folder of each
        /// file successfully opened or exported, and the host can read or set it through
        /// VideoSavePath.
        /// </summary>
        private string _lastVideoSavePath;
        /// <summary>
        /// Set when a live recording starts. The save, placeholder and export handlers only act
        /// while it is true. Within this class, only discarding clears it.
        /// </summary>
        private bool _bNewCapture = false;
        /// <summary>
        /// Blink phase for the live status label. UpdateCaptureDisplay cycles it 0 to 15, showing
        /// text on 0-9 and blanking on 10-15. At 100 ms ticks that is 1.0 s shown and 0.6 s blank.
        /// </summary>
        private int _nBlinkCount;
        /// <summary>
        /// Set while the tab handler moves the selection itself, so the nested SelectedIndexChanged
        /// it triggers returns at once instead of running the detach logic again.
        /// </summary>
        private bool _bTabLock;
        /// <summary>
        /// Last trackbar value seen by ctbVid_ValueChanged. Only a jump of more than 4000 from it
        /// causes a seek.
        /// </summary>
        private int _nTrackPrevious;
        /// <summary>
        /// True while the mouse is held on the trackbar. During that time the playback timer stops
        /// moving the bar and the frame box, and ctbVid_ValueChanged does not seek.
        /// </summary>
        private bool _trackLock;
        /// <summary>
        /// Address chosen in the stream dialog. It is shown in the status label and added to the
        /// saved stream history each time playback starts.
        /// </summary>
        private string _streamSource;
        /// <summary>
        /// True from the start of a stream recording until it is saved, exported or discarded.
        /// While it is true, the stream Record button is not re-enabled when the stream starts
        /// playing.
        /// </summary>
        private bool _bNewStreamCapture;
        /// <summary>
        /// Enabled while the file plays. Each tick refreshes the frame box, the trackbar and the
        /// time text through UpdateVideoDisplay.
        /// </summary>
        private System.Windows.Forms.Timer _videoTmr = new System.Windows.Forms.Timer();
        /// <summary>
        /// Enabled when the capture device reports recording. Each tick updates the elapsed time
        /// and the blinking status through UpdateCaptureDisplay.
        /// </summary>
        private System.Windows.Forms.Timer _captureTmr = new System.Windows.Forms.Timer();
        /// <summary>
        /// Drives stepped seeking while the forward or reverse button is held down, for decoders
        /// other than FFMPEG.
        /// </summary>
        private System.Windows.Forms.Timer _seekTimer = new System.Windows.Forms.Timer();
        private bool _seekForward = true;
        /// <summary>
        /// One-shot timer. It re-enables Record one second after recording begins, so Stop cannot
        /// be pressed straight after Record.
        /// </summary>
        System.Windows.Forms.Timer _recordButtonTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Tab image list assigned in the constructor in place of the designer's list. Its order
        /// (live, video, stream, enlarge) matches the ImageIndex values 0 to 3 set on the tab
        /// pages.
        /// </summary>
        System.Windows.Forms.ImageList _imgL = new System.Windows.Forms.ImageList();
        /// <summary>
        /// Capture log text shown by the View Log item of the capture menu. It is only appended to
        /// in this class.
        /// </summary>
        private StringBuilder _captureLog = new StringBuilder();
        /// <summary>
        /// File player log text shown by the View Log item of the video menu. It is only appended
        /// to in this class.
        /// </summary>
        private StringBuilder _videoLog = new StringBuilder();

        private System.Windows.Forms.TabControl _tabVidContext;
        private System.Windows.Forms.TabPage _tabVideo;
        private System.Windows.Forms.TabPage _tabCapture;
        private System.Windows.Forms.Panel _pnlCapturePreview;
        private wyDay.Controls.SplitButton cbOpenVideo;
        private wyDay.Controls.SplitButton cbExportVideo;
        private System.Windows.Forms.Button cbDeleteVideo;
        private System.Windows.Forms.Button cbRecord;
        private System.Windows.Forms.Button cbPause;
        private System.Windows.Forms.Button cbDiscardCapture;
        private System.Windows.Forms.TextBox _txtDuration;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.Panel _pnlVideo;
        private System.Windows.Forms.Button cbVideoPlay;
        private System.Windows.Forms.Button cbVideoPause;
        private System.Windows.Forms.Button cbVideoStop;
        private System.Windows.Forms.NumericUpDown _nudFrame;
        private System.Windows.Forms.TextBox _tbDuration;
        private System.Windows.Forms.TextBox _tbVideoDetails;
        private wyDay.Controls.SplitButton cbCaptureSave;
        private System.Windows.Forms.GroupBox _gbCurrentRecording;
        private System.Windows.Forms.Label _lbStatus;
        private System.Windows.Forms.Button cbCaptureExport;
        private GradientControls.ColorTrackBar _ctbVid;
        private System.Windows.Forms.ContextMenu _captureMenu;
        private System.Windows.Forms.MenuItem _mnuItemSettings;
        private System.Windows.Forms.MenuItem _mnuRefresh;
        private System.Windows.Forms.Timer _saveTimer;
        private System.Windows.Forms.ContextMenuStrip _subMenuSave;
        private System.Windows.Forms.ToolStripMenuItem _saveToActiveHeaderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _saveToPlaceholderToolStripMenuItem;
        private System.Windows.Forms.ContextMenuStrip _subMenuOpen;
        private System.Windows.Forms.ToolStripMenuItem _saveToActiveHeaderToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _saveToPlaceholderToolStripMenuItem1;
        private System.Windows.Forms.ContextMenuStrip _videoMenu;
        private System.Windows.Forms.ToolStripMenuItem _aspectRatioToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _defaultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _wideToolStripMenuItem;
        private System.Windows.Forms.MenuItem _menuItem1;
        private System.Windows.Forms.MenuItem _mnuItemCapAspectDefault;
        private System.Windows.Forms.MenuItem _mnuItmCapAspectWide;
        private System.Windows.Forms.TabPage _tabDetach;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuItem _mnuAnalogFormat;
        private System.Windows.Forms.TabPage _tabPageStream;
        private System.Windows.Forms.Label _lblStreamControl;
        private System.Windows.Forms.GroupBox _gbStreamRecording;
        private System.Windows.Forms.Button cbStreamExport;
        private wyDay.Controls.SplitButton _spSaveStreamrecording;
        private System.Windows.Forms.Button cbStreamDiscard;
        private System.Windows.Forms.Button _buttonRecordStream;
        private System.Windows.Forms.Button _butOpenStream;
        private System.Windows.Forms.Label _lblStatus;
        private System.Windows.Forms.ContextMenuStrip _subMenuStream;
        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _toolStripStreamPlaceholder;
        private System.Windows.Forms.Button _butStopStream;
        private System.Windows.Forms.ImageList _imageList1;
        private System.Windows.Forms.Button cbVideoReverse;
        private System.Windows.Forms.Button cbVideoForward;
        private System.Windows.Forms.ToolStripMenuItem _videoSourceSettingsToolStripMenuItem;
        private System.Windows.Forms.TabPage _tabTouch;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.ToolStripMenuItem advancedToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mehToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem rendererSettingsToolStripMenuItem;
        private System.Windows.Forms.MenuItem menuItem7;
        private System.Windows.Forms.MenuItem _menuItem2;
        private System.Windows.Forms.ToolStripMenuItem _videoHelpToolStripMenuItem;
        private System.Windows.Forms.Panel _pnlStream;
        private System.Windows.Forms.MenuItem menuItem8;
        private System.Windows.Forms.ToolStripMenuItem viewLogToolStripMenuItem;

        /// <summary>
        /// True while the current source is playing or recording. Many handlers set it, and the
        /// host can read it.
        /// </summary>
        public bool Active { get; set; } = false;
        /// <summary>
        /// When true, the next capture object created is a RauschCapture and the live temp file is
        /// capture.mp4 instead of temp.avi. The file name is read on each use, but an existing
        /// capture object is only swapped when it is recreated.
        /// </summary>
        public bool IsRausch { get; set; } = false;

        /// <summary>
        /// Raised with true or false after most state changes, to tell the host whether a frame
        /// grab is possible right now.
        /// </summary>
        public event CaptureCapable CapCapable;
        public event VideoDeleting VidDelete;
        public event VideoChanging VidChange;
        public event VideoAttaching VidAttach;
        public event FrameCaptureComplete CaptureComplete;
        public event Detach DetachVideo;
        public event SomeFunctionDelegate VideoPathChanged;
        public event SomeFunctionDelegate FinishSurvey;
        public event SomeFunctionDelegate LogUpdate;
        public event RecordingStart RecordStart;
        public event RecordingPause RecordPause;
        public event RecordingStop RecordStop;
        public event RecordContinue RecordContinue;

        /// <summary>
        /// Dispatches on the selected tab. Any other index returns false, and so does a tab whose
        /// source is null.
        /// </summary>
        public bool CanCapture()
        {
            if (_tabVidContext.SelectedIndex == 0)
            {
                // ** video mode
                if (_video == null) return false;
                return _video.ReadyForCapture;
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                // ** capture mode
                if (_capture == null) return false;
                return _capture.IsReady();
            }
            else if (_tabVidContext.SelectedIndex == 2)
            {
                // ** stream mode
                if (_stream == null) return false;
                return _stream.Playing;
            }
            return false;
        }

        /// <summary>
        /// Returns an empty string until a capture device has been created.
        /// </summary>
        public string DescribeCapturePreview()
        {
            if (_capture != null) return _capture.DescribePreviewGraph();
            return "";
        }

        /// <summary>
        /// Both factors are truncated to int before multiplying. For example, 29.97 fps and 10.9 s
        /// give 29 × 10 = 290. The result is 0 when there is no player or the duration is under one
        /// second, and callers treat 0 as "frame navigation unavailable".
        /// </summary>
        public int MaxFrames
        {
            get
            {
                int frames = 0;
                if (_video != null)
                {
                    frames = (int)_video.PublishedFrameRate * (int)_video.Duration.TotalSeconds;
                }
                return frames;
            }
        }

        /// <summary>
        /// Setting this raises SelectedIndexChanged. Selecting tab 1 therefore runs the live-tab
        /// logic, which may create the capture device.
        /// </summary>
        public int ActiveTab
        {
            get { return _tabVidContext.SelectedIndex; }
            set { _tabVidContext.SelectedIndex = value; }
        }

        /// <summary>
        /// Builds the designer layout, then the file and stream players, the timers and the temp
        /// folder. The capture device is not created here; that waits until the Live tab is first
        /// used.
        /// </summary>
        public UCtrlVideo()
        {
            InitializeComponent();
            _imgL.Images.Add(Properties.Resources.live);
            _imgL.Images.Add(Properties.Resources.video);
            _imgL.Images.Add(Properties.Resources.stream);
            _imgL.Images.Add(Properties.Resources.enlarge);
            _tabVidContext.ImageList = _imgL;

            // A stored "VLC" preference is rewritten to "FFMPEG" and saved before the file player
            // is built, so the player created next always gets a non-VLC source. VLC can still be
            // chosen later through the source-settings dialog.
            if (Properties.Settings.Default.preferedSource == "VLC")
            {
                Properties.Settings.Default.preferedSource = "FFMPEG";
                Properties.Settings.Default.Save();
            }

            _video = new SELRABEX.raldaZo.Vmr9Player(_pnlVideo, this.Handle, Properties.Settings.Default.preferedSource);
            _video.LogUpdate += new Vmr9Player.LogLogUpdate(_video_LogUpdate);
            _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
            _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
            _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
            _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
            _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);

            // The stream shares the video CaptureComplete handler, so frames grabbed from the
            // stream go through the same size check and the same forwarding as file frames.
            _stream = new SELRABEX.raldaZo.VLCPlayer(_pnlStream);
            _stream.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
            _stream.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_stream_Playing);
            _stream.Stopping += new Vmr9Player.PlayerStateDelegate(_stream_Stopped);

            // All three display timers tick every 100 ms. The record-button timer gets its 1000 ms
            // interval when recording starts.
            _videoTmr.Interval = 100;
            _captureTmr.Interval = 100;
            _seekTimer.Interval = 100;
            _videoTmr.Tick += new EventHandler(videoTmr_Tick);
            _captureTmr.Tick += new EventHandler(captureTmr_Tick);
            _seekTimer.Tick += new EventHandler(seekTimer_Tick);
            _recordButtonTimer.Tick += new EventHandler(recordButtonTimer_Tick);

            _sTempPath = Path.Combine(Path.GetTempPath(), "VMR9Capture");
            // No caller can subscribe before the constructor returns, so this ?. call raises
            // nothing. The folder is then created if it is missing.
            LogUpdate?.Invoke(string.Format("Video component initialised temp path is {0}", _sTempPath));
            if (!Directory.Exists(_sTempPath)) Directory.CreateDirectory(_sTempPath);

            // Only the check marks are set here; no SwitchToWideAspect call is made, so the marks
            // show Letterbox until a menu item is clicked.
            _defaultToolStripMenuItem.Checked = false;
            _mnuItemCapAspectDefault.Checked = false;
            _wideToolStripMenuItem.Checked = true;
            _mnuItmCapAspectWide.Checked = true;

            // The field is still null at this point, so the startup folder is always the first
            // dialog folder unless the host sets VideoSavePath.
            if (_lastVideoSavePath == null) _lastVideoSavePath = Application.StartupPath;
        }

        /// <summary>
        /// Runs Settings.Upgrade only when the UpgradeRequired flag is set. It then clears the flag
        /// and saves, so later starts skip the upgrade.
        /// </summary>
        public static void CheckUpgrade()
        {
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Prefixes each player message with its source, raises LogUpdate and also keeps the line
        /// for the View Log window.
        /// </summary>
        private void _video_LogUpdate(string log)
        {
            LogUpdate?.Invoke("VMRPlayer: " + log);
            _videoLog.AppendLine("VMRPlayer: " + log);
        }

        private void _capture_LogUpdate(string log)
        {
            LogUpdate?.Invoke("VMRCapture: " + log);
            _captureLog.AppendLine("VMRCapture: " + log);
        }

        /// <summary>
        /// May be raised off the UI thread, so it re-invokes itself through Invoke before touching
        /// controls. The record button text tells the two states apart: "Record" means streaming
        /// without recording, and anything else means a recording is running.
        /// </summary>
        private void _stream_Playing()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_stream_Playing));
                return;
            }
            _lblStatus.Text = _streamSource;
            CapCapable?.Invoke(true);
            UpdateStreamHistory();
            _butStopStream.Enabled = true;
            if (_buttonRecordStream.Text == "Record")
            {
                _lblStreamControl.Text = "Streaming";
                if (!_bNewStreamCapture) _buttonRecordStream.Enabled = true;
            }
            else
            {
                _lblStreamControl.Text = "Recording";
                _buttonRecordStream.Enabled = true;
            }
        }

        /// <summary>
        /// Marshals to the UI thread like _stream_Playing. It then resets the labels and disables
        /// Stop, but leaves the record and save controls as they are.
        /// </summary>
        private void _stream_Stopped()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_stream_Stopped));
                return;
            }
            _lblStatus.Text = "Please open a stream";
            _lblStreamControl.Text = "Ready";
            _butStopStream.Enabled = false;
        }

        /// <summary>
        /// Switches to the Live tab and locks the Video tab. Record stays disabled until the
        /// capture device reports Ready, which re-enables it only if no recording is waiting to be
        /// saved.
        /// </summary>
        public void CaptureRest()
        {
            this.Enabled = true;
            _pnlVideo.Enabled = true;
            cbRecord.Enabled = false;
            _pnlCapturePreview.Enabled = true;
            ActiveTab = 1;
            _tabVideo.Enabled = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
                // The hand-made timers are not in components.
                _videoTmr.Dispose();
                _captureTmr.Dispose();
                _seekTimer.Dispose();
                _recordButtonTimer.Dispose();
            }
            base.Dispose(disposing);
            // Players are disposed after the base control. Failures are swallowed so one failing
            // player does not stop the others from being released.
            try
            {
                _capture?.Dispose();
            }
            catch { }
            try
            {
                _video?.Dispose();
            }
            catch { }
            try
            {
                _stream?.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Designer-built layout and event wiring. Tabs are added in the order video, live, stream,
        /// touch, enlarge, which gives the indices 0 to 2 that the rest of the class tests; the
        /// detach and touch tabs are identified by name. The ImageList set here is replaced in the
        /// constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UCtrlVideo));
            this._tabVidContext = new System.Windows.Forms.TabControl();
            this._tabVideo = new System.Windows.Forms.TabPage();
            this.cbVideoReverse = new System.Windows.Forms.Button();
            this.cbVideoForward = new System.Windows.Forms.Button();
            this._tbVideoDetails = new System.Windows.Forms.TextBox();
            this._nudFrame = new System.Windows.Forms.NumericUpDown();
            this.cbVideoPause = new System.Windows.Forms.Button();
            this._pnlVideo = new System.Windows.Forms.Panel();
            this._videoMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._aspectRatioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._defaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._wideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._videoSourceSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.advancedToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mehToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.rendererSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._label1 = new System.Windows.Forms.Label();
            this._tbDuration = new System.Windows.Forms.TextBox();
            this.cbDeleteVideo = new System.Windows.Forms.Button();
            this.cbExportVideo = new wyDay.Controls.SplitButton();
            this.cbOpenVideo = new wyDay.Controls.SplitButton();
            this._subMenuOpen = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._saveToActiveHeaderToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this._saveToPlaceholderToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.cbVideoPlay = new System.Windows.Forms.Button();
            this.cbVideoStop = new System.Windows.Forms.Button();
            this._ctbVid = new GradientControls.ColorTrackBar();
            this._tabCapture = new System.Windows.Forms.TabPage();
            this._lbStatus = new System.Windows.Forms.Label();
            this._gbCurrentRecording = new System.Windows.Forms.GroupBox();
            this.cbCaptureExport = new System.Windows.Forms.Button();
            this.cbCaptureSave = new wyDay.Controls.SplitButton();
            this._subMenuSave = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._saveToActiveHeaderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._saveToPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cbDiscardCapture = new System.Windows.Forms.Button();
            this.cbPause = new System.Windows.Forms.Button();
            this.cbRecord = new System.Windows.Forms.Button();
            this._pnlCapturePreview = new System.Windows.Forms.Panel();
            this._captureMenu = new System.Windows.Forms.ContextMenu();
            this._mnuItemSettings = new System.Windows.Forms.MenuItem();
            this._mnuRefresh = new System.Windows.Forms.MenuItem();
            this._menuItem1 = new System.Windows.Forms.MenuItem();
            this._mnuItemCapAspectDefault = new System.Windows.Forms.MenuItem();
            this._mnuItmCapAspectWide = new System.Windows.Forms.MenuItem();
            this._menuItem2 = new System.Windows.Forms.MenuItem();
            this._mnuAnalogFormat = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this._txtDuration = new System.Windows.Forms.TextBox();
            this._tabPageStream = new System.Windows.Forms.TabPage();
            this._pnlStream = new System.Windows.Forms.Panel();
            this._butStopStream = new System.Windows.Forms.Button();
            this._butOpenStream = new System.Windows.Forms.Button();
            this._lblStatus = new System.Windows.Forms.Label();
            this._lblStreamControl = new System.Windows.Forms.Label();
            this._buttonRecordStream = new System.Windows.Forms.Button();
            this._gbStreamRecording = new System.Windows.Forms.GroupBox();
            this.cbStreamExport = new System.Windows.Forms.Button();
            this._spSaveStreamrecording = new wyDay.Controls.SplitButton();
            this._subMenuStream = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this._toolStripStreamPlaceholder = new System.Windows.Forms.ToolStripMenuItem();
            this.cbStreamDiscard = new System.Windows.Forms.Button();
            this._tabTouch = new System.Windows.Forms.TabPage();
            this._tabDetach = new System.Windows.Forms.TabPage();
            this._imageList1 = new System.Windows.Forms.ImageList(this.components);
            this._saveTimer = new System.Windows.Forms.Timer(this.components);
            this._videoHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItem8 = new System.Windows.Forms.MenuItem();
            this.viewLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._tabVidContext.SuspendLayout();
            this._tabVideo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nudFrame)).BeginInit();
            this._videoMenu.SuspendLayout();
            this._subMenuOpen.SuspendLayout();
            this._tabCapture.SuspendLayout();
            this._gbCurrentRecording.SuspendLayout();
            this._subMenuSave.SuspendLayout();
            this._tabPageStream.SuspendLayout();
            this._gbStreamRecording.SuspendLayout();
            this._subMenuStream.SuspendLayout();
            this.SuspendLayout();
            // 
            // _tabVidContext
            // 
            this._tabVidContext.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tabVidContext.Appearance = System.Windows.Forms.TabAppearance.Buttons;
            this._tabVidContext.Controls.Add(this._tabVideo);
            this._tabVidContext.Controls.Add(this._tabCapture);
            this._tabVidContext.Controls.Add(this._tabPageStream);
            this._tabVidContext.Controls.Add(this._tabTouch);
            this._tabVidContext.Controls.Add(this._tabDetach);
            this._tabVidContext.ImageList = this._imageList1;
            this._tabVidContext.Location = new System.Drawing.Point(0, 0);
            this._tabVidContext.Name = "_tabVidContext";
            this._tabVidContext.SelectedIndex = 0;
            this._tabVidContext.Size = new System.Drawing.Size(346, 370);
            this._tabVidContext.TabIndex = 0;
            this._tabVidContext.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabControl_DrawItem);
            this._tabVidContext.SelectedIndexChanged += new System.EventHandler(this.tabVidContext_SelectedIndexChanged);
            this._tabVidContext.Deselected += new System.Windows.Forms.TabControlEventHandler(this.tabVidContext_Deselected);
            // 
            // _tabVideo
            // 
            this._tabVideo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._tabVideo.Controls.Add(this.cbVideoReverse);
            this._tabVideo.Controls.Add(this.cbVideoForward);
            this._tabVideo.Controls.Add(this._tbVideoDetails);
            this._tabVideo.Controls.Add(this._nudFrame);
            this._tabVideo.Controls.Add(this.cbVideoPause);
            this._tabVideo.Controls.Add(this._pnlVideo);
            this._tabVideo.Controls.Add(this._label1);
            this._tabVideo.Controls.Add(this._tbDuration);
            this._tabVideo.Controls.Add(this.cbDeleteVideo);
            this._tabVideo.Controls.Add(this.cbExportVideo);
            this._tabVideo.Controls.Add(this.cbOpenVideo);
            this._tabVideo.Controls.Add(this.cbVideoPlay);
            this._tabVideo.Controls.Add(this.cbVideoStop);
            this._tabVideo.Controls.Add(this._ctbVid);
            this._tabVideo.ImageIndex = 1;
            this._tabVideo.Location = new System.Drawing.Point(4, 26);
            this._tabVideo.Name = "_tabVideo";
            this._tabVideo.Size = new System.Drawing.Size(338, 340);
            this._tabVideo.TabIndex = 0;
            this._tabVideo.Text = "Video";
            this._tabVideo.UseVisualStyleBackColor = true;
            // 
            // cbVideoReverse
            // 
            this.cbVideoReverse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoReverse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoReverse.BackgroundImage")));
            this.cbVideoReverse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbVideoReverse.Location = new System.Drawing.Point(61, 246);
            this.cbVideoReverse.Name = "cbVideoReverse";
            this.cbVideoReverse.Size = new System.Drawing.Size(28, 28);
            this.cbVideoReverse.TabIndex = 28;
            this.cbVideoReverse.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbVideoReverse_MouseDown);
            this.cbVideoReverse.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cbVideoReverse_MouseUp);
            // 
            // cbVideoForward
            // 
            this.cbVideoForward.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoForward.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoForward.BackgroundImage")));
            this.cbVideoForward.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoForward.Location = new System.Drawing.Point(119, 246);
            this.cbVideoForward.Name = "cbVideoForward";
            this.cbVideoForward.Size = new System.Drawing.Size(28, 28);
            this.cbVideoForward.TabIndex = 27;
            this.cbVideoForward.Click += new System.EventHandler(this.cbVideoForward_Click);
            this.cbVideoForward.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbVideoForward_MouseDown);
            this.cbVideoForward.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cbVideoForward_MouseUp);
            // 
            // _tbVideoDetails
            // 
            this._tbVideoDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._tbVideoDetails.Font = new System.Drawing.Font("Lucida Console", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbVideoDetails.Location = new System.Drawing.Point(6, 318);
            this._tbVideoDetails.Name = "_tbVideoDetails";
            this._tbVideoDetails.ReadOnly = true;
            this._tbVideoDetails.Size = new System.Drawing.Size(320, 16);
            this._tbVideoDetails.TabIndex = 26;
            this._tbVideoDetails.TabStop = false;
            // 
            // _nudFrame
            // 
            this._nudFrame.AllowDrop = true;
            this._nudFrame.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._nudFrame.Enabled = false;
            this._nudFrame.ImeMode = System.Windows.Forms.ImeMode.Off;
            this._nudFrame.Location = new System.Drawing.Point(151, 253);
            this._nudFrame.Maximum = new decimal(new int[] {
            -727379969,
            232,
            0,
            0});
            this._nudFrame.Name = "_nudFrame";
            this._nudFrame.Size = new System.Drawing.Size(104, 20);
            this._nudFrame.TabIndex = 7;
            this._nudFrame.ThousandsSeparator = true;
            this._nudFrame.ValueChanged += new System.EventHandler(this.nudFrame_ValueChanged);
            // 
            // cbVideoPause
            // 
            this.cbVideoPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoPause.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoPause.BackgroundImage")));
            this.cbVideoPause.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbVideoPause.Location = new System.Drawing.Point(32, 246);
            this.cbVideoPause.Name = "cbVideoPause";
            this.cbVideoPause.Size = new System.Drawing.Size(28, 28);
            this.cbVideoPause.TabIndex = 5;
            this.cbVideoPause.Click += new System.EventHandler(this.cbVideoPause_Click);
            // 
            // _pnlVideo
            // 
            this._pnlVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlVideo.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this._pnlVideo.ContextMenuStrip = this._videoMenu;
            this._pnlVideo.Location = new System.Drawing.Point(8, 8);
            this._pnlVideo.Name = "_pnlVideo";
            this._pnlVideo.Size = new System.Drawing.Size(316, 229);
            this._pnlVideo.TabIndex = 21;
            this._pnlVideo.SizeChanged += new System.EventHandler(this.pnlVideo_SizeChanged);
            this._pnlVideo.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlVideo_Paint);
            // 
            // _videoMenu
            // 
            this._videoMenu.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._videoMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._aspectRatioToolStripMenuItem,
            this._videoSourceSettingsToolStripMenuItem,
            this.advancedToolStripMenuItem,
            this.viewLogToolStripMenuItem});
            this._videoMenu.Name = "_videoMenu";
            this._videoMenu.Size = new System.Drawing.Size(189, 114);
            // 
            // _aspectRatioToolStripMenuItem
            // 
            this._aspectRatioToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._defaultToolStripMenuItem,
            this._wideToolStripMenuItem});
            this._aspectRatioToolStripMenuItem.Name = "_aspectRatioToolStripMenuItem";
            this._aspectRatioToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this._aspectRatioToolStripMenuItem.Text = "Aspect Ratio";
            // 
            // _defaultToolStripMenuItem
            // 
            this._defaultToolStripMenuItem.Name = "_defaultToolStripMenuItem";
            this._defaultToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this._defaultToolStripMenuItem.Text = "Default (Stretch)";
            this._defaultToolStripMenuItem.Click += new System.EventHandler(this.defaultToolStripMenuItem_Click);
            // 
            // _wideToolStripMenuItem
            // 
            this._wideToolStripMenuItem.Name = "_wideToolStripMenuItem";
            this._wideToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this._wideToolStripMenuItem.Text = "Letterbox (Borders)";
            this._wideToolStripMenuItem.Click += new System.EventHandler(this.wideToolStripMenuItem_Click);
            // 
            // _videoSourceSettingsToolStripMenuItem
            // 
            this._videoSourceSettingsToolStripMenuItem.Name = "_videoSourceSettingsToolStripMenuItem";
            this._videoSourceSettingsToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this._videoSourceSettingsToolStripMenuItem.Text = "Video Source Settings";
            this._videoSourceSettingsToolStripMenuItem.Click += new System.EventHandler(this.videoSourceSettingsToolStripMenuItem_Click);
            // 
            // advancedToolStripMenuItem
            // 
            this.advancedToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mehToolStripMenuItem,
            this.rendererSettingsToolStripMenuItem});
            this.advancedToolStripMenuItem.Name = "advancedToolStripMenuItem";
            this.advancedToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.advancedToolStripMenuItem.Text = "Advanced";
            // 
            // mehToolStripMenuItem
            // 
            this.mehToolStripMenuItem.Name = "mehToolStripMenuItem";
            this.mehToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.mehToolStripMenuItem.Text = "Decoder Settings";
            this.mehToolStripMenuItem.Click += new System.EventHandler(this.decoderPropertiesToolStripMenuItem_Click);
            // 
            // rendererSettingsToolStripMenuItem
            // 
            this.rendererSettingsToolStripMenuItem.Name = "rendererSettingsToolStripMenuItem";
            this.rendererSettingsToolStripMenuItem.Size = new System.Drawing.Size(166, 22);
            this.rendererSettingsToolStripMenuItem.Text = "Renderer Settings";
            this.rendererSettingsToolStripMenuItem.Click += new System.EventHandler(this.rendererPropertiesToolStripMenuItem_Click);
            // 
            // _label1
            // 
            this._label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._label1.Location = new System.Drawing.Point(149, 240);
            this._label1.Name = "_label1";
            this._label1.Size = new System.Drawing.Size(38, 16);
            this._label1.TabIndex = 20;
            this._label1.Text = "Frame";
            // 
            // _tbDuration
            // 
            this._tbDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._tbDuration.Location = new System.Drawing.Point(260, 253);
            this._tbDuration.Name = "_tbDuration";
            this._tbDuration.ReadOnly = true;
            this._tbDuration.Size = new System.Drawing.Size(64, 20);
            this._tbDuration.TabIndex = 18;
            this._tbDuration.TabStop = false;
            // 
            // cbDeleteVideo
            // 
            this.cbDeleteVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbDeleteVideo.Enabled = false;
            this.cbDeleteVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbDeleteVideo.Image")));
            this.cbDeleteVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDeleteVideo.Location = new System.Drawing.Point(253, 292);
            this.cbDeleteVideo.Name = "cbDeleteVideo";
            this.cbDeleteVideo.Size = new System.Drawing.Size(75, 23);
            this.cbDeleteVideo.TabIndex = 4;
            this.cbDeleteVideo.Text = "&Delete";
            this.cbDeleteVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbDeleteVideo.Click += new System.EventHandler(this.cbDeleteVideo_Click);
            // 
            // cbExportVideo
            // 
            this.cbExportVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbExportVideo.AutoSize = true;
            this.cbExportVideo.Enabled = false;
            this.cbExportVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbExportVideo.Image")));
            this.cbExportVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbExportVideo.Location = new System.Drawing.Point(131, 285);
            this.cbExportVideo.Name = "cbExportVideo";
            this.cbExportVideo.Size = new System.Drawing.Size(75, 30);
            this.cbExportVideo.TabIndex = 3;
            this.cbExportVideo.Text = "&Export";
            this.cbExportVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbExportVideo.Click += new System.EventHandler(this.cbExportVideo_Click);
            // 
            // cbOpenVideo
            // 
            this.cbOpenVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbOpenVideo.AutoSize = true;
            this.cbOpenVideo.ContextMenuStrip = this._subMenuOpen;
            this.cbOpenVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbOpenVideo.Image")));
            this.cbOpenVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbOpenVideo.Location = new System.Drawing.Point(9, 287);
            this.cbOpenVideo.Name = "cbOpenVideo";
            this.cbOpenVideo.Size = new System.Drawing.Size(76, 30);
            this.cbOpenVideo.SplitMenuStrip = this._subMenuOpen;
            this.cbOpenVideo.TabIndex = 2;
            this.cbOpenVideo.Text = "&Open";
            this.cbOpenVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbOpenVideo.Click += new System.EventHandler(this.cbOpenVideo_Click);
            // 
            // _subMenuOpen
            // 
            this._subMenuOpen.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._subMenuOpen.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToActiveHeaderToolStripMenuItem1,
            this._saveToPlaceholderToolStripMenuItem1});
            this._subMenuOpen.Name = "_subMenuOpen";
            this._subMenuOpen.Size = new System.Drawing.Size(190, 48);
            // 
            // _saveToActiveHeaderToolStripMenuItem1
            // 
            this._saveToActiveHeaderToolStripMenuItem1.Name = "_saveToActiveHeaderToolStripMenuItem1";
            this._saveToActiveHeaderToolStripMenuItem1.Size = new System.Drawing.Size(189, 22);
            this._saveToActiveHeaderToolStripMenuItem1.Text = "Save to Active Header";
            this._saveToActiveHeaderToolStripMenuItem1.Click += new System.EventHandler(this.saveToActiveHeaderToolStripMenuItem1_Click_1);
            // 
            // _saveToPlaceholderToolStripMenuItem1
            // 
            this._saveToPlaceholderToolStripMenuItem1.Name = "_saveToPlaceholderToolStripMenuItem1";
            this._saveToPlaceholderToolStripMenuItem1.Size = new System.Drawing.Size(189, 22);
            this._saveToPlaceholderToolStripMenuItem1.Text = "Save to Placeholder";
            this._saveToPlaceholderToolStripMenuItem1.Click += new System.EventHandler(this.saveToPlaceholderToolStripMenuItem1_Click_1);
            // 
            // cbVideoPlay
            // 
            this.cbVideoPlay.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoPlay.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoPlay.BackgroundImage")));
            this.cbVideoPlay.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbVideoPlay.Location = new System.Drawing.Point(3, 246);
            this.cbVideoPlay.Name = "cbVideoPlay";
            this.cbVideoPlay.Size = new System.Drawing.Size(28, 28);
            this.cbVideoPlay.TabIndex = 4;
            this.cbVideoPlay.Click += new System.EventHandler(this.cbVideoPlay_Click);
            // 
            // cbVideoStop
            // 
            this.cbVideoStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoStop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoStop.BackgroundImage")));
            this.cbVideoStop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.cbVideoStop.Location = new System.Drawing.Point(90, 246);
            this.cbVideoStop.Name = "cbVideoStop";
            this.cbVideoStop.Size = new System.Drawing.Size(28, 28);
            this.cbVideoStop.TabIndex = 6;
            this.cbVideoStop.Click += new System.EventHandler(this.cbVideoStop_Click);
            // 
            // _ctbVid
            // 
            this._ctbVid.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._ctbVid.BarBorderColor = System.Drawing.Color.Black;
            this._ctbVid.BarColor = System.Drawing.Color.White;
            this._ctbVid.BarOrientation = GradientControls.Orientations.Horizontal;
            this._ctbVid.ControlCornerStyle = GradientControls.CornerStyles.Rounded;
            this._ctbVid.Location = new System.Drawing.Point(9, 277);
            this._ctbVid.Maximum = 100;
            this._ctbVid.MaximumValueSide = GradientControls.Poles.Right;
            this._ctbVid.Minimum = 0;
            this._ctbVid.Name = "_ctbVid";
            this._ctbVid.Size = new System.Drawing.Size(316, 8);
            this._ctbVid.TabIndex = 0;
            this._ctbVid.TrackerBorderColor = System.Drawing.Color.Black;
            this._ctbVid.TrackerColor = System.Drawing.Color.Red;
            this._ctbVid.TrackerSize = 25;
            this._ctbVid.Value = 0;
            this._ctbVid.ValueChanged += new GradientControls.ColorTrackBar.ValueChangedEventHandler(this.ctbVid_ValueChanged);
            this._ctbVid.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ctbVid_MouseDown);
            this._ctbVid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ctbVid_MouseUp);
            // 
            // _tabCapture
            // 
            this._tabCapture.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._tabCapture.Controls.Add(this._lbStatus);
            this._tabCapture.Controls.Add(this._gbCurrentRecording);
            this._tabCapture.Controls.Add(this.cbPause);
            this._tabCapture.Controls.Add(this.cbRecord);
            this._tabCapture.Controls.Add(this._pnlCapturePreview);
            this._tabCapture.Controls.Add(this._txtDuration);
            this._tabCapture.ImageIndex = 0;
            this._tabCapture.Location = new System.Drawing.Point(4, 26);
            this._tabCapture.Name = "_tabCapture";
            this._tabCapture.Size = new System.Drawing.Size(338, 340);
            this._tabCapture.TabIndex = 1;
            this._tabCapture.Text = "Live";
            this._tabCapture.UseVisualStyleBackColor = true;
            // 
            // _lbStatus
            // 
            this._lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lbStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lbStatus.Location = new System.Drawing.Point(182, 258);
            this._lbStatus.Name = "_lbStatus";
            this._lbStatus.Size = new System.Drawing.Size(72, 16);
            this._lbStatus.TabIndex = 19;
            this._lbStatus.Text = "Ready";
            // 
            // _gbCurrentRecording
            // 
            this._gbCurrentRecording.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._gbCurrentRecording.Controls.Add(this.cbCaptureExport);
            this._gbCurrentRecording.Controls.Add(this.cbCaptureSave);
            this._gbCurrentRecording.Controls.Add(this.cbDiscardCapture);
            this._gbCurrentRecording.Enabled = false;
            this._gbCurrentRecording.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._gbCurrentRecording.Location = new System.Drawing.Point(8, 287);
            this._gbCurrentRecording.Name = "_gbCurrentRecording";
            this._gbCurrentRecording.Size = new System.Drawing.Size(320, 45);
            this._gbCurrentRecording.TabIndex = 18;
            this._gbCurrentRecording.TabStop = false;
            this._gbCurrentRecording.Text = "Current Recording";
            // 
            // cbCaptureExport
            // 
            this.cbCaptureExport.Image = ((System.Drawing.Image)(resources.GetObject("cbCaptureExport.Image")));
            this.cbCaptureExport.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCaptureExport.Location = new System.Drawing.Point(251, 14);
            this.cbCaptureExport.Name = "cbCaptureExport";
            this.cbCaptureExport.Size = new System.Drawing.Size(62, 23);
            this.cbCaptureExport.TabIndex = 5;
            this.cbCaptureExport.Text = "&Export";
            this.cbCaptureExport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbCaptureExport.Click += new System.EventHandler(this.cbCaptureExport_Click);
            // 
            // cbCaptureSave
            // 
            this.cbCaptureSave.AutoSize = true;
            this.cbCaptureSave.ContextMenuStrip = this._subMenuSave;
            this.cbCaptureSave.Image = ((System.Drawing.Image)(resources.GetObject("cbCaptureSave.Image")));
            this.cbCaptureSave.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCaptureSave.Location = new System.Drawing.Point(8, 12);
            this.cbCaptureSave.Name = "cbCaptureSave";
            this.cbCaptureSave.Size = new System.Drawing.Size(167, 30);
            this.cbCaptureSave.SplitMenuStrip = this._subMenuSave;
            this.cbCaptureSave.TabIndex = 3;
            this.cbCaptureSave.Text = "&Save To Active Header";
            this.cbCaptureSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbCaptureSave.Click += new System.EventHandler(this.cbCaptureSave_Click);
            // 
            // _subMenuSave
            // 
            this._subMenuSave.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._subMenuSave.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToActiveHeaderToolStripMenuItem,
            this._saveToPlaceholderToolStripMenuItem});
            this._subMenuSave.Name = "_subMenuSave";
            this._subMenuSave.Size = new System.Drawing.Size(190, 48);
            // 
            // _saveToActiveHeaderToolStripMenuItem
            // 
            this._saveToActiveHeaderToolStripMenuItem.Name = "_saveToActiveHeaderToolStripMenuItem";
            this._saveToActiveHeaderToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this._saveToActiveHeaderToolStripMenuItem.Text = "Save to Active Header";
            this._saveToActiveHeaderToolStripMenuItem.Click += new System.EventHandler(this.cbCaptureSave_Click);
            // 
            // _saveToPlaceholderToolStripMenuItem
            // 
            this._saveToPlaceholderToolStripMenuItem.Name = "_saveToPlaceholderToolStripMenuItem";
            this._saveToPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this._saveToPlaceholderToolStripMenuItem.Text = "Save to Placeholder";
            this._saveToPlaceholderToolStripMenuItem.Click += new System.EventHandler(this.saveToPlaceholderToolStripMenuItem_Click);
            // 
            // cbDiscardCapture
            // 
            this.cbDiscardCapture.Image = ((System.Drawing.Image)(resources.GetObject("cbDiscardCapture.Image")));
            this.cbDiscardCapture.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDiscardCapture.Location = new System.Drawing.Point(181, 14);
            this.cbDiscardCapture.Name = "cbDiscardCapture";
            this.cbDiscardCapture.Size = new System.Drawing.Size(64, 23);
            this.cbDiscardCapture.TabIndex = 4;
            this.cbDiscardCapture.Text = "&Discard";
            this.cbDiscardCapture.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbDiscardCapture.Click += new System.EventHandler(this.cbDiscardCapture_Click);
            // 
            // cbPause
            // 
            this.cbPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbPause.Enabled = false;
            this.cbPause.Image = ((System.Drawing.Image)(resources.GetObject("cbPause.Image")));
            this.cbPause.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbPause.Location = new System.Drawing.Point(96, 255);
            this.cbPause.Name = "cbPause";
            this.cbPause.Size = new System.Drawing.Size(75, 23);
            this.cbPause.TabIndex = 2;
            this.cbPause.Text = "Pause";
            this.cbPause.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbPause.Click += new System.EventHandler(this.cbPause_Click);
            // 
            // cbRecord
            // 
            this.cbRecord.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbRecord.Enabled = false;
            this.cbRecord.Image = ((System.Drawing.Image)(resources.GetObject("cbRecord.Image")));
            this.cbRecord.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbRecord.Location = new System.Drawing.Point(8, 255);
            this.cbRecord.Name = "cbRecord";
            this.cbRecord.Size = new System.Drawing.Size(75, 23);
            this.cbRecord.TabIndex = 1;
            this.cbRecord.Text = "Record";
            this.cbRecord.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbRecord.Click += new System.EventHandler(this.cbRecord_Click);
            // 
            // _pnlCapturePreview
            // 
            this._pnlCapturePreview.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlCapturePreview.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this._pnlCapturePreview.ContextMenu = this._captureMenu;
            this._pnlCapturePreview.Location = new System.Drawing.Point(8, 8);
            this._pnlCapturePreview.Name = "_pnlCapturePreview";
            this._pnlCapturePreview.Size = new System.Drawing.Size(320, 240);
            this._pnlCapturePreview.TabIndex = 0;
            this._pnlCapturePreview.SizeChanged += new System.EventHandler(this.pnlCapturePreview_SizeChanged);
            this._pnlCapturePreview.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlCapturePreview_Paint);
            // 
            // _captureMenu
            // 
            this._captureMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._mnuItemSettings,
            this._mnuRefresh,
            this._menuItem1,
            this._menuItem2,
            this._mnuAnalogFormat,
            this.menuItem3,
            this.menuItem8});
            // 
            // _mnuItemSettings
            // 
            this._mnuItemSettings.Index = 0;
            this._mnuItemSettings.Text = "Settings";
            this._mnuItemSettings.Click += new System.EventHandler(this.mnuItemSettings_Click);
            // 
            // _mnuRefresh
            // 
            this._mnuRefresh.Index = 1;
            this._mnuRefresh.Text = "Refresh";
            this._mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
            // 
            // _menuItem1
            // 
            this._menuItem1.Index = 2;
            this._menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this._mnuItemCapAspectDefault,
            this._mnuItmCapAspectWide});
            this._menuItem1.Text = "Aspect Ratio";
            // 
            // _mnuItemCapAspectDefault
            // 
            this._mnuItemCapAspectDefault.Index = 0;
            this._mnuItemCapAspectDefault.Text = "Default (Stretch)";
            this._mnuItemCapAspectDefault.Click += new System.EventHandler(this.mnuItemCapAspectDefault_Click);
            // 
            // _mnuItmCapAspectWide
            // 
            this._mnuItmCapAspectWide.Index = 1;
            this._mnuItmCapAspectWide.Text = "Letterbox (Borders)";
            this._mnuItmCapAspectWide.Click += new System.EventHandler(this.mnuItmCapAspectWide_Click);
            // 
            // _menuItem2
            // 
            this._menuItem2.Index = 3;
            this._menuItem2.Text = "Video Help";
            this._menuItem2.Click += new System.EventHandler(this.videoHelpToolStripMenuItem_Click);
            // 
            // _mnuAnalogFormat
            // 
            this._mnuAnalogFormat.Enabled = false;
            this._mnuAnalogFormat.Index = 4;
            this._mnuAnalogFormat.Text = "Analog Format";
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 5;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem4,
            this.menuItem2,
            this.menuItem1,
            this.menuItem5,
            this.menuItem6,
            this.menuItem7});
            this.menuItem3.Text = "Advanced";
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 0;
            this.menuItem4.Text = "Encoder Settings";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "Capture Pin Settings";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "Cross Bar Settings";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 3;
            this.menuItem5.Text = "Device Settings";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Index = 4;
            this.menuItem6.Text = "Renderer Settings";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Enabled = false;
            this.menuItem7.Index = 5;
            this.menuItem7.Text = "Mux Settings";
            this.menuItem7.Click += new System.EventHandler(this.menuItem7_Click);
            // 
            // _txtDuration
            // 
            this._txtDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDuration.Location = new System.Drawing.Point(264, 254);
            this._txtDuration.Name = "_txtDuration";
            this._txtDuration.ReadOnly = true;
            this._txtDuration.Size = new System.Drawing.Size(64, 20);
            this._txtDuration.TabIndex = 17;
            this._txtDuration.TabStop = false;
            // 
            // _tabPageStream
            // 
            this._tabPageStream.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._tabPageStream.Controls.Add(this._pnlStream);
            this._tabPageStream.Controls.Add(this._butStopStream);
            this._tabPageStream.Controls.Add(this._butOpenStream);
            this._tabPageStream.Controls.Add(this._lblStatus);
            this._tabPageStream.Controls.Add(this._lblStreamControl);
            this._tabPageStream.Controls.Add(this._buttonRecordStream);
            this._tabPageStream.Controls.Add(this._gbStreamRecording);
            this._tabPageStream.ImageIndex = 2;
            this._tabPageStream.Location = new System.Drawing.Point(4, 26);
            this._tabPageStream.Name = "_tabPageStream";
            this._tabPageStream.Padding = new System.Windows.Forms.Padding(3);
            this._tabPageStream.Size = new System.Drawing.Size(338, 340);
            this._tabPageStream.TabIndex = 3;
            this._tabPageStream.Text = "Stream";
            this._tabPageStream.UseVisualStyleBackColor = true;
            // 
            // _pnlStream
            // 
            this._pnlStream.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlStream.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this._pnlStream.Location = new System.Drawing.Point(9, 6);
            this._pnlStream.Name = "_pnlStream";
            this._pnlStream.Size = new System.Drawing.Size(316, 229);
            this._pnlStream.TabIndex = 31;
            // 
            // _butStopStream
            // 
            this._butStopStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._butStopStream.Enabled = false;
            this._butStopStream.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._butStopStream.Location = new System.Drawing.Point(90, 266);
            this._butStopStream.Name = "_butStopStream";
            this._butStopStream.Size = new System.Drawing.Size(75, 23);
            this._butStopStream.TabIndex = 30;
            this._butStopStream.Text = "Stop Stream";
            this._butStopStream.UseVisualStyleBackColor = true;
            this._butStopStream.Click += new System.EventHandler(this.butStopStream_Click);
            // 
            // _butOpenStream
            // 
            this._butOpenStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._butOpenStream.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._butOpenStream.Location = new System.Drawing.Point(9, 266);
            this._butOpenStream.Name = "_butOpenStream";
            this._butOpenStream.Size = new System.Drawing.Size(75, 23);
            this._butOpenStream.TabIndex = 27;
            this._butOpenStream.Text = "Open Stream";
            this._butOpenStream.UseVisualStyleBackColor = true;
            this._butOpenStream.Click += new System.EventHandler(this.butOpenStream_Click);
            // 
            // _lblStatus
            // 
            this._lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblStatus.Location = new System.Drawing.Point(9, 251);
            this._lblStatus.Name = "_lblStatus";
            this._lblStatus.Size = new System.Drawing.Size(320, 15);
            this._lblStatus.TabIndex = 26;
            this._lblStatus.Text = "Please Open a Stream";
            // 
            // _lblStreamControl
            // 
            this._lblStreamControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lblStreamControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblStreamControl.Location = new System.Drawing.Point(257, 274);
            this._lblStreamControl.Name = "_lblStreamControl";
            this._lblStreamControl.Size = new System.Drawing.Size(72, 16);
            this._lblStreamControl.TabIndex = 25;
            this._lblStreamControl.Text = "Ready";
            // 
            // _buttonRecordStream
            // 
            this._buttonRecordStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonRecordStream.Enabled = false;
            this._buttonRecordStream.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._buttonRecordStream.Location = new System.Drawing.Point(186, 269);
            this._buttonRecordStream.Name = "_buttonRecordStream";
            this._buttonRecordStream.Size = new System.Drawing.Size(65, 23);
            this._buttonRecordStream.TabIndex = 21;
            this._buttonRecordStream.Text = "Record";
            this._buttonRecordStream.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonRecordStream.Click += new System.EventHandler(this.buttonRecordStream_Click);
            // 
            // _gbStreamRecording
            // 
            this._gbStreamRecording.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._gbStreamRecording.Controls.Add(this.cbStreamExport);
            this._gbStreamRecording.Controls.Add(this._spSaveStreamrecording);
            this._gbStreamRecording.Controls.Add(this.cbStreamDiscard);
            this._gbStreamRecording.Enabled = false;
            this._gbStreamRecording.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._gbStreamRecording.Location = new System.Drawing.Point(9, 289);
            this._gbStreamRecording.Name = "_gbStreamRecording";
            this._gbStreamRecording.Size = new System.Drawing.Size(320, 45);
            this._gbStreamRecording.TabIndex = 24;
            this._gbStreamRecording.TabStop = false;
            this._gbStreamRecording.Text = "Current Recording";
            // 
            // cbStreamExport
            // 
            this.cbStreamExport.Image = ((System.Drawing.Image)(resources.GetObject("cbStreamExport.Image")));
            this.cbStreamExport.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbStreamExport.Location = new System.Drawing.Point(251, 14);
            this.cbStreamExport.Name = "cbStreamExport";
            this.cbStreamExport.Size = new System.Drawing.Size(62, 23);
            this.cbStreamExport.TabIndex = 5;
            this.cbStreamExport.Text = "&Export";
            this.cbStreamExport.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbStreamExport.Click += new System.EventHandler(this.cbStreamExport_Click);
            // 
            // _spSaveStreamrecording
            // 
            this._spSaveStreamrecording.AutoSize = true;
            this._spSaveStreamrecording.ContextMenuStrip = this._subMenuStream;
            this._spSaveStreamrecording.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._spSaveStreamrecording.Location = new System.Drawing.Point(8, 12);
            this._spSaveStreamrecording.Name = "_spSaveStreamrecording";
            this._spSaveStreamrecording.Size = new System.Drawing.Size(199, 30);
            this._spSaveStreamrecording.SplitMenuStrip = this._subMenuStream;
            this._spSaveStreamrecording.TabIndex = 3;
            this._spSaveStreamrecording.Text = "&Save To Active Header";
            this._spSaveStreamrecording.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._spSaveStreamrecording.Click += new System.EventHandler(this.spSaveStreamrecording_Click);
            // 
            // _subMenuStream
            // 
            this._subMenuStream.ImageScalingSize = new System.Drawing.Size(24, 24);
            this._subMenuStream.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripMenuItem1,
            this._toolStripStreamPlaceholder});
            this._subMenuStream.Name = "_subMenuSave";
            this._subMenuStream.Size = new System.Drawing.Size(190, 48);
            // 
            // _toolStripMenuItem1
            // 
            this._toolStripMenuItem1.Name = "_toolStripMenuItem1";
            this._toolStripMenuItem1.Size = new System.Drawing.Size(189, 22);
            this._toolStripMenuItem1.Text = "Save to Active Header";
            this._toolStripMenuItem1.Click += new System.EventHandler(this.spSaveStreamrecording_Click);
            // 
            // _toolStripStreamPlaceholder
            // 
            this._toolStripStreamPlaceholder.Name = "_toolStripStreamPlaceholder";
            this._toolStripStreamPlaceholder.Size = new System.Drawing.Size(189, 22);
            this._toolStripStreamPlaceholder.Text = "Save to Placeholder";
            this._toolStripStreamPlaceholder.Click += new System.EventHandler(this.toolStripStreamPlaceholder_Click);
            // 
            // cbStreamDiscard
            // 
            this.cbStreamDiscard.Image = ((System.Drawing.Image)(resources.GetObject("cbStreamDiscard.Image")));
            this.cbStreamDiscard.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbStreamDiscard.Location = new System.Drawing.Point(181, 14);
            this.cbStreamDiscard.Name = "cbStreamDiscard";
            this.cbStreamDiscard.Size = new System.Drawing.Size(64, 23);
            this.cbStreamDiscard.TabIndex = 4;
            this.cbStreamDiscard.Text = "&Discard";
            this.cbStreamDiscard.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbStreamDiscard.Click += new System.EventHandler(this.cbStreamDiscard_Click);
            // 
            // _tabTouch
            // 
            this._tabTouch.ImageIndex = 3;
            this._tabTouch.Location = new System.Drawing.Point(4, 26);
            this._tabTouch.Name = "_tabTouch";
            this._tabTouch.Size = new System.Drawing.Size(338, 340);
            this._tabTouch.TabIndex = 4;
            this._tabTouch.Text = "Touch";
            this._tabTouch.UseVisualStyleBackColor = true;
            // 
            // _tabDetach
            // 
            this._tabDetach.ImageIndex = 3;
            this._tabDetach.Location = new System.Drawing.Point(4, 26);
            this._tabDetach.Name = "_tabDetach";
            this._tabDetach.Size = new System.Drawing.Size(338, 340);
            this._tabDetach.TabIndex = 2;
            this._tabDetach.Text = "Enlarge";
            this._tabDetach.UseVisualStyleBackColor = true;
            // 
            // _imageList1
            // 
            this._imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("_imageList1.ImageStream")));
            this._imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this._imageList1.Images.SetKeyName(0, "VideoLogo64.jpg");
            this._imageList1.Images.SetKeyName(1, "usb_64.png");
            this._imageList1.Images.SetKeyName(2, "wireless64.jpg");
            this._imageList1.Images.SetKeyName(3, "resize-64.png");
            // 
            // _saveTimer
            // 
            this._saveTimer.Interval = 1000;
            this._saveTimer.Tick += new System.EventHandler(this.saveTimer_Tick);
            // 
            // _videoHelpToolStripMenuItem
            // 
            this._videoHelpToolStripMenuItem.Name = "_videoHelpToolStripMenuItem";
            this._videoHelpToolStripMenuItem.Size = new System.Drawing.Size(258, 30);
            this._videoHelpToolStripMenuItem.Text = "Video Help";
            this._videoHelpToolStripMenuItem.Click += new System.EventHandler(this.videoHelpToolStripMenuItem_Click);
            // 
            // menuItem8
            // 
            this.menuItem8.Index = 6;
            this.menuItem8.Text = "View Log";
            this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
            // 
            // viewLogToolStripMenuItem
            // 
            this.viewLogToolStripMenuItem.Name = "viewLogToolStripMenuItem";
            this.viewLogToolStripMenuItem.Size = new System.Drawing.Size(188, 22);
            this.viewLogToolStripMenuItem.Text = "View Log";
            this.viewLogToolStripMenuItem.Click += new System.EventHandler(this.viewLogToolStripMenuItem_Click);
            // 
            // UCtrlVideo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this._tabVidContext);
            this.MaximumSize = new System.Drawing.Size(700, 760);
            this.MinimumSize = new System.Drawing.Size(350, 380);
            this.Name = "UCtrlVideo";
            this.Size = new System.Drawing.Size(350, 380);
            this._tabVidContext.ResumeLayout(false);
            this._tabVideo.ResumeLayout(false);
            this._tabVideo.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nudFrame)).EndInit();
            this._videoMenu.ResumeLayout(false);
            this._subMenuOpen.ResumeLayout(false);
            this._tabCapture.ResumeLayout(false);
            this._tabCapture.PerformLayout();
            this._gbCurrentRecording.ResumeLayout(false);
            this._gbCurrentRecording.PerformLayout();
            this._subMenuSave.ResumeLayout(false);
            this._tabPageStream.ResumeLayout(false);
            this._gbStreamRecording.ResumeLayout(false);
            this._gbStreamRecording.PerformLayout();
            this._subMenuStream.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Also serves the video and stream players through _video_CaptureComplete. Whenever the
        /// live device is recording, whichever player sent the frame, the host receives -2 as the
        /// frame number; otherwise it receives the published frame number.
        /// </summary>
        private void capture_CaptureComplete(Bitmap bmp, long realFrame, long publishedFrame)
        {
            LogUpdate?.Invoke("Frame Capture Complete");
            if (_capture != null && _capture.Recording)
            {
                CaptureComplete.Invoke(bmp, -2L, "");
                return;
            }
            CaptureComplete.Invoke(bmp, publishedFrame, "");
        }

        /// <summary>
        /// Starts the elapsed-time display and the one-second timer that re-enables Record, then
        /// raises RecordStart.
        /// </summary>
        private void capture_MediaRecording()
        {
            LogUpdate?.Invoke("Recording Started");
            _recordButtonTimer.Interval = 1000;
            _recordButtonTimer.Start();
            _captureTmr.Enabled = true;
            RecordStart?.Invoke();
            LogUpdate?.Invoke("RecordStart Event fired");
        }

        /// <summary>
        /// One-shot: it stops itself after re-enabling Record once.
        /// </summary>
        private void recordButtonTimer_Tick(object sender, EventArgs e)
        {
            cbRecord.Enabled = true;
            _recordButtonTimer.Stop();
            _recordButtonTimer.Enabled = false;
        }

        /// <summary>
        /// Status goes to "No Device". The host is told only when the Live tab is selected, so an
        /// offline device does not clear capture ability for the video or stream tabs.
        /// </summary>
        private void capture_Offline()
        {
            LogUpdate?.Invoke("Capture Offline");
            Active = false;
            _captureTmr.Enabled = false;
            cbRecord.Enabled = false;
            if (_tabVidContext.SelectedIndex == 1) CapCapable?.Invoke(false);
            _lbStatus.ForeColor = Color.DarkRed;
            _lbStatus.Text = "No Device";
            _tbDuration.Text = "";
        }

        /// <summary>
        /// Runs when the device reports that recording stopped. DoEvents lets "Stopping" paint
        /// before the rest runs. On success the save group is enabled and _saveTimer starts
        /// flashing the save button. If anything throws, the recording is discarded through the
        /// Discard button and the capture device is rebuilt.
        /// </summary>
        private void capture_Stopping()
        {
            LogUpdate?.Invoke("Capture Stopping");
            _captureTmr.Enabled = false;
            CapCapable?.Invoke(false);
            cbPause.Enabled = false;
            cbRecord.Enabled = false;
            _lbStatus.Text = "Stopping";
            Application.DoEvents();
            try
            {
                _gbCurrentRecording.Enabled = true;
                cbRecord.Text = "Record";
                cbPause.Text = "Pause";
                _nBlinkCount = 0;
                _lbStatus.ForeColor = Color.Black;
                _lbStatus.Text = "Stopped";
                _saveTimer.Enabled = true;
                CapCapable?.Invoke(true);
                RecordStop?.Invoke();
            }
            catch (Exception ex)
            {
                cbDiscardCapture.PerformClick();
                cbRecord.Text = "Record";
                cbPause.Text = "Pause";
                MessageBox.Show(ex.Message);
                Active = false;
                CapCapable?.Invoke(false);
                RestartCapture();
            }
        }

        /// <summary>
        /// Record is enabled only when no finished recording is waiting in the save group, so a
        /// pending recording cannot be overwritten by starting another.
        /// </summary>
        private void capture_Ready()
        {
            LogUpdate?.Invoke("Capture Ready");
            if (!_gbCurrentRecording.Enabled) cbRecord.Enabled = true;
            _lbStatus.ForeColor = Color.Black;
            _lbStatus.Text = "Ready";
            CapCapable?.Invoke(true);
        }

        /// <summary>
        /// Drops null and zero-sized bitmaps before they reach the host.
        /// </summary>
        private void _video_CaptureComplete(Bitmap bmp, long realFrame, long publishedFrame)
        {
            if (bmp != null && bmp.Width > 0 && bmp.Height > 0)
            {
                capture_CaptureComplete(bmp, realFrame, publishedFrame);
            }
        }

        /// <summary>
        /// Marshals to the UI thread, then enables every file control and reports that a frame grab
        /// is possible.
        /// </summary>
        private void _video_Ready()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_video_Ready));
                return;
            }
            _tabVideo.Enabled = true;
            cbDeleteVideo.Enabled = true;
            cbExportVideo.Enabled = true;
            cbOpenVideo.Enabled = true;
            CapCapable?.Invoke(true);
            cbVideoPlay.Enabled = true;
            cbVideoPause.Enabled = true;
            cbVideoStop.Enabled = true;
            Active = false;
            _tabVideo.Enabled = true;
        }

        /// <summary>
        /// Clears the loaded path to null, which the tab handler reads as "nothing to grab", and
        /// disables the file controls.
        /// </summary>
        private void _video_Offline()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_video_Offline));
                return;
            }
            _videoTmr.Enabled = false;
            _sActiveVideo = null;
            _tbVideoDetails.Text = "Off Line";
            cbDeleteVideo.Enabled = false;
            CapCapable.Invoke(false);
            cbVideoPlay.Enabled = false;
            cbVideoPause.Enabled = false;
            cbVideoStop.Enabled = false;
            _nudFrame.Enabled = false;
            _tabVideo.Enabled = false;
        }

        /// <summary>
        /// Starts the playback timer. It also disables Open, Delete, Export and the frame box while
        /// playing, so the file cannot be changed under the player.
        /// </summary>
        private void _video_MediaPlaying()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_video_MediaPlaying));
                return;
            }
            _videoTmr.Enabled = true;
            _nudFrame.Enabled = false;
            Active = true;
            cbExportVideo.Enabled = false;
            cbDeleteVideo.Enabled = false;
            cbOpenVideo.Enabled = false;
            CapCapable?.Invoke(true);
        }

        /// <summary>
        /// Resets the readouts to zero. The frame box is re-enabled only for files with a known
        /// duration.
        /// </summary>
        private void _video_Stopping()
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(_video_Stopping));
                return;
            }
            _videoTmr.Enabled = false;
            if (_video.Duration.TotalSeconds > 0) _nudFrame.Enabled = true;
            Active = false;
            cbExportVideo.Enabled = true;
            cbDeleteVideo.Enabled = true;
            cbOpenVideo.Enabled = true;
            _nudFrame.Value = 0;
            _ctbVid.Value = 0;
            _tbDuration.Text = "00:00:00";
        }

        private void videoTmr_Tick(object sender, EventArgs e)
        {
            UpdateVideoDisplay();
        }

        private void captureTmr_Tick(object sender, EventArgs e)
        {
            UpdateCaptureDisplay();
        }

        private void pnlVideo_Paint(object sender, PaintEventArgs e)
        {
            if (_video != null) _video.RepaintVideo();
        }

        /// <summary>
        /// Rebuilds the capture device only when there is none or it is not ready; a working device
        /// is left alone.
        /// </summary>
        private void mnuRefresh_Click(object sender, EventArgs e)
        {
            if (_capture == null || !_capture.IsReady()) RestartCapture();
        }

        /// <summary>
        /// SetVideoFirst builds the device and starts preview if none exists. The explicit
        /// StartPreview then runs in every case, and a failure is shown as a label over the preview
        /// instead of being thrown.
        /// </summary>
        public void RefreshCapture()
        {
            LogUpdate?.Invoke("Refreshing Capture");
            ClearErrorLabel();
            SetVideoFirst();
            try
            {
                _capture.StartPreview();
            }
            catch (Exception ex)
            {
                ShowCaptureError(ex.Message);
            }
            LogUpdate?.Invoke("Capture Refresh Complete");
        }

        /// <summary>
        /// Reacts to every tab change. The detach and touch tabs are never left selected when
        /// DetachVideo has a subscriber. The other branches refuse to leave a tab whose recording
        /// is still running, by selecting that tab again, and they pause file playback so that only
        /// one source runs.
        /// </summary>
        private void tabVidContext_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_bTabLock) return;

            if (_tabVidContext.SelectedTab.Name == "_tabDetach" || _tabVidContext.SelectedTab.Name == "_tabTouch")
            {
                if (DetachVideo != null)
                {
                    // The previous tab comes from the Deselected handler. For example, leaving
                    // Stream gives 2 and the selection returns there. A value of -1, meaning no
                    // tab was ever deselected, or any value of 4 or more falls back to 0.
                    int lastTab = _lastActiveTab;
                    bool touch = _tabVidContext.SelectedTab.Name == "_tabTouch";
                    _bTabLock = true;
                    _tabVidContext.SelectedIndex = lastTab > -1 && lastTab < 4 ? lastTab : 0;
                    _bTabLock = false;
                    // Hides both detach tabs before the host is told whether the touch variant was
                    // chosen.
                    DetachEnabled = false;
                    DetachVideo.Invoke(touch);
                }
            }
            else if (_tabVidContext.SelectedIndex == 1 && cbRecord.Text == "Record")
            {
                // Reached only for the Live tab while no live recording runs. Selecting tab 2 here
                // re-enters this handler, and the stream branch then runs its own checks.
                if (_buttonRecordStream.Text == "Stop")
                {
                    MessageBox.Show(this, "Please stop the current recording process before loading the stream pane.");
                    _tabVidContext.SelectedIndex = 2;
                    return;
                }
                // Pausing the file keeps one source active. The frame box is enabled so the paused
                // position can still be stepped.
                if (_video != null && _video.Playing)
                {
                    _video.Pause();
                    _nudFrame.Enabled = true;
                }
                CapCapable?.Invoke(false);
                try
                {
                    // Creates the capture device on the first visit. It returns whether the device
                    // is ready, and false leads to the "No Device" state below.
                    if (SetVideoFirst())
                    {
                        // A compressor name of "None" means frames are recorded uncompressed. The
                        // user is warned but not stopped.
                        if (_capture.CompressorName == "None")
                        {
                            MessageBox.Show("You have no video compressor set!\nUncompressed video footage is extremley large.\nWindows with a FAT32 File System has a 4.0GB file size limit and this may be reached in under 20 minutes with no compression.\n\nPlease use the right mouse button on the capture screen to access the capture settings menu and choose an appropriate video codec.\n");
                        }
                        CapCapable?.Invoke(true);
                    }
                    else
                    {
                        cbRecord.Enabled = false;
                        CapCapable?.Invoke(false);
                        _lbStatus.ForeColor = Color.DarkRed;
                        _lbStatus.Text = "No Device";
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message + "\n\n" + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else if (_tabVidContext.SelectedIndex == 2)
            {
                // Selecting tab 1 sends the user back to the running live recording.
                if (cbRecord.Text == "Stop")
                {
                    MessageBox.Show(this, "Please stop the current recording process before loading the stream pane.");
                    _tabVidContext.SelectedIndex = 1;
                    return;
                }
                if (_video != null && _video.Playing)
                {
                    _video.Pause();
                    _nudFrame.Enabled = true;
                }
            }
            else if (_tabVidContext.SelectedIndex == 0)
            {
                // Goes back to whichever tab has the running recording, with live checked first.
                if (cbRecord.Text == "Stop" || _buttonRecordStream.Text == "Stop")
                {
                    MessageBox.Show(this, "Please stop the current recording process before loading the video pane.");
                    _tabVidContext.SelectedIndex = cbRecord.Text == "Stop" ? 1 : 2;
                    return;
                }
                // An empty string means the video was deleted or released. Null means nothing was
                // loaded yet or the player went offline. Either leaves nothing to grab.
                if (string.IsNullOrEmpty(_sActiveVideo))
                {
                    CapCapable?.Invoke(false);
                    return;
                }
                CapCapable?.Invoke(true);
            }
        }

        /// <summary>
        /// The button text is the recording state. "Record" starts a recording into the temp file.
        /// Any other text sends Stop, and the rest of the UI changes wait for capture_Stopping.
        /// </summary>
        private void cbRecord_Click(object sender, EventArgs e)
        {
            if (cbRecord.Text == "Record")
            {
                // Vmr9Capture records to temp.avi and RauschCapture to capture.mp4. The same
                // choice is repeated in every live save, export and discard handler, so they
                // always point at the same file.
                string tmpFile = !IsRausch ? @"\\temp.avi" : @"\\capture.mp4";
                try
                {
                    LogUpdate?.Invoke(string.Format("Clearing Temp File {0}", _sTempPath + tmpFile));
                    // Any earlier recording is removed first. Failures, such as the file not
                    // existing, are ignored.
                    File.Delete(_sTempPath + tmpFile);
                }
                catch { }
                try
                {
                    if (_capture == null)
                    {
                        MessageBox.Show("Please select a video device.");
                    }
                    else
                    {
                        // Record stays disabled until capture_MediaRecording starts the one-second
                        // timer. CapCapable is lowered around the Record call and raised again
                        // after it.
                        _bNewCapture = true;
                        CapCapable?.Invoke(false);
                        _gbCurrentRecording.Enabled = false;
                        cbRecord.Enabled = false;
                        LogUpdate?.Invoke("Capture layer receiving record instruction");
                        _capture.Record(_sTempPath + tmpFile);
                        LogUpdate?.Invoke("Record message sent");
                        _txtDuration.Text = "";
                        cbRecord.Text = "Stop";
                        cbPause.Enabled = true;
                        _nBlinkCount = 0;
                        Active = true;
                        CapCapable?.Invoke(true);
                        LogUpdate?.Invoke("CapCapable event fired");
                    }
                }
                catch (Exception ex)
                {
                    // A failure to start recording stops the device, shows the error on the
                    // preview and rebuilds the capture device through RestartCapture.
                    LogUpdate?.Invoke(string.Format("Caught Exception from capture layer {0}", ex.Message));
                    _capture?.Stop();
                    ShowCaptureError(ex.Message);
                    Active = false;
                    CapCapable?.Invoke(false);
                    LogUpdate?.Invoke("Trying to restart capture (loop?)");
                    RestartCapture();
                }
            }
            else
            {
                LogUpdate?.Invoke("Sending stop to the capture layer");
                _capture.Stop();
            }
        }

        /// <summary>
        /// Removes the first label named errorLabel. Returning straight after the removal avoids
        /// continuing a foreach over a collection that has just changed.
        /// </summary>
        private void ClearErrorLabel()
        {
            foreach (Control control in _pnlCapturePreview.Controls)
            {
                Label label = control as Label;
                if (label != null && label.Name == "errorLabel")
                {
                    _pnlCapturePreview.Controls.Remove(label);
                    return;
                }
            }
        }

        /// <summary>
        /// Replaces any existing error label, breaking out of the loop after the removal for the
        /// same reason, so at most one error label exists. The new label is placed at (10, 10) in
        /// the preview panel.
        /// </summary>
        private void ShowCaptureError(string errorMessage)
        {
            foreach (Control control in _pnlCapturePreview.Controls)
            {
                Label existing = control as Label;
                if (existing != null && existing.Name == "errorLabel")
                {
                    _pnlCapturePreview.Controls.Remove(existing);
                    break;
                }
            }
            Label errorLabel = new Label();
            errorLabel.Name = "errorLabel";
            errorLabel.Text = errorMessage;
            errorLabel.ForeColor = Color.Red;
            errorLabel.BackColor = Color.Transparent;
            errorLabel.Location = new Point(10, 10);
            _pnlCapturePreview.Controls.Add(errorLabel);
            errorLabel.Visible = true;
        }

        private void cbVideoPlay_Click(object sender, EventArgs e)
        {
            if (_video != null) _video.Play();
        }

        /// <summary>
        /// Always pauses, never toggles. The frame box becomes usable only when the duration is
        /// known.
        /// </summary>
        private void cbVideoPause_Click(object sender, EventArgs e)
        {
            if (_video != null)
            {
                _video.Pause();
                if (_video.Duration.TotalSeconds > 0) _nudFrame.Enabled = true;
                Active = false;
            }
        }

        /// <summary>
        /// With toggle true the pause button is always clicked. With false it is clicked only when
        /// the source is not already paused, so Pause(false) never resumes a paused source. On
        /// other tabs the call does nothing.
        /// </summary>
        public void Pause(bool toggle = true)
        {
            if (_tabVidContext.SelectedIndex == 0)
            {
                if (toggle || !_video.Paused) cbVideoPause.PerformClick();
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                if (toggle || !_capture.Paused) cbPause.PerformClick();
            }
        }

        private void cbVideoStop_Click(object sender, EventArgs e)
        {
            if (_video != null) _video.Stop();
        }

        private void cbOpenVideo_Click(object sender, EventArgs e)
        {
            OpenVideo(false);
        }

        public string VideoSavePath
        {
            get { return _lastVideoSavePath; }
            set { _lastVideoSavePath = value; }
        }

        /// <summary>
        /// The host decides what loading means through VidChange; createPlaceHolder is passed
        /// through unchanged. The dialog folder and VideoPathChanged are updated only after a file
        /// is picked.
        /// </summary>
        private void OpenVideo(bool createPlaceHolder)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Title = "Select Video File";
            openDialog.InitialDirectory = _lastVideoSavePath;
            openDialog.Filter = "Video Files (*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv)|*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv|All files (*.*)|*.*";
            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                VidChange.Invoke(openDialog.FileName, createPlaceHolder);
                _lastVideoSavePath = Path.GetDirectoryName(openDialog.FileName);
                VideoPathChanged?.Invoke(openDialog.FileName);
            }
        }

        /// <summary>
        /// Stops the save-button flash, restores its colour and re-enables Record. It also deletes
        /// the temp recording, ignoring any error.
        /// </summary>
        private void cbDiscardCapture_Click(object sender, EventArgs e)
        {
            _saveTimer.Enabled = false;
            cbCaptureSave.BackColor = cbRecord.BackColor;
            _bNewCapture = false;
            _gbCurrentRecording.Enabled = false;
            _txtDuration.Text = "";
            cbRecord.Enabled = true;
            string tmpFile = !IsRausch ? @"\\temp.avi" : @"\\capture.mp4";
            try
            {
                File.Delete(_sTempPath + tmpFile);
            }
            catch { }
            _lbStatus.Text = "Ready";
            Active = false;
        }

        /// <summary>
        /// Waits up to 5000 ms in 100 ms steps, which is 50 attempts on the UI thread, until the
        /// recording can be opened exclusively. Only then is it handed to the host as the active
        /// header video. If the wait times out the method returns early; the finally block still
        /// resets the status and Record, but the final Active = false is skipped.
        /// </summary>
        private void cbCaptureSave_Click(object sender, EventArgs e)
        {
            if (_bNewCapture)
            {
                CapCapable?.Invoke(false);
                string tmpFile = !IsRausch ? @"\\temp.avi" : @"\\capture.mp4";
                string capturePath = _sTempPath + tmpFile;
                bool available = false;
                int timeout = 5000;
                int tick = 100;
                int waited = 0;
                try
                {
                    _saveTimer.Enabled = false;
                    cbCaptureSave.BackColor = cbRecord.BackColor;
                    while (waited < timeout)
                    {
                        if (FileIsAvailable(capturePath))
                        {
                            available = true;
                            break;
                        }
                        Thread.Sleep(tick);
                        waited += tick;
                    }
                    if (!available)
                    {
                        MessageBox.Show("The video file is not accessible. Please try again later.");
                        return;
                    }
                    VidChange.Invoke(capturePath, false);
                    CapCapable?.Invoke(true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred saving the captured video. The captured video is lost.\n" + ex.Message);
                }
                finally
                {
                    _lbStatus.Text = "Ready";
                    cbRecord.Enabled = true;
                }
            }
            Active = false;
        }

        /// <summary>
        /// Treats an exclusive read open as proof that the writer has released the file. A missing
        /// file raises FileNotFoundException, which is an IOException, so it also returns false and
        /// the caller keeps waiting. Other exception types reach the caller's catch.
        /// </summary>
        private bool FileIsAvailable(string filePath)
        {
            try
            {
                using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return true;
                }
            }
            catch (IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Same wait-then-hand-over sequence as cbCaptureSave_Click, but VidChange receives true so
        /// the host saves the recording to a placeholder.
        /// </summary>
        private void saveToPlaceholderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_bNewCapture)
            {
                CapCapable?.Invoke(false);
                string tmpFile = !IsRausch ? @"\\temp.avi" : @"\\capture.mp4";
                string capturePath = _sTempPath + tmpFile;
                bool available = false;
                int timeout = 5000;
                int tick = 100;
                int waited = 0;
                try
                {
                    _saveTimer.Enabled = false;
                    cbCaptureSave.BackColor = cbRecord.BackColor;
                    while (waited < timeout)
                    {
                        if (FileIsAvailable(capturePath))
                        {
                            available = true;
                            break;
                        }
                        Thread.Sleep(tick);
                        waited += tick;
                    }
                    if (!available)
                    {
                        MessageBox.Show("The video file is not accessible. Please try again later.");
                        return;
                    }
                    VidChange.Invoke(capturePath, true);
                    CapCapable?.Invoke(true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("An error occurred saving the captured video. The captured video is lost.\n" + ex.Message);
                }
                finally
                {
                    _lbStatus.Text = "Ready";
                    cbRecord.Enabled = true;
                }
            }
            Active = false;
        }

        /// <summary>
        /// Shows the capture settings dialog, displaying any error as a message box. Nothing
        /// happens without a device.
        /// </summary>
        private void mnuItemSettings_Click(object sender, EventArgs e)
        {
            if (_capture != null)
            {
                try
                {
                    _capture.ShowSettings(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// _capture.Pause toggles the device, and Paused tells which way it went. Resuming raises
        /// RecordContinue. Pausing disables both buttons for the duration of the call, then
        /// re-enables them and raises RecordPause.
        /// </summary>
        private void cbPause_Click(object sender, EventArgs e)
        {
            if (_capture.Paused)
            {
                _capture.Pause();
                cbPause.Text = "Pause";
                CapCapable?.Invoke(true);
                RecordContinue?.Invoke();
                return;
            }
            CapCapable?.Invoke(false);
            cbPause.Enabled = false;
            cbRecord.Enabled = false;
            cbPause.Text = "Continue";
            _lbStatus.Text = "Pausing";
            _capture.Pause();
            cbRecord.Enabled = true;
            cbPause.Enabled = true;
            CapCapable?.Invoke(true);
            RecordPause?.Invoke();
        }

        /// <summary>
        /// Clamps values past the last frame to MaxFrames and stops playback. Setting Value
        /// re-enters this handler once; the second time the value is unchanged. When stopped with a
        /// known duration, the frame becomes a time: frame 250 at 25 fps seeks to 10.0 s and shows
        /// "00:00:10". The trackbar gets the position in milliseconds unless it is being dragged.
        /// </summary>
        private void nudFrame_ValueChanged(object sender, EventArgs e)
        {
            if (_nudFrame.Value > MaxFrames - 1)
            {
                if (_video.Duration.TotalSeconds != 0)
                {
                    _nudFrame.Value = MaxFrames;
                    _video.Stop();
                    _nudFrame.Enabled = true;
                    Active = false;
                    cbExportVideo.Enabled = true;
                    cbDeleteVideo.Enabled = true;
                }
            }
            if (_video != null && !_video.Playing && _video.Duration.TotalSeconds > 0)
            {
                _video.SetPosition((double)_nudFrame.Value / _video.PublishedFrameRate);
                string hours = _video.Position.Hours.ToString();
                if (hours.Length == 1) hours = "0" + hours;
                string minutes = _video.Position.Minutes.ToString();
                if (minutes.Length == 1) minutes = "0" + minutes;
                string seconds = _video.Position.Seconds.ToString();
                if (seconds.Length == 1) seconds = "0" + seconds;
                _tbDuration.Text = hours + ":" + minutes + ":" + seconds;
                if (!_trackLock && _ctbVid.Enabled)
                {
                    _ctbVid.Value = (int)_video.Position.TotalMilliseconds;
                }
            }
        }

        /// <summary>
        /// Copies the loaded file to the chosen path, overwriting any existing file. Errors are
        /// shown as a message box, and the dialog folder changes only on success.
        /// </summary>
        private void cbExportVideo_Click(object sender, EventArgs e)
        {
            if (_sActiveVideo != null)
            {
                var exportDialog = new SaveFileDialog();
                try
                {
                    exportDialog.DefaultExt = "*.*";
                    exportDialog.Filter = "Video Files (*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv)|*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv|All files (*.*)|*.*";
                    exportDialog.InitialDirectory = _lastVideoSavePath;
                    exportDialog.FileName = Path.GetFileName(_sActiveVideo);
                    if (exportDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        File.Copy(_sActiveVideo, exportDialog.FileName, true);
                        _lastVideoSavePath = Path.GetDirectoryName(exportDialog.FileName);
                        VideoPathChanged?.Invoke(exportDialog.FileName);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// The host performs the deletion through VidDelete. If that ended in VideoDelete, the path
        /// is now "" and capture ability is lowered once more.
        /// </summary>
        private void cbDeleteVideo_Click(object sender, EventArgs e)
        {
            VidDelete.Invoke();
            if (_sActiveVideo == "") CapCapable?.Invoke(false);
        }

        /// <summary>
        /// Copies the temp recording, overwriting the chosen file. The finally block stops the save
        /// flash and re-enables Record whether the copy worked or not. The file stays pending,
        /// because _bNewCapture is not cleared here.
        /// </summary>
        private void cbCaptureExport_Click(object sender, EventArgs e)
        {
            if (_bNewCapture)
            {
                var captureDialog = new SaveFileDialog();
                try
                {
                    captureDialog.DefaultExt = "*.avi";
                    captureDialog.Filter = "Avi Video File |*.avi";
                    captureDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    captureDialog.FileName = "Capture.avi";
                    if (captureDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        string tmpFile = !IsRausch ? @"\\temp.avi" : @"\\capture.mp4";
                        if (_bNewCapture)
                        {
                            try
                            {
                                File.Copy(_sTempPath + tmpFile, captureDialog.FileName, true);
                            }
                            catch
                            {
                                MessageBox.Show("An error occured saving the captured video.  \n The captured video is lost.");
                            }
                            finally
                            {
                                _saveTimer.Enabled = false;
                                cbCaptureSave.BackColor = cbRecord.BackColor;
                                _lbStatus.Text = "Ready";
                                cbRecord.Enabled = true;
                            }
                        }
                        Active = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Seeks only on jumps of more than 4000 ms while the bar is not held. The timer's roughly
        /// 100 ms steps during playback therefore never seek, but a click moving the bar from 3,000
        /// to 60,000 does. Any exception, such as a missing player, is swallowed.
        /// </summary>
        private void ctbVid_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                if (Math.Abs(_ctbVid.Value - _nTrackPrevious) > 4000 && !_trackLock)
                {
                    // The bar counts milliseconds, so 12,750 ms seeks to 12.75 s.
                    _video.SetPosition(_ctbVid.Value / 1000d);
                    decimal frame = Convert.ToDecimal(_video.CurrentPublishedFrame);
                    // The frame box is updated only when the frame lies inside its range, so the
                    // assignment cannot throw for an out-of-range value.
                    if (frame < _nudFrame.Maximum) _nudFrame.Value = frame;
                }
                _nTrackPrevious = _ctbVid.Value;
            }
            catch { }
        }

        /// <summary>
        /// Holding the mouse freezes the timer-driven bar updates and seeking until release.
        /// </summary>
        private void ctbVid_MouseDown(object sender, MouseEventArgs e)
        {
            if (_video != null) _trackLock = true;
        }

        private void ctbVid_MouseUp(object sender, MouseEventArgs e)
        {
            if (_video != null) _trackLock = false;
        }

        /// <summary>
        /// Called every second while a live recording waits to be saved. It alternates the save
        /// button between white and the export button's colour.
        /// </summary>
        private void saveTimer_Tick(object sender, EventArgs e)
        {
            if (cbCaptureSave.BackColor != Color.White)
            {
                cbCaptureSave.BackColor = Color.White;
                return;
            }
            cbCaptureSave.BackColor = cbCaptureExport.BackColor;
        }

        /// <summary>
        /// Repaints only for the Vmr9 capture path and only when the device is ready.
        /// </summary>
        private void pnlCapturePreview_Paint(object sender, PaintEventArgs e)
        {
            if (_capture != null && !IsRausch && _capture.IsReady()) _capture.RepaintVideo();
        }

        /// <summary>
        /// Loads a file without playing it and fills in the readouts. Calls from other threads are
        /// marshalled, and the result is returned through Invoke. Returns false on any failure,
        /// after marking the file as unsupported if it exists or as missing if it does not.
        /// </summary>
        private bool InitVid(string sVidPath)
        {
            if (InvokeRequired)
            {
                return (bool)Invoke(new Func<bool>(() => InitVid(sVidPath)));
            }
            else
            {
                _nTrackPrevious = 0;
                try
                {
                    string duration = null;
                    try
                    {
                        // Shows the player's error and rethrows, so the outer catch sets the
                        // failure state.
                        _video.PlayFile(sVidPath, false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        throw;
                    }
                    // Each part is zero-padded to two digits, so 65 s becomes "00:01:05". A zero
                    // duration shows "unknown".
                    if (_video.Duration.TotalSeconds > 0)
                    {
                        string hours = _video.Duration.Hours.ToString();
                        if (hours.Length == 1) hours = "0" + hours;
                        string minutes = _video.Duration.Minutes.ToString();
                        if (minutes.Length == 1) minutes = "0" + minutes;
                        string seconds = _video.Duration.Seconds.ToString();
                        if (seconds.Length == 1) seconds = "0" + seconds;
                        duration = hours + ":" + minutes + ":" + seconds;
                    }
                    else
                    {
                        duration = "unknown";
                    }
                    _tbVideoDetails.Text = "Duration(" + duration + ") FPS[" + _video.PublishedFrameRate.ToString() + "] " + _video.FrameWidth.ToString() + "x" + _video.FrameHeight.ToString() + " " + _video.Decoder;
                    _sActiveVideo = sVidPath;
                    // With a frame count the box spans frames and the bar spans milliseconds; a 10
                    // s file gives a bar maximum of 10000. Without one, both are disabled, and the
                    // minimum value is set before the large maximum.
                    if (MaxFrames > 0)
                    {
                        _nudFrame.Maximum = MaxFrames;
                        _nudFrame.Value = 1;
                        _nudFrame.Enabled = true;
                        _ctbVid.Maximum = (int)_video.Duration.TotalMilliseconds;
                        _ctbVid.Enabled = true;
                    }
                    else
                    {
                        _nudFrame.Value = _nudFrame.Minimum;
                        _nudFrame.Maximum = 9999999;
                        _nudFrame.Enabled = false;
                        _ctbVid.Maximum = 1;
                        _ctbVid.Enabled = false;
                    }
                    cbDeleteVideo.Enabled = true;
                    cbExportVideo.Enabled = true;
                    cbOpenVideo.Enabled = true;
                    CapCapable?.Invoke(true);
                    cbVideoPlay.Enabled = true;
                    cbVideoPause.Enabled = true;
                    cbVideoStop.Enabled = true;
                    Active = false;
                }
                catch
                {
                    _sActiveVideo = null;
                    if (File.Exists(sVidPath))
                    {
                        _tbVideoDetails.Text = "Unsupported File";
                        cbDeleteVideo.Enabled = true;
                        cbOpenVideo.Enabled = true;
                    }
                    else
                    {
                        _tbVideoDetails.Text = "No Video File";
                        cbDeleteVideo.Enabled = false;
                        cbOpenVideo.Enabled = true;
                    }
                    CapCapable?.Invoke(false);
                    cbVideoPlay.Enabled = false;
                    cbVideoPause.Enabled = false;
                    cbVideoStop.Enabled = false;
                    _nudFrame.Enabled = false;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the time text of the video or live tab. Any other tab, and a live tab with no
        /// time yet, gives "0:00:00".
        /// </summary>
        public string GetMediaPosition()
        {
            if (_tabVidContext.SelectedIndex == 0) return _tbDuration.Text;
            if (_tabVidContext.SelectedIndex == 1)
            {
                if (_txtDuration.Text != "") return _txtDuration.Text;
                return "0:00:00";
            }
            return "0:00:00";
        }

        /// <summary>
        /// Creates the capture device on first use, wires its events and starts preview, and
        /// returns whether it is ready. Once a device exists it only reports readiness. A
        /// DeviceNotReadyException shows "No Device"; any other exception shows "Device Error".
        /// </summary>
        private bool SetVideoFirst()
        {
            if (_capture == null)
            {
                try
                {
                    if (!IsRausch)
                        _capture = new SELRABEX.raldaZo.Vmr9Capture(_pnlCapturePreview, this.Handle);
                    else
                        _capture = new SELRABEX.raldaZo.RauschCapture(_pnlCapturePreview, this.Handle);

                    // Only the Vmr9 capture path has its log events attached; RauschCapture
                    // messages do not reach the capture log.
                    if (!IsRausch)
                    {
                        _capture.LogUpdate += new Vmr9Capture.LogLogUpdate(_capture_LogUpdate);
                    }
                    _capture.CaptureComplete += new Vmr9Capture.BitmapCaptureReady(capture_CaptureComplete);
                    _capture.MediaRecording += new Vmr9Capture.PlayerStateDelegate(capture_MediaRecording);
                    _capture.Offline += new Vmr9Capture.PlayerStateDelegate(capture_Offline);
                    _capture.Stopping += new Vmr9Capture.PlayerStateDelegate(capture_Stopping);
                    _capture.Ready += new Vmr9Capture.PlayerStateDelegate(capture_Ready);
                    _capture.AnalogSourceLoaded += new Vmr9Capture.PlayerStateDelegate(_capture_AnalogSourceLoaded);
                    _capture.AnalogSourceUnloaded += new Vmr9Capture.PlayerStateDelegate(_capture_AnalogSourceUnloaded);
                    try
                    {
                        ClearErrorLabel();
                        _capture.StartPreview();
                    }
                    catch (Exception ex)
                    {
                        ShowCaptureError(ex.Message);
                    }
                    if (_capture.IsReady())
                    {
                        cbRecord.Enabled = true;
                        _lbStatus.ForeColor = Color.Black;
                        _lbStatus.Text = "Ready";
                        CapCapable?.Invoke(true);
                    }
                    else
                    {
                        Active = false;
                        _captureTmr.Enabled = false;
                        cbRecord.Enabled = false;
                        CapCapable?.Invoke(false);
                        _lbStatus.ForeColor = Color.DarkRed;
                        _lbStatus.Text = "No Device";
                    }
                }
                catch (SELRABEX.raldaZo.DeviceNotReadyException ex)
                {
                    cbRecord.Enabled = false;
                    _lbStatus.ForeColor = Color.DarkRed;
                    _lbStatus.Text = "No Device";
                    ShowCaptureError(ex.Message);
                    return false;
                }
                catch (Exception ex)
                {
                    cbRecord.Enabled = false;
                    _lbStatus.ForeColor = Color.DarkRed;
                    _lbStatus.Text = "Device Error";
                    ShowCaptureError(ex.Message);
                    return false;
                }
            }
            return _capture.IsReady();
        }

        /// <summary>
        /// Greys out the format menu when the device has no analog source.
        /// </summary>
        private void _capture_AnalogSourceUnloaded()
        {
            _mnuAnalogFormat.Enabled = false;
        }

        /// <summary>
        /// Rebuilds the format menu from every AnalogVideoStandard value, not just the compatible
        /// ones; the CompatibleAnalogFormats value is read and discarded. Formats are compared by
        /// name to check the one the device reports now.
        /// </summary>
        private void _capture_AnalogSourceLoaded()
        {
            _ = _capture.CompatibleAnalogFormats;
            _mnuAnalogFormat.MenuItems.Clear();
            AnalogVideoStandard current = _capture.AnalogFormat;
            foreach (AnalogVideoStandard standard in Enum.GetValues(typeof(AnalogVideoStandard)).Cast<AnalogVideoStandard>())
            {
                _mnuAnalogFormat.MenuItems.Add(new MenuItem(standard.ToString(), new EventHandler(AnalogFormat_Click)));
                if (standard.ToString() == current.ToString())
                {
                    _mnuAnalogFormat.MenuItems[_mnuAnalogFormat.MenuItems.Count - 1].Checked = true;
                }
            }
            _mnuAnalogFormat.Enabled = true;
        }

        /// <summary>
        /// Turns the clicked item's text back into the enum and applies it. It then reads the
        /// format back, because the device may keep another one; the check marks follow the actual
        /// value, and a mismatch is reported.
        /// </summary>
        private void AnalogFormat_Click(object sender, EventArgs e)
        {
            AnalogVideoStandard requested = (AnalogVideoStandard)Enum.Parse(typeof(AnalogVideoStandard), ((MenuItem)sender).Text);
            _capture.AnalogFormat = requested;
            AnalogVideoStandard actual = _capture.AnalogFormat;
            foreach (MenuItem item in _mnuAnalogFormat.MenuItems)
            {
                item.Checked = item.Text == actual.ToString();
            }
            if (actual != requested)
            {
                MessageBox.Show("The capture device was instructed to update the format, however the device has not indicated the requested change.  Note that this could be an indication that the capture hardware has auto detected the best format.  The current format indicated by the capture driver is " + actual.ToString(), "Result Not Known");
            }
        }

        /// <summary>
        /// Runs every 100 ms during playback. Once the current frame passes the box maximum, and
        /// the frame count is known, playback is stopped and the readouts are pinned to the end.
        /// Otherwise the frame box, the bar (unless held) and the zero-padded time follow the
        /// position.
        /// </summary>
        private void UpdateVideoDisplay()
        {
            if (_video != null && _video.Playing)
            {
                if (Convert.ToDecimal(_video.CurrentPublishedFrame) > _nudFrame.Maximum && MaxFrames != 0)
                {
                    cbVideoStop.PerformClick();
                    _nudFrame.Value = _nudFrame.Maximum;
                    _ctbVid.Value = 1;
                    return;
                }
                if (!_trackLock)
                {
                    _nudFrame.Value = Convert.ToDecimal(_video.CurrentPublishedFrame);
                    if (MaxFrames != 0) _ctbVid.Value = (int)_video.Position.TotalMilliseconds;
                }
                string hours = _video.Position.Hours.ToString();
                if (hours.Length == 1) hours = "0" + hours;
                string minutes = _video.Position.Minutes.ToString();
                if (minutes.Length == 1) minutes = "0" + minutes;
                string seconds = _video.Position.Seconds.ToString();
                if (seconds.Length == 1) seconds = "0" + seconds;
                _tbDuration.Text = hours + ":" + minutes + ":" + seconds;
            }
        }

        /// <summary>
        /// Runs every 100 ms while recording. The counter wraps at 16, and ticks 0-9 show red
        /// "Recording" or blue "Paused" while ticks 10-15 blank the label. The elapsed time only
        /// advances while not paused.
        /// </summary>
        private void UpdateCaptureDisplay()
        {
            if (_nBlinkCount == 16) _nBlinkCount = 0;
            if (!_capture.Paused)
            {
                string hours = _capture.Position.Hours.ToString();
                if (hours.Length == 1) hours = "0" + hours;
                string minutes = _capture.Position.Minutes.ToString();
                if (minutes.Length == 1) minutes = "0" + minutes;
                string seconds = _capture.Position.Seconds.ToString();
                if (seconds.Length == 1) seconds = "0" + seconds;
                _txtDuration.Text = hours + ":" + minutes + ":" + seconds;
                if (_nBlinkCount < 10)
                {
                    _lbStatus.ForeColor = Color.Red;
                    _lbStatus.Text = "Recording";
                }
                else
                {
                    _lbStatus.Text = "";
                }
            }
            else if (_nBlinkCount < 10)
            {
                _lbStatus.ForeColor = Color.Blue;
                _lbStatus.Text = "Paused";
            }
            else
            {
                _lbStatus.Text = "";
            }
            _nBlinkCount++;
        }

        private void saveToActiveHeaderToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            OpenVideo(false);
        }

        private void saveToPlaceholderToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            OpenVideo(true);
        }

        /// <summary>
        /// Switches the file player to letterbox and moves the check mark. The capture menu has its
        /// own pair of handlers below.
        /// </summary>
        private void wideToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _video.SwitchToWideAspect(true);
            _wideToolStripMenuItem.Checked = true;
            _defaultToolStripMenuItem.Checked = false;
        }

        private void defaultToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _video.SwitchToWideAspect(false);
            _wideToolStripMenuItem.Checked = false;
            _defaultToolStripMenuItem.Checked = true;
        }

        /// <summary>
        /// These assume a capture device exists; unlike most capture menu handlers, they do not
        /// check for null.
        /// </summary>
        private void mnuItemCapAspectDefault_Click(object sender, EventArgs e)
        {
            _capture.SwitchToWideAspect(false);
            _mnuItmCapAspectWide.Checked = false;
            _mnuItemCapAspectDefault.Checked = true;
        }

        private void mnuItmCapAspectWide_Click(object sender, EventArgs e)
        {
            _capture.SwitchToWideAspect(true);
            _mnuItmCapAspectWide.Checked = true;
            _mnuItemCapAspectDefault.Checked = false;
        }

        /// <summary>
        /// Tells the capture window to follow the panel size.
        /// </summary>
        private void pnlCapturePreview_SizeChanged(object sender, EventArgs e)
        {
            if (_capture != null) _capture.UpdateVideoWindowSize();
        }

        /// <summary>
        /// Resizes the video window only when a file is loaded, meaning the path is neither null
        /// nor empty.
        /// </summary>
        private void pnlVideo_SizeChanged(object sender, EventArgs e)
        {
            if (_video != null && _sActiveVideo != null && _sActiveVideo != "") _video.UpdateVideoWindowSize();
        }

        /// <summary>
        /// Reports whether the Enlarge tab is present. Setting true appends both detach tabs at the
        /// end if missing; false removes both.
        /// </summary>
        public bool DetachEnabled
        {
            get { return _tabVidContext.TabPages.Contains(_tabDetach); }
            set
            {
                if (value)
                {
                    if (!_tabVidContext.TabPages.Contains(_tabDetach)) _tabVidContext.TabPages.Add(_tabDetach);
                    if (!_tabVidContext.TabPages.Contains(_tabTouch)) _tabVidContext.TabPages.Add(_tabTouch);
                }
                else
                {
                    if (_tabVidContext.TabPages.Contains(_tabDetach)) _tabVidContext.TabPages.Remove(_tabDetach);
                    if (_tabVidContext.TabPages.Contains(_tabTouch)) _tabVidContext.TabPages.Remove(_tabTouch);
                }
            }
        }

        /// <summary>
        /// Disposes any existing device and builds a new one. Only the recording, frame, offline,
        /// stopping and ready events are attached, and no preview is started here. Capture ability
        /// is reported only when the Live tab is selected, except when construction fails. Returns
        /// false if construction throws.
        /// </summary>
        public bool RestartCapture()
        {
            if (_capture != null)
            {
                _capture.Dispose();
                _capture = null;
                Active = false;
            }
            try
            {
                _tbDuration.Text = "";
                if (!IsRausch)
                    _capture = new SELRABEX.raldaZo.Vmr9Capture(_pnlCapturePreview, this.Handle);
                else
                    _capture = new SELRABEX.raldaZo.RauschCapture(_pnlCapturePreview, this.Handle);

                _capture.CaptureComplete += new Vmr9Capture.BitmapCaptureReady(capture_CaptureComplete);
                _capture.MediaRecording += new Vmr9Capture.PlayerStateDelegate(capture_MediaRecording);
                _capture.Offline += new Vmr9Capture.PlayerStateDelegate(capture_Offline);
                _capture.Stopping += new Vmr9Capture.PlayerStateDelegate(capture_Stopping);
                _capture.Ready += new Vmr9Capture.PlayerStateDelegate(capture_Ready);
                if (_capture.IsReady())
                {
                    cbRecord.Enabled = true;
                    _lbStatus.ForeColor = Color.Black;
                    _lbStatus.Text = "Ready";
                    System.Diagnostics.Trace.TraceInformation("Firing Capture Capable");
                    if (_tabVidContext.SelectedIndex == 1) CapCapable?.Invoke(true);
                }
                else
                {
                    Active = false;
                    _captureTmr.Enabled = false;
                    cbRecord.Enabled = false;
                    if (_tabVidContext.SelectedIndex == 1) CapCapable?.Invoke(false);
                }
            }
            catch (Exception ex)
            {
                cbRecord.Enabled = false;
                _lbStatus.ForeColor = Color.DarkRed;
                _lbStatus.Text = "No Device";
                CapCapable?.Invoke(false);
                ShowCaptureError(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skips the reload when the path equals the loaded one. An empty path after deletion is
        /// always reloaded unless an empty path is passed again.
        /// </summary>
        public void ChangeVid(string sVideoPath)
        {
            if (sVideoPath == _sActiveVideo) return;
            InitVid(sVideoPath);
        }

        /// <summary>
        /// Releases the file from the player before deleting it; delete errors are ignored. The
        /// empty-string path marks it deleted for the tab and delete handlers.
        /// </summary>
        public bool VideoDelete()
        {
            try
            {
                if (_video != null) _video.ReleaseFile();
                _nudFrame.Enabled = false;
                Active = false;
                try
                {
                    File.Delete(_sActiveVideo);
                }
                catch { }
                _sActiveVideo = "";
                cbDeleteVideo.Enabled = false;
                cbExportVideo.Enabled = false;
                cbVideoPlay.Enabled = false;
                cbVideoStop.Enabled = false;
                cbVideoPause.Enabled = false;
                _tbVideoDetails.Text = "No Video File";
                CapCapable?.Invoke(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as VideoDelete without deleting the file, and it also disables Open.
        /// </summary>
        public bool VideoRelease()
        {
            try
            {
                if (_video != null) _video.ReleaseFile();
                _nudFrame.Enabled = false;
                Active = false;
                _sActiveVideo = "";
                cbDeleteVideo.Enabled = false;
                cbExportVideo.Enabled = false;
                cbVideoPlay.Enabled = false;
                cbVideoStop.Enabled = false;
                cbVideoPause.Enabled = false;
                cbOpenVideo.Enabled = false;
                _tbVideoDetails.Text = "No Video File";
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Re-enables the whole control and Record, with Open following the argument.
        /// </summary>
        public void VideoControlsReady(bool enabled)
        {
            this.Enabled = true;
            _pnlVideo.Enabled = true;
            cbRecord.Enabled = true;
            _pnlCapturePreview.Enabled = true;
            _tabVideo.Enabled = true;
            cbOpenVideo.Enabled = enabled;
        }

        /// <summary>
        /// Asks the source of the selected tab for one frame; tabs 3 and above do nothing. The
        /// bitmap comes back through the CaptureComplete handlers wired in the constructor and
        /// SetVideoFirst.
        /// </summary>
        public void CaptureImage(int nFrame, ref int nCapFrame)
        {
            if (_tabVidContext.SelectedIndex == 0)
            {
                _video.CaptureFrame(false);
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                _capture.CaptureFrame();
            }
            else if (_tabVidContext.SelectedIndex == 2)
            {
                _stream.CaptureFrame(false);
            }
        }

        /// <summary>
        /// Releases the device but keeps the object, so _capture stays non-null.
        /// </summary>
        public void CaptureRelease()
        {
            _capture?.Release();
            CapCapable?.Invoke(false);
        }

        public void VlcRelease()
        {
        }

        /// <summary>
        /// Index of the tab last left, or -1 before any tab change. The detach branch of the tab
        /// handler returns to it.
        /// </summary>
        private int _lastActiveTab = -1;

        /// <summary>
        /// Opens the help page through the shell. A Win32Exception with the specific error code
        /// tested below shows a no-browser message; other Win32Exceptions are ignored, and any
        /// other error shows its message.
        /// </summary>
        private void videoHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var url = "http://help.example/instructions/video-instructions/";
            try
            {
                System.Diagnostics.Process.Start(url);  // Use the browser to view the link
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    System.Windows.Forms.MessageBox.Show("You seem to have no default browser.  Please check your browser settings.");
            }
            catch (System.Exception other)
            {
                System.Windows.Forms.MessageBox.Show(other.Message);
            }
        }
        /// <summary>
        /// Records the tab being left, before SelectedIndexChanged runs for the new tab.
        /// </summary>
        private void tabVidContext_Deselected(object sender, TabControlEventArgs e)
        {
            _lastActiveTab = e.TabPageIndex;
        }

        /// <summary>
        /// Paints each tab header with its page colour. The text is moved up 2 pixels when the
        /// selected state is passed and down 1 otherwise.
        /// </summary>
        private void tabControl_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            System.Windows.Forms.TabPage tabPage = _tabVidContext.TabPages[e.Index];

            e.Graphics.FillRectangle(new SolidBrush(tabPage.BackColor), e.Bounds);

            System.Drawing.Rectangle textBounds = e.Bounds;

            // Shift the text differently for the selected tab.
            int offsetY = e.State == System.Windows.Forms.DrawItemState.Selected ? -2 : 1;
            textBounds.Offset(1, offsetY);

            // Draw the text.
            System.Windows.Forms.TextRenderer.DrawText(e.Graphics, tabPage.Text, this.Font, textBounds, System.Drawing.Color.DodgerBlue);
        }

        /// <summary>
        /// Playback of the chosen source starts before its address is stored. _stream_Playing reads
        /// _streamSource, so the label and history depend on that event arriving after this
        /// assignment.
        /// </summary>
        private void butOpenStream_Click(object sender, EventArgs e)
        {
            var streamDialog = new FrmStreamOpen();
            streamDialog.ShowDialog();
            if (streamDialog.DialogResult == DialogResult.OK)
            {
                ((VLCPlayer)_stream).PlayNetworkStream(streamDialog.Source);
                _streamSource = streamDialog.Source;
            }
            streamDialog.Dispose();
        }
        /// <summary>
        /// Appends the current source to the saved history and saves the settings each time
        /// playback starts.
        /// </summary>
        private void UpdateStreamHistory()
        {
            Properties.Settings.Default.streamHistory.Add(_streamSource);
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Toggles stream recording by the button text. Record clears temp.mp4, refuses when
        /// nothing is playing, and starts recording into it. Stop ends the recording, enables the
        /// save group and locks Open and Record until the recording is saved, exported or
        /// discarded.
        /// </summary>
        private void buttonRecordStream_Click(object sender, EventArgs e)
        {
            if (_buttonRecordStream.Text == "Record")
            {
                try
                {
                    File.Delete(_sTempPath + @"\\temp.mp4");
                }
                catch { }
                ;
                try
                {
                    if (!_stream.Playing)
                    {
                        MessageBox.Show("Please open a video stream.");
                        return;
                    }
                    ((VLCPlayer)_stream).RecordStreamStart(_sTempPath + @"\\temp.mp4", 250);
                    _bNewStreamCapture = true;
                    CapCapable?.Invoke(false);
                    _gbStreamRecording.Enabled = false;
                    _buttonRecordStream.Text = "Stop";
                    Active = true;
                    CapCapable?.Invoke(true);
                    _lblStreamControl.Text = "Recording";
                }
                catch (System.Exception ex)
                {
                    // A failed start also stops the stream, so the user must reopen it.
                    MessageBox.Show(ex.Message);
                    _stream.Stop();
                    _lblStreamControl.Text = "Ready";
                    _lblStatus.Text = "video or transport error";
                    _buttonRecordStream.Text = "Record";
                    _bNewStreamCapture = false;
                }
            }
            else
            {
                ((VLCPlayer)_stream).RecordStreamStop();
                _butOpenStream.Enabled = false;
                _buttonRecordStream.Enabled = false;
                Active = false;
                try
                {
                    _gbStreamRecording.Enabled = true;
                    _buttonRecordStream.Text = "Record";
                    _nBlinkCount = 0;
                    CapCapable?.Invoke(true);
                }
                catch (System.Exception ex)
                {
                    cbStreamDiscard.PerformClick();
                    MessageBox.Show(ex.Message);
                    Active = false;
                    CapCapable?.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Deletes the stream temp file, ignoring errors, and unlocks Record and Open.
        /// </summary>
        private void cbStreamDiscard_Click(object sender, EventArgs e)
        {
            _bNewStreamCapture = false;
            _gbStreamRecording.Enabled = false;
            _buttonRecordStream.Enabled = true;
            _butOpenStream.Enabled = true;
            try
            {
                File.Delete(_sTempPath + @"\\temp.mp4");
            }
            catch { }
            ;
            Active = false;
        }

        /// <summary>
        /// Copies temp.mp4 to the chosen file, overwriting it. The finally block clears the pending
        /// state even when the copy fails.
        /// </summary>
        private void cbStreamExport_Click(object sender, EventArgs e)
        {
            if (_bNewStreamCapture)
            {
                var captureDialog = new SaveFileDialog();
                try
                {
                    // **Set the default extension
                    captureDialog.DefaultExt = "*.mp4";
                    // Set the filters
                    captureDialog.Filter = "Mpeg 4 Video File |*.mp4";
                    // **Set the working directory
                    captureDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
                    captureDialog.FileName = "Capture.mp4";
                    if (captureDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        if (_bNewStreamCapture)
                        {
                            try
                            {
                                File.Copy(_sTempPath + @"\temp.mp4", captureDialog.FileName, true);
                            }
                            catch
                            {
                                MessageBox.Show("An error occured saving the captured video.  \n The captured video is lost.");
                            }
                            finally
                            {
                                _bNewStreamCapture = false;
                                _gbStreamRecording.Enabled = false;
                                _buttonRecordStream.Enabled = true;
                                _butOpenStream.Enabled = true;
                            };
                        }
                        Active = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Hands temp.mp4 to the host as the active header video. The pending state is cleared even
        /// when VidChange throws, so the recording cannot be saved again.
        /// </summary>
        private void spSaveStreamrecording_Click(object sender, EventArgs e)
        {
            if (_bNewStreamCapture)
            {
                CapCapable?.Invoke(false);
                try
                {
                    VidChange.Invoke(_sTempPath + @"\temp.mp4", false);
                    CapCapable?.Invoke(true);
                }
                catch
                {
                    MessageBox.Show("An error occured saving the captured stream.  \n The captured video is lost.");
                }
                finally
                {
                    _bNewStreamCapture = false;
                    _gbStreamRecording.Enabled = false;
                    _buttonRecordStream.Enabled = true;
                    _butOpenStream.Enabled = true;
                };
            }
            Active = false;

        }
        /// <summary>
        /// Same as spSaveStreamrecording_Click, but VidChange receives true so the host saves the
        /// recording to a placeholder.
        /// </summary>
        private void toolStripStreamPlaceholder_Click(object sender, EventArgs e)
        {
            if (_bNewStreamCapture)
            {
                CapCapable?.Invoke(false);
                try
                {
                    VidChange.Invoke(_sTempPath + @"\temp.mp4", true);
                    CapCapable?.Invoke(true);
                }
                catch
                {
                    MessageBox.Show("An error occured saving the captured stream.  \n The captured video is lost.");
                }
                finally
                {
                    _bNewStreamCapture = false;
                    _gbStreamRecording.Enabled = false;
                    _buttonRecordStream.Enabled = true;
                    _butOpenStream.Enabled = true;
                };
            }
            Active = false;

        }

        /// <summary>
        /// Refuses to stop while a stream recording runs. Record stays disabled until the stream
        /// plays again.
        /// </summary>
        private void butStopStream_Click(object sender, EventArgs e)
        {
            if (((VLCPlayer)_stream).StreamRecording)
            {
                MessageBox.Show("Please stop or save your current recording operation first.");
                return;
            }
            _stream.Stop();
            _buttonRecordStream.Enabled = false;
        }

        /// <summary>
        /// Steps 2 forward or back on each 100 ms tick while playing. The frame box follows only
        /// while the frame is within its range.
        /// </summary>
        private void seekTimer_Tick(object sender, EventArgs e)
        {
            if (_video.Playing)
            {
                if (_seekForward) _video.SeekEx(2);
                else _video.SeekEx(-2);
                decimal next_frame = Convert.ToDecimal(_video.CurrentPublishedFrame);
                if (next_frame <= _nudFrame.Maximum) _nudFrame.Value = next_frame;
            }
        }

        /// <summary>
        /// The FFMPEG decoder plays at rate 2 while the button is held. Other decoders use the seek
        /// timer.
        /// </summary>
        private void cbVideoForward_MouseDown(object sender, MouseEventArgs e)
        {
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(2);
                return;
            }
            else
            {
                _seekForward = true;
                _seekTimer.Start();
            }
        }

        /// <summary>
        /// The FFMPEG decoder plays at rate -2 while held. Other decoders step backward through the
        /// seek timer.
        /// </summary>
        private void cbVideoReverse_MouseDown(object sender, MouseEventArgs e)
        {
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(-2);
                return;
            }
            else
            {
                _seekForward = false;
                _seekTimer.Start();
            }
        }
        /// <summary>
        /// Releasing the button restores normal rate for FFMPEG. The timer is stopped in every
        /// case, since stopping an idle timer does nothing.
        /// </summary>
        private void cbVideoForward_MouseUp(object sender, MouseEventArgs e)
        {
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(1);
            }
            _seekTimer.Stop();
        }

        private void cbVideoReverse_MouseUp(object sender, MouseEventArgs e)
        {
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(1);
            }
            _seekTimer.Stop();
        }

        /// <summary>
        /// After the source dialog returns OK, playback stops and one of three things happens. A
        /// VLC preference replaces a Vmr9Player with a VLCPlayer. Any other preference always
        /// rebuilds a Vmr9Player. A VLC preference with a player that is not a Vmr9Player only
        /// updates the stored preference. The current file is then reloaded into whichever player
        /// is active.
        /// </summary>
        private void videoSourceSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new System.Action(() => videoSourceSettingsToolStripMenuItem_Click(sender, e)));
                return;
            }
            var f = new FrmVideoSource();
            f.ShowDialog();
            if (DialogResult.OK == f.DialogResult)
            {
                _video.Stop();
                if (Properties.Settings.Default.preferedSource == "VLC" && _video.GetType() == typeof(SELRABEX.raldaZo.Vmr9Player))
                {
                    _video.Dispose();
                    _video = new SELRABEX.raldaZo.VLCPlayer(_pnlVideo);
                    ((VLCPlayer)_video).AttachContextMenu(_videoMenu);
                    _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
                    _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
                    _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
                    _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
                    _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);
                }
                else if (Properties.Settings.Default.preferedSource != "VLC")
                {
                    _video.Dispose();
                    _video = new SELRABEX.raldaZo.Vmr9Player(_pnlVideo, this.Handle, Properties.Settings.Default.preferedSource);
                    _video.LogUpdate += _video_LogUpdate;
                    _video.UpdateUserSourcePref = Properties.Settings.Default.preferedSource;
                    _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
                    _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
                    _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
                    _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
                    _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);
                }
                else
                {
                    _video.UpdateUserSourcePref = Properties.Settings.Default.preferedSource;
                }
                UpdateVideoDisplay();
                InitVid(_sActiveVideo);
            }
        }
        private void cbVideoForward_Click(object sender, EventArgs e)
        {
        }
        #region video overlay
        /// <summary>
        /// Forwards to the capture device with a final false argument. Nothing happens until a
        /// device exists.
        /// </summary>
        public void OverlayText(int id, string text, raldaZo.VideoOverlayHelper.Alignment align = raldaZo.VideoOverlayHelper.Alignment.AlignCentre, raldaZo.VideoOverlayHelper.FontStyle style = raldaZo.VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24, System.Drawing.Color? textColor = null, int posX = 0, int posY = 0, string font = "Arial Black", bool textBorder = false)
        {
            if (_capture != null) _capture.OverlayText(id, text, align, style, fontSize, textColor, posX, posY, font, textBorder, false);
        }
        public void HideText(int id)
        {
            if (_capture != null) _capture.HideText(id);
        }
        public void ShowText(int id)
        {
            if (_capture != null) _capture.ShowText(id);
        }
        public void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null)
        {
            if (_capture != null) _capture.OverlayImage(id, imageFile, posX, posY, alpha, size);
        }

        public void HideImage(int id)
        {
            if (_capture != null) _capture.HideImage(id);
        }

        public void ShowImage(int id)
        {
            if (_capture != null) _capture.ShowImage(id);
        }

        /// <summary>
        /// Both dimensions are 0 without a capture device.
        /// </summary>
        public int CaptureHeight()
        {
            if (_capture == null) return 0;
            return _capture.FrameHeight;
        }
        public int CaptureWidth()
        {
            if (_capture == null) return 0;
            return _capture.FrameWidth;
        }

        public void ReleaseImage(int id)
        {
            if (_capture != null) _capture.ReleaseImage(id);
        }

        /// <summary>
        /// Stores LAV as the preferred source on the current player and in saved settings; the
        /// player object is not rebuilt.
        /// </summary>
        public void SetLavPrefered()
        {
            _video.UpdateUserSourcePref = "LAV";
            Properties.Settings.Default.preferedSource = "LAV";
            Properties.Settings.Default.Save();
        }

        public bool IsLavPrefered()
        {
            return Properties.Settings.Default.preferedSource == "LAV";
        }
        #endregion

        /// <summary>
        /// Opens the player's decoder property page, if a player exists.
        /// </summary>
        private void decoderPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_video != null) _video.DisplayDecoderProperties();
        }

        private void rendererPropertiesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_video != null) _video.DisplayRenderProperties();
        }

        /// <summary>
        /// Each of the capture Advanced menu items opens one device dialog, and does nothing
        /// without a device.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayCrossBarSettings();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayCapturePinSettings();
        }

        private void menuItem4_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayCompressionProps();
        }

        private void menuItem5_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayDeviceProps();
        }

        private void menuItem6_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayRendererSettings();
        }

        private void menuItem7_Click(object sender, EventArgs e)
        {
            if (_capture != null) _capture.DisplayMuxSettings();
        }

        /// <summary>
        /// Shows a snapshot of the capture log in a modal window, disposed when it closes.
        /// </summary>
        private void menuItem8_Click(object sender, EventArgs e)
        {
            Form logForm = new Form
            {
                Text = "Capture Log",
                StartPosition = FormStartPosition.CenterParent,
                Width = 800,
                Height = 600
            };
            System.Windows.Forms.TextBox logTextBox = new System.Windows.Forms.TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                ReadOnly = true,
                Text = _captureLog.ToString()
            };
            logForm.Controls.Add(logTextBox);
            logForm.ShowDialog();
            logForm.Dispose();
        }

        /// <summary>
        /// Shows a snapshot of the file player log in the same kind of modal window.
        /// </summary>
        private void viewLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Form logForm = new Form
            {
                Text = "Video Log",
                StartPosition = FormStartPosition.CenterParent,
                Width = 800,
                Height = 600
            };
            System.Windows.Forms.TextBox logTextBox = new System.Windows.Forms.TextBox
            {
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                Dock = DockStyle.Fill,
                ReadOnly = true,
                Text = _videoLog.ToString()
            };
            logForm.Controls.Add(logTextBox);
            logForm.ShowDialog();
            logForm.Dispose();
        }
    }
}
