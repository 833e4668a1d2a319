/*
 * A user control that gives three video sources a tab each: index 0 plays a file, index 1 shows
 * and records a live capture device, index 2 plays and records a network stream, and index 3 asks
 * the host to detach the view. The file player is a VLCPlayer or a Vmr9Player, chosen by the
 * preferedSource setting. The capture object is built on first use as a RauschCapture or a
 * Vmr9Capture, chosen by IsRausch. The stream player is always a VLCPlayer. State events from
 * these players are marshalled to the UI thread, where they update buttons and labels and are
 * re-raised through this control's own events, above all CapCapable and CaptureComplete.
 * Recordings are written to a fixed file in a temp folder and then handed on through VidChange,
 * copied out, or deleted. The selected tab index decides which player CanCapture, CaptureImage,
 * GetMediaPosition and Pause act on, and timers poll the players every 100 ms to refresh the frame
 * box, trackbar and time text.
 */
using System;
using System.Drawing ;
using System.Windows.Forms ;
using System.IO;
using SELRABEX.raldaZo;
using System.Collections.Generic;
using System.Linq;

namespace velteDor
{   
	/// <summary>
	/// The tab index is the state all public calls branch on: 0 Video, 1 Live, 2 Stream, 3 Enlarge.
	/// This order comes from the order the tabs are added in InitializeComponent. The Text of
	/// cbRecord and _buttonRecordStream ("Record" or "Stop") also serves as the recording state
	/// that the tab handler checks.
	/// </summary>
	public class LargeVideo : UserControl, IVideo
	{
        /// <summary>
        /// Set true when file playback starts or a capture or stream recording begins. Set false on
        /// stop, pause, save, discard, release and after a file loads.
        /// </summary>
        public bool Active { get; set; }
        /// <summary>
        /// Must be set before the Live tab is first shown. It picks RauschCapture over Vmr9Capture
        /// when the capture object is built, and capture.mp4 over temp.avi as the recording file.
        /// It also skips the capture log subscription and the preview repaint.
        /// </summary>
        public bool IsRausch { get; set; }

        /// <summary>
        /// Answers for the tab on show. For example, on tab 2 it returns the stream player's
        /// Playing flag. On the Enlarge tab (index 3), or any other index, it returns false.
        /// </summary>
        public bool CanCapture()
        {
            // Tab 0 is ready once the file player reports ReadyForCapture. A null player counts as
            // not ready.
            if (_tabVidContext.SelectedIndex == 0)
            {
                if (_video == null)
                    return false;
                else return _video.ReadyForCapture;
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                if (_capture == null)
                    return false;
                else return _capture.IsReady();
            }
            else if (_tabVidContext.SelectedIndex == 2)
            {
                if (_stream == null)
                    return false;
                else return _stream.Playing;
            }
            else return false;
        }

        /// <summary>
        /// Returns an empty string until the Live tab has built the capture object.
        /// </summary>
        public string DescribeCapturePreview() 
        {
            if (_capture != null)
                return _capture.DescribePreviewGraph();
            return "";
        }

        /// <summary>
        /// Both factors are truncated to int before they are multiplied. For example, 29.97 fps
        /// over 10.9 s gives 29 * 10 = 290. The result is 0 when no file player exists or the
        /// duration is under one second.
        /// </summary>
        public int MaxFrames
        {
            get
            {
                int nFrames = 0;
                if (_video != null)
                    nFrames = (int)_video.PublishedFrameRate * (int)_video.Duration.TotalSeconds;
                return nFrames;
            }
        }

        /// <summary>
        /// Setting this raises SelectedIndexChanged, so all the tab-switch checks in
        /// tabVidContext_SelectedIndexChanged run, just as for a user click.
        /// </summary>
        public int ActiveTab
        {
            get { return _tabVidContext.SelectedIndex; }
            set { _tabVidContext.SelectedIndex = value; }
        }

        /// <summary>
        /// CapCapable(true) or CapCapable(false) tells listeners whether a frame grab through
        /// CaptureImage is possible at that moment.
        /// </summary>
        public event CaptureCapable CapCapable;
		public event VideoDeleting VidDelete ;
		public event VideoChanging VidChange ;
		public event VideoAttaching VidAttach;
		public event FrameCaptureComplete CaptureComplete ;
		public event Detach DetachVideo ;
		/// <summary>
		/// VideoPathChanged carries the full path of a file the user has just opened or exported.
		/// </summary>
		public event SomeFunctionDelegate VideoPathChanged ;
        public event SomeFunctionDelegate LogUpdate;
		public event SomeFunctionDelegate FinishSurvey;
		public event RecordingStart RecordStart;
        public event RecordingPause RecordPause;
        public event RecordingStop RecordStop;
        public event RecordContinue RecordContinue;

        /// <summary>
        /// All three timers get a 100 ms interval in the constructor. _videoTmr runs
        /// UpdateVideoDisplay, _captureTmr runs UpdateCaptureDisplay, and _seekTimer steps the file
        /// player while a seek button is held.
        /// </summary>
        private Timer _videoTmr = new Timer();
        private Timer _captureTmr = new Timer();
        private Timer _seekTimer = new Timer();
        /// <summary>
        /// Read by seekTimer_Tick. The forward and reverse mouse-down handlers set it.
        /// </summary>
        private bool _seekForward = true;
		/// <summary>
		/// Path of the loaded file. It is null when nothing is loaded, a load failed, or the player
		/// went offline. It is "" after VideoDelete or VideoRelease. Tab 0 capability and
		/// pnlVideo_SizeChanged treat both values as no file.
		/// </summary>
		private string _sActiveVideo;
        private IVmr9Player _video;                         // video control
        private IVmr9Capture _capture;                      // capture control
        private IVmr9Player _stream;						// stream control
        /// <summary>
        /// Folder under the system temp path that holds the capture and stream recordings until
        /// they are saved, exported or discarded.
        /// </summary>
        private string _sTempPath;
        /// <summary>
        /// Becomes true when Record is pressed on the Live tab. Only DiscardCapture clears it.
        /// SaveCaptureToHeader, the placeholder save and ExportCapture act only while it is true.
        /// </summary>
        private bool _bNewCapture;
		/// <summary>
		/// Makes Stop take two presses. The first press after recording starts only clears this
		/// flag and shows a tooltip. The second press really stops.
		/// </summary>
		private bool _recordLock = true;
        /// <summary>
        /// Blink phase counter for the Live status label. It runs 0 to 15, and record start and
        /// stop reset it to 0.
        /// </summary>
        private int _nBlinkCount;
        /// <summary>
        /// A one-shot timer that re-enables Record one second after the capture reports that
        /// recording has started.
        /// </summary>
        private Timer _recordButtonTimer = new Timer();
		private string _lastVideoSavePath;
        /// <summary>
        /// Index of the tab that was just left, set in tabVidContext_Deselected. It stays -1 until
        /// the first change.
        /// </summary>
        private int _lastActiveTab = -1;
        /// <summary>
        /// Only the Enlarge branch sets this, around its own change of SelectedIndex.
        /// </summary>
        private bool _bTabLock ;    // lock to prevent tab selection causing event
        /// <summary>
        /// Last trackbar value in milliseconds, used to tell a large jump from the small steps the
        /// timer makes.
        /// </summary>
        private int _nTrackPrevious ;
        /// <summary>
        /// True while the mouse button is held on the trackbar. It stops timer updates and seeks
        /// from fighting the user's drag.
        /// </summary>
        private bool _trackLock ;
        /// <summary>
        /// The four Add calls in the constructor fill indices 0 to 3. These match the ImageIndex
        /// values of the Live, Video, Stream and Enlarge tabs.
        /// </summary>
        private ImageList _imgL = new ImageList();      // contains images for tabs
		/// <summary>
		/// The source string from the stream open dialog. _stream_Playing shows it and adds it to
		/// the saved history.
		/// </summary>
		private string _streamSource;
		/// <summary>
		/// True from the start of a stream recording until it is saved, exported or discarded.
		/// While it is true, _stream_Playing keeps the stream Record button disabled.
		/// </summary>
		private bool _bNewStreamCapture;

        /// <summary>
        /// The order matters here. InitializeComponent must run first so the panels exist, and
        /// reading Handle for Vmr9Player forces this control's window handle to be created during
        /// construction.
        /// </summary>
        public LargeVideo()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // The images are added in this order so their indices line up with the tab ImageIndex
            // values set in InitializeComponent.
            _imgL.Images.Add(velteDor.Properties.Resources.live);
            _imgL.Images.Add(velteDor.Properties.Resources.video);
            _imgL.Images.Add(velteDor.Properties.Resources.stream);
            _imgL.Images.Add(velteDor.Properties.Resources.enlarge);
            // This replaces the image list assigned in InitializeComponent.
            _tabVidContext.ImageList = _imgL;
            
            // create the Video and capture object

            if (velteDor.Properties.Settings.Default.preferedSource == "VLC")
            {
                // The VLC branch attaches the video context menu to the player and subscribes no
                // log handler.
                _video = new VLCPlayer(_pnlVideo);
                ((VLCPlayer)_video).AttachContextMenu(_videoMenu);
            }
            else
            {
                // Any other preferedSource value is passed on to Vmr9Player, and only this branch
                // forwards player log lines.
                _video = new Vmr9Player(_pnlVideo, Handle, velteDor.Properties.Settings.Default.preferedSource);
                _video.LogUpdate += new Vmr9Player.LogLogUpdate(_video_LogUpdate);
            }
            // Both branches share the same four state handlers and the grab handler, so the rest
            // of the class does not care which player type is in use.
            _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
            _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
            _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
            _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
            _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);


            // The stream player is always a VLCPlayer, whatever the setting. It shares
            // _video_CaptureComplete, so stream grabs take the same path as file grabs.
            _stream = new VLCPlayer(_pnlStream);
            _stream.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
            _stream.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_stream_Playing);
            _stream.Stopping += new Vmr9Player.PlayerStateDelegate(_stream_Stopped);


            _videoTmr.Interval = 100;   // update video 10 times per second
			_captureTmr.Interval = 100;
            _seekTimer.Interval = 100;
            _videoTmr.Tick += new EventHandler(videoTmr_Tick);
			_captureTmr.Tick +=new EventHandler(captureTmr_Tick);
            _seekTimer.Tick += new EventHandler(seekTimer_Tick);
            // The record button timer's interval is set later, in capture_MediaRecording.
            _recordButtonTimer.Tick +=new EventHandler(recordButtonTimer_Tick);

            // work out where the temporary working space is
            _sTempPath = Path.Combine(Path.GetTempPath(), "VMR9Capture");
            LogUpdate?.Invoke("Video component initialised temp path is " + _sTempPath);

            // create the temp directory if it does not exist
			if ( ! Directory.Exists(_sTempPath) )
				Directory.CreateDirectory(_sTempPath);

            // set the capture control
            _defaultToolStripMenuItem.Checked = false;
            // Letterbox starts checked on both the file and capture aspect menus. Only the click
            // handlers further down change a player's aspect mode.
            _mnuItemCapAspectDefault.Checked = false;
            _wideToolStripMenuItem.Checked = true;
            _mnuItmCapAspectWide.Checked = true;

            // set default file paths
            if ( _lastVideoSavePath == null)
                _lastVideoSavePath = Application.StartupPath;
        }
        /// <summary>
        /// Prefixes each forwarded log line with the component it came from.
        /// </summary>
        void _video_LogUpdate(string log)
        {
            LogUpdate?.Invoke("VMRPlayer: " + log);
        }
        void _capture_LogUpdate(string log)
        {
            LogUpdate?.Invoke("VMRCapture: " + log);
        }
        #region VMR9Stream

        /// <summary>
        /// The player may raise this off the UI thread, so the method runs itself again through
        /// Invoke before it touches any control.
        /// </summary>
        private void _stream_Playing()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_stream_Playing));
                return;
            }
            _lblStatus.Text = _streamSource;
            CapCapable?.Invoke(true);
            // Every Playing event appends the source again and saves the settings. No check for a
            // repeat is made here.
            UpdateStreamHistory();

            _butStopStream.Enabled = true;
			// The button text is the stream recording state. Under "Record", an unsaved finished
			// recording (_bNewStreamCapture) keeps the button disabled until it is saved, exported
			// or discarded.
			if (_buttonRecordStream.Text == "Record")
			{
				_lblStreamControl.Text = "Streaming";
				if (!_bNewStreamCapture)
					_buttonRecordStream.Enabled = true;
			}
			else
			{
				_lblStreamControl.Text = "Recording";
				_buttonRecordStream.Enabled = true;
			}

            
        }
        /// <summary>
        /// Marshals to the UI thread, resets the stream labels and disables Stop Stream. The record
        /// button is left as it is.
        /// </summary>
        private void _stream_Stopped()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_stream_Stopped));
                return;
            }
            _lblStatus.Text = "Please open a stream";
            _lblStreamControl.Text = "Ready";

            _butStopStream.Enabled = false;
        }
        #endregion
        #region Public functions
        /// <summary>
        /// Saves the settings at once, so the history survives even if the application does not
        /// close cleanly.
        /// </summary>
        private void UpdateStreamHistory()
        {
            velteDor.Properties.Settings.Default.streamHistory.Add(_streamSource);
            velteDor.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Locks the control onto the Live tab: the video tab, the video panel and Record are
        /// disabled. Setting ActiveTab to 1 runs the tab handler, which may build the capture
        /// device. VideoControlsReady undoes this.
        /// </summary>
        public void CaptureRest()
		{
            Enabled = true;
            _pnlVideo.Enabled = false ;
			cbRecord.Enabled = false;
			_pnlCapturePreview.Enabled = true;
			ActiveTab = 1;
			_tabVideo.Enabled = false;
		}

        /// <summary>
        /// The capture, video and stream players are disposed after the base class. Any may be null,
        /// so failures are ignored.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			// Only managed disposal releases the designer container and the four timers created by
			// hand. The three players are disposed on every call.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
                // The hand-made timers are not in components.
                _videoTmr.Dispose();
                _captureTmr.Dispose();
                _seekTimer.Dispose();
                _recordButtonTimer.Dispose();
			}
			base.Dispose( disposing );

            // The players are disposed in the order capture, file, stream, and each failure is
            // swallowed on its own so one failure does not skip the others.
            try { _capture.Dispose(); }
            catch { }
            try { _video.Dispose(); }
            catch { }
            try { _stream.Dispose(); }
            catch { }
		}
        #endregion

        #region Capture events

        /// <summary>
        /// Called when a image capture is returned from the capture object
        /// </summary>
        /// <param name="bmp">The captured Frame Image</param>
        /// <param name="realFrame">Unadjusted Frame index</param>
        /// <param name="publishedFrame">Adjusted Frame index</param>
        private void capture_CaptureComplete(Bitmap bmp, long realFrame, long publishedFrame)
        {
            LogUpdate?.Invoke("Frame Capture Complete");

            // check if this is a Frame capture and not a resume after save
            if (_capture != null && _capture.Recording)
            {
                CaptureComplete(bmp, publishedFrame, "");
            }
            else
            {
                CaptureComplete(bmp, -2, "");
            }
		}
        /// <summary>
        /// This is the capture's MediaRecording event. It starts the one-second timer that
        /// re-enables Record, which cbRecord_Click disabled, and starts the 100 ms capture display
        /// timer.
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
        /// The timer fires once: the first tick re-enables Record and stops the timer.
        /// </summary>
        private void recordButtonTimer_Tick(object sender, EventArgs e)
		{
			cbRecord.Enabled = true;
			_recordButtonTimer.Stop();
			_recordButtonTimer.Enabled = false;
		}
        /// <summary>
        /// CapCapable(false) is raised only when the Live tab is showing, so a device dropping out
        /// does not disable grabs on another tab.
        /// </summary>
        private void capture_Offline()
        {
            LogUpdate?.Invoke("Capture Offline");
            Active = false;
            _captureTmr.Enabled = false;
            cbRecord.Enabled = false;
            if (_tabVidContext.SelectedIndex == 1)
                CapCapable?.Invoke(false);
            _lbStatus.ForeColor = Color.DarkRed;
            _lbStatus.Text = "No Device";
            _tbDuration.Text = "";
        }

        /// <summary>
        /// Runs when the capture stops recording. It resets the buttons to Record and Pause,
        /// enables the Current Recording group and starts the Save blink. If any of this throws,
        /// the recording is discarded and the device object is rebuilt.
        /// </summary>
        private void capture_Stopping()
        {
            LogUpdate?.Invoke("Capture Stopping");
            _captureTmr.Enabled = false;
            CapCapable?.Invoke(false);

            cbPause.Enabled = false;
            cbRecord.Enabled = false;
            _lbStatus.Text = "Stopping";
            // Processes pending window messages so "Stopping" is painted before the rest runs.
            // Other handlers may run inside this call.
            Application.DoEvents();

            try
            {
                _gbCurrentRecording.Enabled = true;
                cbRecord.Text = "Record";
                cbPause.Text = "Pause";
                _nBlinkCount = 0;
                _lbStatus.ForeColor = Color.Black;
                _lbStatus.Text = "Stopped";
                // _saveTimer alternates the Save button's colour every second until a save, export
                // or discard stops it.
                _saveTimer.Enabled = true;
                CapCapable?.Invoke(true);

                RecordStop?.Invoke();
            }

            catch (Exception ex)
            {
                // PerformClick runs DiscardCapture, which deletes the temp file and clears
                // _bNewCapture.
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
        /// Record is re-enabled only when no finished recording is waiting in the Current Recording
        /// group.
        /// </summary>
        private void capture_Ready()
        {
            LogUpdate?.Invoke("Capture Ready");
            if (!_gbCurrentRecording.Enabled)
                cbRecord.Enabled = true;
            _lbStatus.ForeColor = Color.Black;
            _lbStatus.Text = "Ready";
            CapCapable?.Invoke(true);
        }
        /// <summary>
        /// Null or zero-sized bitmaps from the file or stream player are dropped before they reach
        /// CaptureComplete.
        /// </summary>
        private void _video_CaptureComplete(Bitmap bmp, long realFrame, long publishedFrame)
        {
            if (bmp != null && bmp.Width > 0 && bmp.Height > 0)
            {
                capture_CaptureComplete(bmp, realFrame, publishedFrame);
            }
        }


        #endregion

        #region video events
        /// <summary>
        /// Runs on the UI thread. It re-enables every file control and clears Active, and it is
        /// used as the player's state after a release.
        /// </summary>
        private void _video_Ready()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_video_Ready));
                return;
            }
            // capture player state after a release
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
        /// Clearing _sActiveVideo to null makes the Video tab later report grabs as impossible, and
        /// pnlVideo_SizeChanged skip resizing.
        /// </summary>
        private void _video_Offline()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_video_Offline));
                return;
            }
            _videoTmr.Enabled = false;
            _sActiveVideo = null;
            _tbVideoDetails.Text = "Off Line";
            cbDeleteVideo.Enabled = false;
            CapCapable(false);
            cbVideoPlay.Enabled = false;
            cbVideoPause.Enabled = false;
            cbVideoStop.Enabled = false;
            _nudFrame.Enabled = false;
            _tabVideo.Enabled = false;
        }

        /// <summary>
        /// While a file plays, the frame box and the open, export and delete buttons are disabled,
        /// and the 100 ms display timer runs.
        /// </summary>
        private void _video_MediaPlaying()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_video_MediaPlaying));
                return;
            }
            // player started
            _videoTmr.Enabled = true;
            _nudFrame.Enabled = false;
            Active = true;
            cbExportVideo.Enabled = false;
            cbDeleteVideo.Enabled = false;
            cbOpenVideo.Enabled = false;
            CapCapable?.Invoke(true);
        }
        /// <summary>
        /// The frame box is re-enabled only when the duration is known, because frame seeking
        /// divides by the published frame rate.
        /// </summary>
        private void _video_Stopping()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(_video_Stopping));
                return;
            }
            // player stopped
            _videoTmr.Enabled = false;
            if (_video.Duration.TotalSeconds > 0)
                _nudFrame.Enabled = true;
            Active = false;
            
            cbExportVideo.Enabled = true;
            cbDeleteVideo.Enabled = true;
            cbOpenVideo.Enabled = true;
            
            // Assigning the frame box raises nudFrame_ValueChanged, which seeks the stopped player
            // back to frame 0 when the duration is known.
            _nudFrame.Value = 0;
            _ctbVid.Value = 0;
            _tbDuration.Text = "00:00:00";
        }
        /// <summary>
        /// Called on a timer to update the display while a video is playing
        /// </summary>
        private void videoTmr_Tick(object sender, EventArgs e)
		{
            // UpdateVideoDisplay does nothing unless the file player is playing.
            UpdateVideoDisplay();
        }

        /// <summary>
        /// Called on a timer to update the display while capture is occurring
        /// </summary>
        private void captureTmr_Tick(object sender, EventArgs e)
		{
            // UpdateCaptureDisplay reads _capture directly, so this timer must only run while a
            // capture object exists.
            UpdateCaptureDisplay();
        }

		/// <summary>
		/// Called when the video drawing surface is repainted so that the image can be redrawn
		/// </summary>
		private void pnlVideo_Paint(object sender, PaintEventArgs e)
		{
            // Lets the player redraw its last frame whenever Windows repaints the panel.
            if ( _video != null)
                _video.RepaintVideo();
		}
		#endregion
		
        #region capture functions
        /// <summary>
        /// A device that is present and ready is left as it is. Only a missing or not-ready one is
        /// disposed and rebuilt.
        /// </summary>
        private void mnuRefresh_Click(object sender, EventArgs e)
		{
            if (_capture == null || !_capture.IsReady())
            {
                RestartCapture();
            }
		}

        /// <summary>
        /// Called if the user changes the video input or TV tuner
        /// </summary>
        public void RefreshCapture()
        {
            LogUpdate?.Invoke("Refreshing Capture");
            SetVideoFirst();
            _capture.StartPreview();
            LogUpdate?.Invoke("Capture Refresh Complete");
        }
		#endregion     


        #region control events
        /// <summary>
        /// Runs on every tab change, including changes made in code. The Enlarge tab reverts the
        /// selection and raises DetachVideo. Live and Stream pause the file player and refuse to
        /// open while the other tab is recording. Video refuses while either is recording. A
        /// refusal sets SelectedIndex again, which re-enters this handler.
        /// </summary>
        private void tabVidContext_SelectedIndexChanged(object sender, EventArgs e)
		{
            if (!_bTabLock)
            {
                // With no DetachVideo subscriber, the Enlarge tab stays selected and nothing else
                // happens.
                if (_tabVidContext.SelectedTab.Name == "_tabDetach")
                {
                    if (DetachVideo != null)
                    {
                        // load the last tab
                        int nLastTab = _lastActiveTab;
                        _bTabLock = true;
                        // Indices 0 to 2 are valid. -1 (no earlier tab) or 3 (Enlarge itself)
                        // falls back to 0. For example, _lastActiveTab 2 returns the user to
                        // Stream.
                        _tabVidContext.SelectedIndex = nLastTab > -1 && nLastTab < 3 ? nLastTab : 0;
                        _bTabLock = false;

                        // detach
                        DetachEnabled = false; // disable button
                        // DetachEnabled = false has just removed the Enlarge tab, so it cannot be
                        // picked again while the view is detached.
                        DetachVideo(true);
                    }
                    return;
                }


                // for the Capture tab
                if (_tabVidContext.SelectedIndex == 1)
                {
                    if (cbRecord.Text == "Record")
                    {
						if (_buttonRecordStream.Text == "Stop")
						{
							MessageBox.Show(this, "Please stop the current recording process before loading the stream pane.");
							// Bounces to Stream. That re-entry meets cbRecord "Record" and so does
							// nothing else.
							_tabVidContext.SelectedIndex = 2;
							return;
						}
                        // cannot record when switching to this tab anyway
                        // so pause the video
                        if (_video != null)
                        {
                            if (_video.Playing)
                            {
                                // Frame stepping is re-enabled so the paused file can still be
                                // navigated from its own tab later.
                                _video.Pause();
                                _nudFrame.Enabled = true;
                            }
                        }

                        // Grabs are blocked while the device is set up. The branches below raise
                        // CapCapable again with the result.
                        CapCapable(false);
                        try
                        {
                            // select the capture device
                            if (SetVideoFirst())
                            {
                                // A compressor name of "None" means uncompressed capture. The user is
                                // warned but the preview is still allowed.
                                if (_capture.CompressorName == "None")
                                {
                                    // A compressor name of "None" still allows the preview and
                                    // returns true after the warning.
                                    MessageBox.Show("You have no video compressor set!\nUncompressed video footage is extremley large.\nWindows with a FAT32 File System has a 4.0GB file size limit and this may be reached in under 20 minutes with no compression.\n\nPlease use the right mouse button on the capture screen to access the capture settings menu and choose an appropriate video codec.\n");
                                }
                                CapCapable(true);

                            }

                            else
                            {
                                // SetVideoFirst returned false, meaning no device or one that is
                                // not ready, so recording is blocked.
                                cbRecord.Enabled = false;
                                CapCapable(false);
                                _lbStatus.ForeColor = Color.DarkRed;
                                _lbStatus.Text = "No Device";

                            }
                        }
                        catch (Exception ex)
						{
                            // Shows both the message and the full exception text, stack included.
                            MessageBox.Show(ex.Message + "\n\n" + ex.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
                    }
                }
                else if (_tabVidContext.SelectedIndex == 2)
                {
                    // Bounces to Live. There cbRecord says "Stop", so the re-entered handler does
                    // nothing more.
                    if (cbRecord.Text == "Stop")
                    {
                        MessageBox.Show(this, "Please stop the current recording process before loading the stream pane.");
                        _tabVidContext.SelectedIndex = 1;
                        return;
                    }
                    // cannot record when switching to this tab anyway
                    // so pause the video
                    if (_video != null)
                    {
                        if (_video.Playing)
                        {
                            _video.Pause();
                            _nudFrame.Enabled = true;
                        }
                    }
                }

                // for the video tab
                else if (_tabVidContext.SelectedIndex == 0)
                {
                    // Bounces back to the tab that owns the running recording, Live first if both
                    // texts were "Stop".
                    if (cbRecord.Text == "Stop" || _buttonRecordStream.Text == "Stop")
					{
						MessageBox.Show(this, "Please stop the current recording process before loading the video pane.");
						if (cbRecord.Text == "Stop")
							_tabVidContext.SelectedIndex = 1;
						else
							_tabVidContext.SelectedIndex = 2;
						return;
					}
                    // An empty path (deleted or released) or a null one (nothing loaded, a failed
                    // load or going offline) disables grabs here.
                    if (string.IsNullOrEmpty(_sActiveVideo))
                        CapCapable(false);
                    else CapCapable(true);
                }
            }
		}
        #endregion

        #region Button events
        /// <summary>
        /// The "Record" state deletes the old temp file and starts recording into it. The "Stop"
        /// state needs a second press: the first press only arms it, and then the device stops and
        /// the survey dialog is shown. If starting throws, the device is stopped and rebuilt.
        /// </summary>
        private void cbRecord_Click(object sender, EventArgs e)
		{
			if ( cbRecord.Text == "Record" )
			{
                // The same IsRausch expression appears in DiscardCapture, SaveCaptureToHeader, the
                // placeholder save and ExportCapture. All five must agree, or the saved file will
                // not be the one that was recorded.
                string tempFile = IsRausch ? @"\\capture.mp4" : @"\\temp.avi";
                // Delete failures are ignored so a leftover temp file cannot stop a new recording
                // from starting.
                try { File.Delete(_sTempPath + tempFile); }
				catch {}
				
				try
				{
                    if (_capture == null)
					{
                        MessageBox.Show("Please select a video device.");
                        return;
                    }
                    // The next click only arms the stop; see the else branch.
                    _recordLock = true;

					

					_bNewCapture = true;
					CapCapable?.Invoke(false);
					_gbCurrentRecording.Enabled = false;
					cbRecord.Enabled = false;
                    // Record stays disabled after this. capture_MediaRecording's one-second timer
                    // re-enables it so it can act as Stop.
                    _capture.Record(_sTempPath + tempFile);
                    _txtDuration.Text = "";
					cbRecord.Text = "Stop";
					cbPause.Enabled = true;
					_nBlinkCount = 0;
					Active = true;
					CapCapable?.Invoke(true);
				}
				catch (Exception ex)
				{
                    // The catch stops the device, clears Active and rebuilds the device through
                    // RestartCapture.
                    _capture.Stop();
                    MessageBox.Show(ex.Message);
					Active = false;
					CapCapable(false);
					RestartCapture();
				}
			}
			else
            {

				// stop the capture, close the graph and finalise
				if (!_recordLock)
				{
                    // The device's Stopping event resets the buttons to Record and Pause. The
                    // survey dialog gets this control as its Tag, and OK raises
                    // FinishSurvey(null).
                    _capture.Stop();

					FrmSurveyOver frm = new FrmSurveyOver();
					frm.Tag = this;
					frm.ShowDialog(this);
					if (frm.DialogResult == DialogResult.OK)
						FinishSurvey?.Invoke(null);
				}
				else
				{
					// The first Stop press only clears the lock and shows a balloon tooltip.
					// Recording goes on.
					_recordLock = false;
					toolTip1.IsBalloon = true;
					toolTip1.SetToolTip(cbRecord,"Press again to Stop");
				}
            }
        }

        /// <summary>
        /// Play state changes come back through the player's MediaPlaying event, and
        /// _video_MediaPlaying updates the controls.
        /// </summary>
        private void cbVideoPlay_Click(object sender, EventArgs e)
        {
            // play the already loaded video
            if (_video != null)
                _video.Play();
        }

        private void cbVideoPause_Click(object sender, EventArgs e)
        {
            
            // pause the already loaded video
            if (_video != null)
			{
                _video.Pause();
                if (_video.Duration.TotalSeconds > 0) // can only set frame by frame with known fps
                {
                    _nudFrame.Enabled = true;
                }
                // Pause leaves the frame box as the way to step, so Active is cleared now rather
                // than through a player event.
                Active = false;
            }

        }
        /// <summary>
        /// With toggle true the pause button is always clicked. With false it is clicked only when
        /// not yet paused, so it only ever pauses. For example, Pause(false) on an already paused
        /// video does nothing. Tabs 2 and 3 are ignored.
        /// </summary>
        public void Pause(bool toggle = true)
        {
            // operate the pause button via a keypress, for example after closing the survey popup
            if (_tabVidContext.SelectedIndex == 0)
            {
                if (toggle || ! _video.Paused)
                    cbVideoPause.PerformClick();
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                // On the Live tab this goes through cbPause_Click, so a paused capture with toggle
                // true resumes.
                if (toggle || ! _capture.Paused)
                    cbPause.PerformClick();

            }
        }
        /// <summary>
        /// The player's Stopping event then resets the frame box, the trackbar and the time text.
        /// </summary>
        private void cbVideoStop_Click(object sender, EventArgs e)
        {
            // stop the already loaded video
            if (_video != null)
                _video.Stop();
        }
        
        /// <summary>
        /// A plain click opens into the active header; the split menu item with the placeholder
        /// flag calls OpenVideo(true).
        /// </summary>
        private void cbOpenVideo_Click(object sender, EventArgs e)
        {
            OpenVideo(false);
        }
        /// <summary>
        /// Starts as the application startup folder. Opening or exporting a file moves it to that
        /// file's folder.
        /// </summary>
        public string VideoSavePath 
        {
            get
            {
                return _lastVideoSavePath;
            }
            set
            {
                _lastVideoSavePath = value;
            }
        }
        /// <summary>
        /// The chosen file is not loaded here. Its path and the placeholder flag go to VidChange
        /// subscribers. After that the last folder is remembered and VideoPathChanged is raised.
        /// Cancel does nothing.
        /// </summary>
        private void OpenVideo(bool createPlaceHolder)
        {
            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Title = "Select Video File" ;
            openFileDialog1.InitialDirectory = _lastVideoSavePath;
            openFileDialog1.Filter = "Video Files (*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv)|*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv|All files (*.*)|*.*";
            if(openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                VidChange(openFileDialog1.FileName, createPlaceHolder);
                _lastVideoSavePath = Path.GetDirectoryName(openFileDialog1.FileName);
                VideoPathChanged?.Invoke(openFileDialog1.FileName);
            }
        }

        private void cbDiscardCapture_Click(object sender, EventArgs e)
		{
			DiscardCapture();
		}

		/// <summary>
		/// Stops the Save blink and disables the Current Recording group, then deletes the temp
		/// recording. After this, Save, placeholder save and Export no longer act.
		/// </summary>
		public void DiscardCapture()
		{
            _saveTimer.Enabled = false;
            // Record's colour is copied back as the normal colour, because the blink may have left
            // the Save button white.
            cbCaptureSave.BackColor = cbRecord.BackColor;
			_bNewCapture = false;
			_gbCurrentRecording.Enabled = false;
			_txtDuration.Text = "";
			cbRecord.Enabled = true;
			string tempFile = IsRausch ? @"\\capture.mp4" : @"\\temp.avi";
            try { File.Delete(_sTempPath + tempFile); }
			catch {}
			_lbStatus.Text = "Ready";
			Active = false;
		}
		private void cbCaptureSave_Click(object sender, EventArgs e)
		{
           
            SaveCaptureToHeader();
        }
		
		/// <summary>
		/// Acts only while _bNewCapture is true. It passes the temp file to VidChange with the
		/// placeholder flag false, and grabs are blocked while the subscribers run. _bNewCapture
		/// and the group are left as they are.
		/// </summary>
		public void SaveCaptureToHeader()
        {
            if (_bNewCapture)
            {
                CapCapable(false);

                string tempFile = IsRausch ? @"\\capture.mp4" : @"\\temp.avi";
                try
                {
                    _saveTimer.Enabled = false;
                    cbCaptureSave.BackColor = cbRecord.BackColor;

                    // Any exception from a VidChange subscriber is caught here and reported as a
                    // lost recording. The finally block still resets the status and re-enables
                    // Record.
                    VidChange(_sTempPath + tempFile, false);
                    CapCapable(true);
                }
                catch
                {
                    MessageBox.Show("An error occured saving the captured video.  \n The captured video is lost.");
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
		/// The same as SaveCaptureToHeader except that VidChange gets true, for a new placeholder.
		/// </summary>
		private void saveToPlaceholderToolStripMenuItem_Click(object sender, EventArgs e)
		{
            if (_bNewCapture)
            {
                CapCapable(false);

                string tempFile = IsRausch ? @"\\capture.mp4" : @"\\temp.avi";
                try
                {
                    _saveTimer.Enabled = false;
                    cbCaptureSave.BackColor = cbRecord.BackColor;

                    VidChange(_sTempPath + tempFile, true);
                    CapCapable(true);
                }
                catch
                {
                    MessageBox.Show("An error occured saving the captured video.  \n The captured video is lost.");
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
        /// Shared by the capture menu's Settings item and the Options button, so both open the
        /// device settings.
        /// </summary>
        private void mnuItemSettings_Click(object sender, EventArgs e)
		{
            if (_capture != null)
			{
				try
				{
                    _capture.ShowSettings(true);
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message);
                }
			}
		}
        /// <summary>
        /// _capture.Paused decides the direction. When paused, the device resumes and
        /// RecordContinue is raised. Otherwise the buttons are disabled around the Pause call, the
        /// label reads "Continue", and RecordPause is raised.
        /// </summary>
        private void cbPause_Click(object sender, EventArgs e)
		{
            // Pause operation
            if (_capture.Paused)
            {
                _capture.Pause();
                cbPause.Text = "Pause";
                CapCapable(true);
                RecordContinue?.Invoke();
            }
            else
            {
                CapCapable(false);
                cbPause.Enabled = false;
                cbRecord.Enabled = false;
                cbPause.Text = "Continue";
                _lbStatus.Text = "Pausing";
                // Record and Pause are disabled for the length of this call so neither can be
                // pressed again while the device pauses.
                _capture.Pause();
                cbRecord.Enabled = true;
                cbPause.Enabled = true;
                CapCapable(true);
                RecordPause?.Invoke();
            }
        }

        #endregion

        #region other events
        /// <summary>
        /// Runs on every change of the frame box, whether from the user, the timers or code. Past
        /// the end it stops the player. Otherwise, on a stopped or paused player with a known
        /// duration, it seeks to the frame and updates the time text and trackbar. For example, at
        /// 25 fps frame 50 seeks to 2.0 s and shows "00:00:02".
        /// </summary>
        private void nudFrame_ValueChanged(object sender, EventArgs e)
        {
            // This event is fired by the NumericUpDown control on the form. When
            // the value has changed, seek the filter to that frame.

            // end of media
            if (_nudFrame.Value > MaxFrames - 1)
            {
                // movie finished - stuck on last frame - adjust the controls so user can load next
                if (_video.Duration.TotalSeconds != 0)
                {
                    // The end bound is MaxFrames - 1. With MaxFrames 100, a value of 100 pins to
                    // 100 and stops. Assigning the same value raises no new ValueChanged.
                    _nudFrame.Value = MaxFrames;
                    _video.Stop();
                    _nudFrame.Enabled = true;
                    Active = false;
                    cbExportVideo.Enabled = true;
                    cbDeleteVideo.Enabled = true;
                }
            }
            
            if(_video != null)
            {
                if (!_video.Playing)
                {
                    // seek the video to the correct position
                    if (_video.Duration.TotalSeconds > 0)
                    {
                        // Position in seconds is the frame divided by the published rate. The
                        // integer MaxFrames is not used here.
                        _video.SetPosition((double)_nudFrame.Value / _video.PublishedFrameRate );
                        // Each time part is zero-padded to two digits. For example, 1 h 5 min 9 s
                        // becomes "01:05:09". Hours of 100 or more stay three digits.
                        string hrs = _video.Position.Hours.ToString();
                        if (hrs.Length == 1)
                            hrs = "0" + hrs;
                        string min = _video.Position.Minutes.ToString();
                        if (min.Length == 1)
                            min = "0" + min;
                        string sec = _video.Position.Seconds.ToString();
                        if (sec.Length == 1)
                            sec = "0" + sec;
                        _tbDuration.Text = hrs + ":" + min + ":" + sec;
                        // The trackbar is not moved while the user is dragging it, or while it is
                        // disabled because the length is unknown.
                        if (!_trackLock)
                        {
                            if (_ctbVid.Enabled)
                                _ctbVid.Value = (int)_video.Position.TotalMilliseconds;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns the time text of the tab on show: the file position on tab 0, the recording time
        /// on tab 1 with "0:00:00" when it is empty, and "0:00:00" for every other tab.
        /// </summary>
        public string GetMediaPosition()
        {
            if (_tabVidContext.SelectedIndex == 0)
            {
                return _tbDuration.Text;
            }
            else if (_tabVidContext.SelectedIndex == 1)
            {
                if (_txtDuration.Text == "") return "0:00:00";
                return _txtDuration.Text;
            }
            return "0:00:00";
        }
		
		/// <summary>
		/// Copies the loaded file to a name the user picks, overwriting it if it exists. The dialog
		/// starts in the last save folder with the current file name. Failures show only their
		/// message.
		/// </summary>
		private void cbExportVideo_Click(object sender, EventArgs e)
		{
			// user has asked for the current clip to be saved

			// make sure we have something
			if (_sActiveVideo != null)
			{
				SaveFileDialog SaveVidClipDlg = new SaveFileDialog();
                try
                {
                    // Verify that the user wants to save the file.
                    SaveVidClipDlg.DefaultExt = "*.*";
                    SaveVidClipDlg.Filter = "Video Files (*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv)|*.avi;*.mpg;*.mpeg;*.mp4;*.mpg4;*.asf;*.wmv|All files (*.*)|*.*";
                    SaveVidClipDlg.InitialDirectory = _lastVideoSavePath;
                    SaveVidClipDlg.FileName = Path.GetFileName(_sActiveVideo);
                    if (SaveVidClipDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // copy the temp file to the extracted file
                        File.Copy(_sActiveVideo, SaveVidClipDlg.FileName, true);
                        _lastVideoSavePath = Path.GetDirectoryName(SaveVidClipDlg.FileName);
                        VideoPathChanged?.Invoke(SaveVidClipDlg.FileName);

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }                
			}
		}

		/// <summary>
		/// After the VidDelete subscribers return, an empty _sActiveVideo, as VideoDelete leaves
		/// it, turns grabs off.
		/// </summary>
		private void cbDeleteVideo_Click(object sender, EventArgs e)
		{
			// send an event to perform the actions we want
			VidDelete();
			if ( _sActiveVideo == "" )
				CapCapable(false);
        }
        private void cbCaptureExport_Click(object sender, EventArgs e)
        {
            ExportCapture();
        }
        /// <summary>
        /// Acts only while _bNewCapture is true. It copies the temp recording to the chosen path,
        /// overwriting it if it exists, and stops the Save blink even if the copy fails.
        /// _bNewCapture stays set, so Save can still be used afterwards.
        /// </summary>
        public void ExportCapture()
        {
            if (_bNewCapture)
            {
                SaveFileDialog SaveVidClipDlg = new SaveFileDialog();

                try
                {
                    // Verify that the user wants to save the file.
                    SaveVidClipDlg.DefaultExt = "*.avi";
                    SaveVidClipDlg.Filter = "Avi Video File |*.avi";
                    SaveVidClipDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    SaveVidClipDlg.FileName = "Capture.avi";
                    if (SaveVidClipDlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // copy the temp file to the extracted file
                        if (_bNewCapture)
                        {
                            string tempFile = IsRausch ? @"\\capture.mp4" : @"\\temp.avi";
                            try
                            {
                                File.Copy(_sTempPath + tempFile, SaveVidClipDlg.FileName, true);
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

        #endregion

        #region track events
        /// <summary>
        /// A change of more than 4000 ms from the last value counts as a jump and seeks the file
        /// player, unless the mouse is held on the bar. For example, going from 10000 to 25000
        /// seeks to 25.0 s and moves the frame box to the player's current frame. Smaller changes
        /// only record the value. Any exception is swallowed.
        /// </summary>
        private void ctbVid_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // sanity check
                if ( Math.Abs( _ctbVid.Value - _nTrackPrevious) > 4000 )
                {
                    // major shift .. seek this instead
                    if ( ! _trackLock )
                    {
                        // seek
                        _video.SetPosition((double)_ctbVid.Value / 1000 );
                        // Assigning the frame box raises nudFrame_ValueChanged, so a frame past the
                        // box's Maximum is not assigned.
                        decimal nFramePos = Convert.ToDecimal(_video.CurrentPublishedFrame );
                        if (nFramePos < _nudFrame.Maximum)
                        {
                            _nudFrame.Value = _nudFrame.Value = nFramePos;
                        }
                    }
                }
                // Recorded on every change, so the next jump is measured from the latest value.
                _nTrackPrevious = _ctbVid.Value ;
            }
            catch
            { }
        }
        /// <summary>
        /// The lock is set only when a file player exists, so mouse actions do nothing before a
        /// player is built.
        /// </summary>
        private void ctbVid_MouseDown(object sender, MouseEventArgs e)
        {
            if ( _video != null)
                _trackLock = true;
        }
        private void ctbVid_MouseUp(object sender, MouseEventArgs e)
        {
            if (_video != null)
                _trackLock = false;
        }

        #endregion

        /// <summary>
        /// Each 1000 ms tick flips the Save button between white and the Export button's colour.
        /// </summary>
        private void saveTimer_Tick(object sender, EventArgs e)
        {
            if (cbCaptureSave.BackColor != Color.White)
                cbCaptureSave.BackColor = Color.White;
            else cbCaptureSave.BackColor = cbCaptureExport.BackColor;
        }

        /// <summary>
        /// Only a ready non-Rausch device is asked to repaint the preview panel.
        /// </summary>
        private void pnlCapturePreview_Paint(object sender, PaintEventArgs e)
        {
            if (_capture != null)
            {
                if (!IsRausch)
                {
                    if (_capture.IsReady())
                    {
                        _capture.RepaintVideo();
                    }
                }
            }
        }

        /// <summary>
        /// Off the UI thread it reruns itself there through Invoke and returns its result. On any
        /// load failure the controls fall back and it returns false.
        /// </summary>
        private bool InitVid(string sVidPath)
        {
            if (this.InvokeRequired)
            {
                return (bool)this.Invoke(new Func<bool>(() => InitVid(sVidPath)));
            }
            else
            {
                // init for either the media path or the simple temp capture
                _nTrackPrevious = 0;
                try
                {
                    string sDur = null;

                    // VLC Takes the filepath not as a URI, so no need to "fix" the backslashes
                    try
                    {
                        // The second argument is false on every call to PlayFile here.
                        _video.PlayFile(sVidPath, false);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        // The rethrow sends control to the outer catch, which sets the controls to
                        // their failed-load state.
                        throw;
                    }

                    // A duration of zero makes the details line read "Duration(unknown)".
                    if (_video.Duration.TotalSeconds > 0)
                    {
                        string hrs = _video.Duration.Hours.ToString();
                        if (hrs.Length == 1)
                            hrs = "0" + hrs;
                        string min = _video.Duration.Minutes.ToString();
                        if (min.Length == 1)
                            min = "0" + min;
                        string sec = _video.Duration.Seconds.ToString();
                        if (sec.Length == 1)
                            sec = "0" + sec;
                        sDur = hrs + ":" + min + ":" + sec;
                    }
                    else sDur = "unknown";
                    // The details line shows duration, published fps, frame size and decoder. For
                    // example: "Duration(00:01:00) FPS[25] 720x576 " followed by the decoder name.
                    _tbVideoDetails.Text = "Duration(" + sDur + ") FPS[" + _video.PublishedFrameRate.ToString() + "] " + _video.FrameWidth.ToString() + "x" + _video.FrameHeight.ToString() + " " + _video.Decoder;
                    // Set only once PlayFile and the details have succeeded, so a failed load
                    // leaves it null from the catch.
                    _sActiveVideo = sVidPath; // the current active video

                    // enable navigation
                    if (MaxFrames > 0)
                    {
                        // Maximum is set before Value so that 1 is in range. The assignment raises
                        // nudFrame_ValueChanged, which seeks to frame 1 if the player is not
                        // playing. For example, 25 fps over 60 s gives a maximum of 1500 and a
                        // trackbar of 60000 ms.
                        _nudFrame.Maximum = MaxFrames;
                        _nudFrame.Value = 1;
                        _nudFrame.Enabled = true;
                        _ctbVid.Maximum = (int)_video.Duration.TotalMilliseconds;
                        _ctbVid.Enabled = true;
                    }
                    else
                    {
                        // With an unknown frame count, Value drops to Minimum before the large
                        // Maximum is set, and frame and track navigation are disabled.
                        _nudFrame.Value = _nudFrame.Minimum;
                        _nudFrame.Maximum = 9999999;
                        _nudFrame.Enabled = false;
                        _ctbVid.Maximum = 1;
                        _ctbVid.Enabled = false;
                    }
                    cbDeleteVideo.Enabled = true ;
                    cbExportVideo.Enabled = true;
                    cbOpenVideo.Enabled = true;
                    CapCapable(true);
                    cbVideoPlay.Enabled = true;
                    cbVideoPause.Enabled = true;
                    cbVideoStop.Enabled = true;
                    Active = false;
                }
                catch
                {
                    // An existing file that fails to load is "Unsupported File" and can still be
                    // deleted. A missing path is "No Video File".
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
                    CapCapable(false);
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
        /// Builds and wires the capture object only on the first call. Every later call just
        /// reports IsReady. If StartPreview throws, _capture is already assigned, so later calls
        /// skip construction too.
        /// </summary>
        private bool SetVideoFirst()
        {
            // set the capture to video capture
            if (_capture == null)
            {
                // set to the capture screen

                try
                {
                    // IsRausch is read only here and in RestartCapture. Changing it later has no
                    // effect until the capture object is rebuilt.
                    _capture = IsRausch ? (IVmr9Capture)new RauschCapture(_pnlCapturePreview, this.Handle) 
                        : new Vmr9Capture(_pnlCapturePreview, this.Handle);

                    if (!IsRausch)
                        _capture.LogUpdate += _capture_LogUpdate;

                    // make this class aware of the captured frame
                    _capture.CaptureComplete += new Vmr9Capture.BitmapCaptureReady(capture_CaptureComplete);
                    _capture.MediaRecording += new Vmr9Capture.PlayerStateDelegate(capture_MediaRecording);
                    _capture.Offline += new Vmr9Capture.PlayerStateDelegate(capture_Offline);
                    _capture.Stopping += new Vmr9Capture.PlayerStateDelegate(capture_Stopping);
                    _capture.Ready += new Vmr9Capture.PlayerStateDelegate(capture_Ready);
                    _capture.AnalogSourceLoaded += _capture_AnalogSourceLoaded;
                    _capture.AnalogSourceUnloaded += _capture_AnalogSourceUnloaded ;


                    // Preview must start before IsReady is asked, because readiness decides
                    // whether Record is enabled.
                    _capture.StartPreview();

                    // determine state of capture class
                    if (_capture.IsReady())
                    {
                        // enable when ready
                        cbRecord.Enabled = true;
                        _lbStatus.ForeColor = Color.Black;
                        _lbStatus.Text = "Ready";
                        CapCapable(true);

                    }
                    else
                    {
                        Active = false;
                        _captureTmr.Enabled = false;
                        cbRecord.Enabled = false;
                        CapCapable(false);
                        _lbStatus.ForeColor = Color.DarkRed;
                        _lbStatus.Text = "No Device";
                    }

                    // signal completed init
                    return _capture.IsReady();
                }
                catch (DeviceNotReadyException)
                {
                    // pass up to the user
                    cbRecord.Enabled = false;
                    _lbStatus.ForeColor = Color.DarkRed;
                    _lbStatus.Text = "No Device";
                    return false;
                }
                catch (Exception ex)
                {
                    cbRecord.Enabled = false;
                    _lbStatus.ForeColor = Color.DarkRed;
                    _lbStatus.Text = "Device Error";

                    MessageBox.Show(ex.Message);
                    return false;
                }
            }
            return _capture.IsReady();
        }

        /// <summary>
        /// The capture raises this when an analog source goes away, and the format menu is greyed
        /// out.
        /// </summary>
        private void _capture_AnalogSourceUnloaded()
        {
            _mnuAnalogFormat.Enabled = false;
        }
        /// <summary>
        /// Rebuilds the Analog Format menu with one item for each AnalogVideoStandard enum value.
        /// The item whose name equals the device's current format is checked.
        /// </summary>
        private void _capture_AnalogSourceLoaded()
        {
            // populate this menu in response to a request from the capture device 
            _ = _capture.CompatibleAnalogFormats;
            _mnuAnalogFormat.MenuItems.Clear();
            DirectShowLib.AnalogVideoStandard setFormat = _capture.AnalogFormat;
            foreach (DirectShowLib.AnalogVideoStandard f in Enum.GetValues(typeof(DirectShowLib.AnalogVideoStandard)).Cast<DirectShowLib.AnalogVideoStandard>())
            {
                _mnuAnalogFormat.MenuItems.Add(new MenuItem(f.ToString(), new EventHandler(AnalogFormat_Click)));
                if (f.ToString() == setFormat.ToString())
                {
                    _mnuAnalogFormat.MenuItems[_mnuAnalogFormat.MenuItems.Count - 1].Checked = true;
                }
            }
            _mnuAnalogFormat.Enabled = true;
        }
        /// <summary>
        /// The menu text came from the enum's ToString, so Enum.Parse turns it back into the value.
        /// The device is then read back, the check marks follow its effective format, and a warning
        /// is shown if that format differs from the one requested.
        /// </summary>
        private void AnalogFormat_Click(object sender, EventArgs e)
        {
            MenuItem mnu = (MenuItem)sender;
            DirectShowLib.AnalogVideoStandard selectedFormat = (DirectShowLib.AnalogVideoStandard)Enum.Parse(typeof(DirectShowLib.AnalogVideoStandard), mnu.Text);
            _capture.AnalogFormat = selectedFormat;

            // get the resulting format
            DirectShowLib.AnalogVideoStandard effectiveFormat = _capture.AnalogFormat;

            // update menu chceks
            foreach (MenuItem m in _mnuAnalogFormat.MenuItems)
            {
                if (m.Text != effectiveFormat.ToString()) 
                    m.Checked = false;
                else m.Checked = true;

            }
            if (effectiveFormat != selectedFormat)
                MessageBox.Show("The capture device was instructed to update the format, however the device has not indicated the requested change.  Note that this could be an indication that the capture hardware has auto detected the best format.  The current format indicated by the capture driver is " + effectiveFormat.ToString(), "Result Not Known");
        }
            /// <summary>
            /// Does nothing unless the file player is playing. If the current frame passes the
            /// frame box Maximum while MaxFrames is known, it clicks Stop and pins the frame box to
            /// Maximum. Otherwise it copies the frame, the trackbar position in ms and the
            /// zero-padded time from the player. For example, with Maximum 1500, frame 1501 stops
            /// playback.
            /// </summary>
            private void UpdateVideoDisplay()
		{
			// sets the datetimepicker and numericupdown displays
			// used by the timer events
            if(_video != null)
            {
                if (_video.Playing)
                {
                    // test to see if at end of playback.  The filter stops and resets at the end and so
                    // this needs to be a little crafty
                    if (_video.CurrentPublishedFrame > _nudFrame.Maximum && MaxFrames != 0)
                    {
                        // emulate stop being clicked
                        cbVideoStop.PerformClick();
                        _nudFrame.Value = _nudFrame.Maximum;
                        _ctbVid.Value = 1;
                        return;
                    }
                    // While the user drags the trackbar, neither the frame box nor the bar is
                    // moved, but the time text still updates.
                    if (!_trackLock)
                    {
                        _nudFrame.Value = Convert.ToDecimal(_video.CurrentPublishedFrame);
                        if (MaxFrames != 0)
                        {
                            // With an unknown length the trackbar stays disabled, at maximum 1,
                            // and is not moved.
                            _ctbVid.Value = (int)_video.Position.TotalMilliseconds;
                        }
                    }
                    string hrs = _video.Position.Hours.ToString();
                    if (hrs.Length == 1)
                        hrs = "0" + hrs;
                    string min = _video.Position.Minutes.ToString();
                    if (min.Length == 1)
                        min = "0" + min;
                    string sec = _video.Position.Seconds.ToString();
                    if (sec.Length == 1)
                        sec = "0" + sec;
                    _tbDuration.Text = hrs + ":" + min + ":" + sec;
                }
            }
		}
		/// <summary>
		/// Blinks the status over 16 ticks of 100 ms. Counts 0 to 9 show "Recording" in red or
		/// "Paused" in blue for 1.0 s, and counts 10 to 15 blank it for 0.6 s. The recording time
		/// updates only while not paused.
		/// </summary>
		private void UpdateCaptureDisplay()
		{
            if (_nBlinkCount == 16)
                _nBlinkCount = 0;
            if (!_capture.Paused)
            {
                string hrs = _capture.Position.Hours.ToString();
                if (hrs.Length == 1)
                    hrs = "0" + hrs;
                string min = _capture.Position.Minutes.ToString();
                if (min.Length == 1)
                    min = "0" + min;
                string sec = _capture.Position.Seconds.ToString();
                if (sec.Length == 1)
                    sec = "0" + sec;
                _txtDuration.Text = hrs + ":" + min + ":" + sec;
                if (_nBlinkCount < 10)
                {
                    _lbStatus.ForeColor = Color.Red;
                    _lbStatus.Text = "Recording";
                }
                else _lbStatus.Text = "";
            }
            else
            {
                if (_nBlinkCount < 10)
                {
                    _lbStatus.ForeColor = Color.Blue;
                    _lbStatus.Text = "Paused";
                }
                else _lbStatus.Text = "";
            }
			_nBlinkCount ++;
		}
		

		#region Auto Generated Code
		/// <summary>
		/// Holds the designer-made timers, menus and tooltip that Dispose releases. The four timers
		/// built by hand are not in it.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripMenuItem _saveToPlaceholderToolStripMenuItem;
        private System.Windows.Forms.Button cbPause;
        /// <summary>
        /// The Text of this button, "Record" or "Stop", is the capture recording state that the tab
        /// handler and GetMediaPosition rely on.
        /// </summary>
        private System.Windows.Forms.Button cbRecord;
        private System.Windows.Forms.Panel _pnlCapturePreview;
        private System.Windows.Forms.ContextMenu _captureMenu;
        private System.Windows.Forms.MenuItem _mnuItemSettings;
        private System.Windows.Forms.MenuItem _mnuRefresh;
        private System.Windows.Forms.MenuItem _menuItem1;
        private System.Windows.Forms.MenuItem _mnuItemCapAspectDefault;
        private System.Windows.Forms.MenuItem _mnuItmCapAspectWide;
        private System.Windows.Forms.MenuItem _menuItem2;
        private System.Windows.Forms.MenuItem _mnuAnalogFormat;
        private System.Windows.Forms.TextBox _txtDuration;
        private System.Windows.Forms.TabPage _tabPageStream;
        private System.Windows.Forms.Button _butStopStream;
        private System.Windows.Forms.Button _butOpenStream;
        private System.Windows.Forms.Label _lblStatus;
        private System.Windows.Forms.Label _lblStreamControl;
        /// <summary>
        /// The Text of this button, "Record" or "Stop", is the stream recording state that the tab
        /// handler checks.
        /// </summary>
        private System.Windows.Forms.Button _buttonRecordStream;
        private System.Windows.Forms.GroupBox _gbStreamRecording;
        private System.Windows.Forms.Button cbStreamExport;
        private wyDay.Controls.SplitButton _spSaveStreamrecording;
        private System.Windows.Forms.ContextMenuStrip _subMenuStream;
        private System.Windows.Forms.ToolStripMenuItem _toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _toolStripStreamPlaceholder;
        private System.Windows.Forms.Button cbStreamDiscard;
        /// <summary>
        /// Interval 1000 ms. It runs from capture stop until save, export or discard turns it off.
        /// </summary>
        private System.Windows.Forms.Timer _saveTimer;
        private System.Windows.Forms.ToolStripMenuItem _saveToActiveHeaderToolStripMenuItem;
        /// <summary>
        /// Its tab order gives the indices 0 Video, 1 Live, 2 Stream, 3 Enlarge that every branch
        /// in this class uses.
        /// </summary>
        private System.Windows.Forms.TabControl _tabVidContext;
        private System.Windows.Forms.TabPage _tabVideo;
        private System.Windows.Forms.Button cbVideoReverse;
        private System.Windows.Forms.Button cbVideoForward;
        private System.Windows.Forms.TextBox _tbVideoDetails;
        private System.Windows.Forms.Button cbVideoPause;
        private System.Windows.Forms.Panel _pnlVideo;
        private System.Windows.Forms.ContextMenuStrip _videoMenu;
        private System.Windows.Forms.ToolStripMenuItem _aspectRatioToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _defaultToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _wideToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _videoSourceSettingsToolStripMenuItem;
        private System.Windows.Forms.TextBox _tbDuration;
        private System.Windows.Forms.Button cbDeleteVideo;
        private wyDay.Controls.SplitButton cbExportVideo;
        private wyDay.Controls.SplitButton cbOpenVideo;
        private System.Windows.Forms.ContextMenuStrip _subMenuOpen;
        private System.Windows.Forms.ToolStripMenuItem _saveToActiveHeaderToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _saveToPlaceholderToolStripMenuItem1;
        private System.Windows.Forms.Button cbVideoPlay;
        private System.Windows.Forms.Button cbVideoStop;
        /// <summary>
        /// The range is in milliseconds of the loaded file. InitVid sets the Maximum from the
        /// duration.
        /// </summary>
        private GradientControls.ColorTrackBar _ctbVid;
        private System.Windows.Forms.TabPage _tabCapture;
        private System.Windows.Forms.Label _lbStatus;
        private System.Windows.Forms.ContextMenuStrip _subMenuSave;
        private System.Windows.Forms.ImageList _imageList1;
        /// <summary>
        /// Its Maximum is replaced by MaxFrames, or by 9999999, each time a file loads.
        /// </summary>
        private System.Windows.Forms.NumericUpDown _nudFrame;
        private System.Windows.Forms.Label _label1;
        private System.Windows.Forms.TabPage _tabDetach;
        private System.Windows.Forms.Button button1;
        /// <summary>
        /// Enabled means a finished capture recording is waiting for save, export or discard.
        /// capture_Ready keeps Record disabled while this is so.
        /// </summary>
        private System.Windows.Forms.GroupBox _gbCurrentRecording;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button cbCaptureExport;
        private wyDay.Controls.SplitButton cbCaptureSave;
        private System.Windows.Forms.Button cbDiscardCapture;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Panel _pnlStream;

        /// <summary>
        /// Creates every child control, lays out the four tabs in the order Video, Live, Stream,
        /// Enlarge, and wires all the click, paint, resize and tab-change handlers that this class
        /// relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LargeVideo));
            this._saveToPlaceholderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._pnlCapturePreview = new System.Windows.Forms.Panel();
            this._captureMenu = new System.Windows.Forms.ContextMenu();
            this._mnuItemSettings = new System.Windows.Forms.MenuItem();
            this._mnuRefresh = new System.Windows.Forms.MenuItem();
            this._menuItem1 = new System.Windows.Forms.MenuItem();
            this._mnuItemCapAspectDefault = new System.Windows.Forms.MenuItem();
            this._mnuItmCapAspectWide = new System.Windows.Forms.MenuItem();
            this._menuItem2 = new System.Windows.Forms.MenuItem();
            this._mnuAnalogFormat = new System.Windows.Forms.MenuItem();
            this._txtDuration = new System.Windows.Forms.TextBox();
            this._tabPageStream = new System.Windows.Forms.TabPage();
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
            this._saveTimer = new System.Windows.Forms.Timer(this.components);
            this._saveToActiveHeaderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._tabVidContext = new System.Windows.Forms.TabControl();
            this._tabVideo = new System.Windows.Forms.TabPage();
            this.button1 = new System.Windows.Forms.Button();
            this._nudFrame = new System.Windows.Forms.NumericUpDown();
            this._label1 = new System.Windows.Forms.Label();
            this.cbVideoReverse = new System.Windows.Forms.Button();
            this.cbVideoForward = new System.Windows.Forms.Button();
            this._tbVideoDetails = new System.Windows.Forms.TextBox();
            this.cbVideoPause = new System.Windows.Forms.Button();
            this._pnlVideo = new System.Windows.Forms.Panel();
            this._videoMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._aspectRatioToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._defaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._wideToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._videoSourceSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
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
            this.button2 = new System.Windows.Forms.Button();
            this._gbCurrentRecording = new System.Windows.Forms.GroupBox();
            this.cbCaptureExport = new System.Windows.Forms.Button();
            this.cbCaptureSave = new wyDay.Controls.SplitButton();
            this._subMenuSave = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cbDiscardCapture = new System.Windows.Forms.Button();
            this._lbStatus = new System.Windows.Forms.Label();
            this.cbPause = new System.Windows.Forms.Button();
            this.cbRecord = new System.Windows.Forms.Button();
            this._tabDetach = new System.Windows.Forms.TabPage();
            this._imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this._pnlStream = new System.Windows.Forms.Panel();
            this._tabPageStream.SuspendLayout();
            this._gbStreamRecording.SuspendLayout();
            this._subMenuStream.SuspendLayout();
            this._tabVidContext.SuspendLayout();
            this._tabVideo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._nudFrame)).BeginInit();
            this._videoMenu.SuspendLayout();
            this._subMenuOpen.SuspendLayout();
            this._tabCapture.SuspendLayout();
            this._gbCurrentRecording.SuspendLayout();
            this._subMenuSave.SuspendLayout();
            this.SuspendLayout();
            // 
            // _saveToPlaceholderToolStripMenuItem
            // 
            this._saveToPlaceholderToolStripMenuItem.Name = "_saveToPlaceholderToolStripMenuItem";
            this._saveToPlaceholderToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this._saveToPlaceholderToolStripMenuItem.Text = "Save to Placeholder";
            this._saveToPlaceholderToolStripMenuItem.Click += new System.EventHandler(this.saveToPlaceholderToolStripMenuItem_Click);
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
            this._pnlCapturePreview.Size = new System.Drawing.Size(338, 242);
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
            this._mnuAnalogFormat});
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
            // _txtDuration
            // 
            this._txtDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._txtDuration.Location = new System.Drawing.Point(213, 277);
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
            this._tabPageStream.Size = new System.Drawing.Size(479, 342);
            this._tabPageStream.TabIndex = 3;
            this._tabPageStream.Text = "Stream";
            this._tabPageStream.UseVisualStyleBackColor = true;
            // 
            // _butStopStream
            // 
            this._butStopStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._butStopStream.Enabled = false;
            this._butStopStream.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._butStopStream.Location = new System.Drawing.Point(136, 274);
            this._butStopStream.Name = "_butStopStream";
            this._butStopStream.Size = new System.Drawing.Size(114, 45);
            this._butStopStream.TabIndex = 30;
            this._butStopStream.Text = "Stop Stream";
            this._butStopStream.UseVisualStyleBackColor = true;
            this._butStopStream.Click += new System.EventHandler(this.butStopStream_Click);
            // 
            // _butOpenStream
            // 
            this._butOpenStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._butOpenStream.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this._butOpenStream.Location = new System.Drawing.Point(9, 274);
            this._butOpenStream.Name = "_butOpenStream";
            this._butOpenStream.Size = new System.Drawing.Size(114, 45);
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
            this._lblStreamControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._lblStreamControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lblStreamControl.Location = new System.Drawing.Point(366, 224);
            this._lblStreamControl.Name = "_lblStreamControl";
            this._lblStreamControl.Size = new System.Drawing.Size(92, 21);
            this._lblStreamControl.TabIndex = 25;
            this._lblStreamControl.Text = "Ready";
            // 
            // _buttonRecordStream
            // 
            this._buttonRecordStream.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._buttonRecordStream.Enabled = false;
            this._buttonRecordStream.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._buttonRecordStream.Location = new System.Drawing.Point(264, 274);
            this._buttonRecordStream.Name = "_buttonRecordStream";
            this._buttonRecordStream.Size = new System.Drawing.Size(114, 45);
            this._buttonRecordStream.TabIndex = 21;
            this._buttonRecordStream.Text = "Record";
            this._buttonRecordStream.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._buttonRecordStream.Click += new System.EventHandler(this.buttonRecordStream_Click);
            // 
            // _gbStreamRecording
            // 
            this._gbStreamRecording.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._gbStreamRecording.Controls.Add(this.cbStreamExport);
            this._gbStreamRecording.Controls.Add(this._spSaveStreamrecording);
            this._gbStreamRecording.Controls.Add(this.cbStreamDiscard);
            this._gbStreamRecording.Enabled = false;
            this._gbStreamRecording.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._gbStreamRecording.Location = new System.Drawing.Point(362, 6);
            this._gbStreamRecording.Name = "_gbStreamRecording";
            this._gbStreamRecording.Size = new System.Drawing.Size(108, 154);
            this._gbStreamRecording.TabIndex = 24;
            this._gbStreamRecording.TabStop = false;
            this._gbStreamRecording.Text = "Current Recording";
            // 
            // cbStreamExport
            // 
            this.cbStreamExport.Image = ((System.Drawing.Image)(resources.GetObject("cbStreamExport.Image")));
            this.cbStreamExport.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbStreamExport.Location = new System.Drawing.Point(10, 96);
            this.cbStreamExport.Name = "cbStreamExport";
            this.cbStreamExport.Size = new System.Drawing.Size(94, 36);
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
            this._spSaveStreamrecording.Size = new System.Drawing.Size(94, 36);
            this._spSaveStreamrecording.SplitMenuStrip = this._subMenuStream;
            this._spSaveStreamrecording.TabIndex = 3;
            this._spSaveStreamrecording.Text = "&Save";
            this._spSaveStreamrecording.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._spSaveStreamrecording.Click += new System.EventHandler(this.spSaveStreamrecording_Click);
            // 
            // _subMenuStream
            // 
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
            this.cbStreamDiscard.Location = new System.Drawing.Point(10, 54);
            this.cbStreamDiscard.Name = "cbStreamDiscard";
            this.cbStreamDiscard.Size = new System.Drawing.Size(94, 36);
            this.cbStreamDiscard.TabIndex = 4;
            this.cbStreamDiscard.Text = "&Discard";
            this.cbStreamDiscard.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbStreamDiscard.Click += new System.EventHandler(this.cbStreamDiscard_Click);
            // 
            // _saveTimer
            // 
            this._saveTimer.Interval = 1000;
            this._saveTimer.Tick += new System.EventHandler(this.saveTimer_Tick);
            // 
            // _saveToActiveHeaderToolStripMenuItem
            // 
            this._saveToActiveHeaderToolStripMenuItem.Name = "_saveToActiveHeaderToolStripMenuItem";
            this._saveToActiveHeaderToolStripMenuItem.Size = new System.Drawing.Size(189, 22);
            this._saveToActiveHeaderToolStripMenuItem.Text = "Save to Active Header";
            this._saveToActiveHeaderToolStripMenuItem.Click += new System.EventHandler(this.cbCaptureSave_Click);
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
            this._tabVidContext.Controls.Add(this._tabDetach);
            this._tabVidContext.ImageList = this._imageList1;
            this._tabVidContext.Location = new System.Drawing.Point(0, 2);
            this._tabVidContext.Multiline = true;
            this._tabVidContext.Name = "_tabVidContext";
            this._tabVidContext.SelectedIndex = 0;
            this._tabVidContext.Size = new System.Drawing.Size(487, 372);
            this._tabVidContext.TabIndex = 4;
            this._tabVidContext.SelectedIndexChanged += new System.EventHandler(this.tabVidContext_SelectedIndexChanged);
            this._tabVidContext.Deselected += new System.Windows.Forms.TabControlEventHandler(this.tabVidContext_Deselected);
            // 
            // _tabVideo
            // 
            this._tabVideo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._tabVideo.Controls.Add(this.button1);
            this._tabVideo.Controls.Add(this._nudFrame);
            this._tabVideo.Controls.Add(this._label1);
            this._tabVideo.Controls.Add(this.cbVideoReverse);
            this._tabVideo.Controls.Add(this.cbVideoForward);
            this._tabVideo.Controls.Add(this._tbVideoDetails);
            this._tabVideo.Controls.Add(this.cbVideoPause);
            this._tabVideo.Controls.Add(this._pnlVideo);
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
            this._tabVideo.Size = new System.Drawing.Size(479, 342);
            this._tabVideo.TabIndex = 0;
            this._tabVideo.Text = "Video";
            this._tabVideo.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button1.Location = new System.Drawing.Point(373, 124);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(96, 31);
            this.button1.TabIndex = 31;
            this.button1.Text = "&Source";
            this.button1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button1.Click += new System.EventHandler(this.videoSourceSettingsToolStripMenuItem_Click);
            // 
            // _nudFrame
            // 
            this._nudFrame.AllowDrop = true;
            this._nudFrame.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._nudFrame.Enabled = false;
            this._nudFrame.ImeMode = System.Windows.Forms.ImeMode.Off;
            this._nudFrame.Location = new System.Drawing.Point(368, 182);
            this._nudFrame.Maximum = new decimal(new int[] {
            -727379969,
            232,
            0,
            0});
            this._nudFrame.Name = "_nudFrame";
            this._nudFrame.Size = new System.Drawing.Size(104, 20);
            this._nudFrame.TabIndex = 29;
            this._nudFrame.ThousandsSeparator = true;
            this._nudFrame.ValueChanged += new System.EventHandler(this.nudFrame_ValueChanged);
            // 
            // _label1
            // 
            this._label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._label1.Location = new System.Drawing.Point(380, 160);
            this._label1.Name = "_label1";
            this._label1.Size = new System.Drawing.Size(38, 16);
            this._label1.TabIndex = 30;
            this._label1.Text = "Frame";
            // 
            // cbVideoReverse
            // 
            this.cbVideoReverse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoReverse.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoReverse.BackgroundImage")));
            this.cbVideoReverse.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoReverse.Location = new System.Drawing.Point(187, 245);
            this.cbVideoReverse.Name = "cbVideoReverse";
            this.cbVideoReverse.Size = new System.Drawing.Size(84, 56);
            this.cbVideoReverse.TabIndex = 28;
            this.cbVideoReverse.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbVideoReverse_MouseDown);
            this.cbVideoReverse.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cbVideoReverse_MouseUp);
            // 
            // cbVideoForward
            // 
            this.cbVideoForward.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoForward.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoForward.BackgroundImage")));
            this.cbVideoForward.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoForward.Location = new System.Drawing.Point(365, 245);
            this.cbVideoForward.Name = "cbVideoForward";
            this.cbVideoForward.Size = new System.Drawing.Size(84, 56);
            this.cbVideoForward.TabIndex = 27;
            this.cbVideoForward.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cbVideoForward_MouseDown);
            this.cbVideoForward.MouseUp += new System.Windows.Forms.MouseEventHandler(this.cbVideoForward_MouseUp);
            // 
            // _tbVideoDetails
            // 
            this._tbVideoDetails.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._tbVideoDetails.Font = new System.Drawing.Font("Lucida Console", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbVideoDetails.Location = new System.Drawing.Point(61, 321);
            this._tbVideoDetails.Name = "_tbVideoDetails";
            this._tbVideoDetails.ReadOnly = true;
            this._tbVideoDetails.Size = new System.Drawing.Size(324, 16);
            this._tbVideoDetails.TabIndex = 26;
            this._tbVideoDetails.TabStop = false;
            this._tbVideoDetails.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // cbVideoPause
            // 
            this.cbVideoPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoPause.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoPause.BackgroundImage")));
            this.cbVideoPause.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoPause.Location = new System.Drawing.Point(276, 245);
            this.cbVideoPause.Name = "cbVideoPause";
            this.cbVideoPause.Size = new System.Drawing.Size(84, 56);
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
            this._pnlVideo.Size = new System.Drawing.Size(356, 231);
            this._pnlVideo.TabIndex = 21;
            this._pnlVideo.SizeChanged += new System.EventHandler(this.pnlVideo_SizeChanged);
            this._pnlVideo.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlVideo_Paint);
            // 
            // _videoMenu
            // 
            this._videoMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._aspectRatioToolStripMenuItem,
            this._videoSourceSettingsToolStripMenuItem});
            this._videoMenu.Name = "_videoMenu";
            this._videoMenu.Size = new System.Drawing.Size(189, 48);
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
            // _tbDuration
            // 
            this._tbDuration.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._tbDuration.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._tbDuration.Location = new System.Drawing.Point(370, 211);
            this._tbDuration.Name = "_tbDuration";
            this._tbDuration.ReadOnly = true;
            this._tbDuration.Size = new System.Drawing.Size(96, 26);
            this._tbDuration.TabIndex = 18;
            this._tbDuration.TabStop = false;
            // 
            // cbDeleteVideo
            // 
            this.cbDeleteVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbDeleteVideo.Enabled = false;
            this.cbDeleteVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbDeleteVideo.Image")));
            this.cbDeleteVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDeleteVideo.Location = new System.Drawing.Point(373, 86);
            this.cbDeleteVideo.Name = "cbDeleteVideo";
            this.cbDeleteVideo.Size = new System.Drawing.Size(96, 31);
            this.cbDeleteVideo.TabIndex = 4;
            this.cbDeleteVideo.Text = "&Delete";
            this.cbDeleteVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbDeleteVideo.Click += new System.EventHandler(this.cbDeleteVideo_Click);
            // 
            // cbExportVideo
            // 
            this.cbExportVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbExportVideo.AutoSize = true;
            this.cbExportVideo.Enabled = false;
            this.cbExportVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbExportVideo.Image")));
            this.cbExportVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbExportVideo.Location = new System.Drawing.Point(373, 48);
            this.cbExportVideo.Name = "cbExportVideo";
            this.cbExportVideo.Size = new System.Drawing.Size(96, 31);
            this.cbExportVideo.TabIndex = 3;
            this.cbExportVideo.Text = "&Export";
            this.cbExportVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbExportVideo.Click += new System.EventHandler(this.cbExportVideo_Click);
            // 
            // cbOpenVideo
            // 
            this.cbOpenVideo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbOpenVideo.AutoSize = true;
            this.cbOpenVideo.ContextMenuStrip = this._subMenuOpen;
            this.cbOpenVideo.Image = ((System.Drawing.Image)(resources.GetObject("cbOpenVideo.Image")));
            this.cbOpenVideo.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbOpenVideo.Location = new System.Drawing.Point(372, 10);
            this.cbOpenVideo.Name = "cbOpenVideo";
            this.cbOpenVideo.Size = new System.Drawing.Size(96, 31);
            this.cbOpenVideo.SplitMenuStrip = this._subMenuOpen;
            this.cbOpenVideo.TabIndex = 2;
            this.cbOpenVideo.Text = "&Open";
            this.cbOpenVideo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbOpenVideo.Click += new System.EventHandler(this.cbOpenVideo_Click);
            // 
            // _subMenuOpen
            // 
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
            this.cbVideoPlay.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoPlay.Location = new System.Drawing.Point(9, 245);
            this.cbVideoPlay.Name = "cbVideoPlay";
            this.cbVideoPlay.Size = new System.Drawing.Size(84, 56);
            this.cbVideoPlay.TabIndex = 4;
            this.cbVideoPlay.Click += new System.EventHandler(this.cbVideoPlay_Click);
            // 
            // cbVideoStop
            // 
            this.cbVideoStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbVideoStop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cbVideoStop.BackgroundImage")));
            this.cbVideoStop.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.cbVideoStop.Location = new System.Drawing.Point(98, 245);
            this.cbVideoStop.Name = "cbVideoStop";
            this.cbVideoStop.Size = new System.Drawing.Size(84, 56);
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
            this._ctbVid.Location = new System.Drawing.Point(8, 307);
            this._ctbVid.Maximum = 100;
            this._ctbVid.MaximumValueSide = GradientControls.Poles.Right;
            this._ctbVid.Minimum = 0;
            this._ctbVid.Name = "_ctbVid";
            this._ctbVid.Size = new System.Drawing.Size(457, 8);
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
            this._tabCapture.Controls.Add(this.button2);
            this._tabCapture.Controls.Add(this._gbCurrentRecording);
            this._tabCapture.Controls.Add(this._lbStatus);
            this._tabCapture.Controls.Add(this._pnlCapturePreview);
            this._tabCapture.Controls.Add(this._txtDuration);
            this._tabCapture.Controls.Add(this.cbPause);
            this._tabCapture.Controls.Add(this.cbRecord);
            this._tabCapture.ImageIndex = 0;
            this._tabCapture.Location = new System.Drawing.Point(4, 26);
            this._tabCapture.Name = "_tabCapture";
            this._tabCapture.Size = new System.Drawing.Size(479, 342);
            this._tabCapture.TabIndex = 1;
            this._tabCapture.Text = "Live";
            this._tabCapture.UseVisualStyleBackColor = true;
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button2.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.button2.Location = new System.Drawing.Point(362, 199);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(93, 42);
            this.button2.TabIndex = 6;
            this.button2.Text = "&Options";
            this.button2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.button2.Click += new System.EventHandler(this.mnuItemSettings_Click);
            // 
            // _gbCurrentRecording
            // 
            this._gbCurrentRecording.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._gbCurrentRecording.Controls.Add(this.cbCaptureExport);
            this._gbCurrentRecording.Controls.Add(this.cbCaptureSave);
            this._gbCurrentRecording.Controls.Add(this.cbDiscardCapture);
            this._gbCurrentRecording.Enabled = false;
            this._gbCurrentRecording.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this._gbCurrentRecording.Location = new System.Drawing.Point(354, 9);
            this._gbCurrentRecording.Name = "_gbCurrentRecording";
            this._gbCurrentRecording.Size = new System.Drawing.Size(116, 168);
            this._gbCurrentRecording.TabIndex = 18;
            this._gbCurrentRecording.TabStop = false;
            this._gbCurrentRecording.Text = "Current Recording";
            // 
            // cbCaptureExport
            // 
            this.cbCaptureExport.Image = ((System.Drawing.Image)(resources.GetObject("cbCaptureExport.Image")));
            this.cbCaptureExport.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCaptureExport.Location = new System.Drawing.Point(9, 116);
            this.cbCaptureExport.Name = "cbCaptureExport";
            this.cbCaptureExport.Size = new System.Drawing.Size(93, 42);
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
            this.cbCaptureSave.Size = new System.Drawing.Size(93, 42);
            this.cbCaptureSave.SplitMenuStrip = this._subMenuSave;
            this.cbCaptureSave.TabIndex = 3;
            this.cbCaptureSave.Text = "&Save";
            this.cbCaptureSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbCaptureSave.Click += new System.EventHandler(this.cbCaptureSave_Click);
            // 
            // _subMenuSave
            // 
            this._subMenuSave.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._saveToActiveHeaderToolStripMenuItem,
            this._saveToPlaceholderToolStripMenuItem});
            this._subMenuSave.Name = "_subMenuSave";
            this._subMenuSave.Size = new System.Drawing.Size(190, 48);
            // 
            // cbDiscardCapture
            // 
            this.cbDiscardCapture.Image = ((System.Drawing.Image)(resources.GetObject("cbDiscardCapture.Image")));
            this.cbDiscardCapture.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbDiscardCapture.Location = new System.Drawing.Point(8, 64);
            this.cbDiscardCapture.Name = "cbDiscardCapture";
            this.cbDiscardCapture.Size = new System.Drawing.Size(93, 42);
            this.cbDiscardCapture.TabIndex = 4;
            this.cbDiscardCapture.Text = "&Discard";
            this.cbDiscardCapture.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbDiscardCapture.Click += new System.EventHandler(this.cbDiscardCapture_Click);
            // 
            // _lbStatus
            // 
            this._lbStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._lbStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._lbStatus.Location = new System.Drawing.Point(209, 258);
            this._lbStatus.Name = "_lbStatus";
            this._lbStatus.Size = new System.Drawing.Size(72, 16);
            this._lbStatus.TabIndex = 19;
            this._lbStatus.Text = "Ready";
            // 
            // cbPause
            // 
            this.cbPause.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbPause.Enabled = false;
            this.cbPause.Image = ((System.Drawing.Image)(resources.GetObject("cbPause.Image")));
            this.cbPause.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbPause.Location = new System.Drawing.Point(111, 257);
            this.cbPause.Name = "cbPause";
            this.cbPause.Size = new System.Drawing.Size(92, 40);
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
            this.cbRecord.Location = new System.Drawing.Point(8, 257);
            this.cbRecord.Name = "cbRecord";
            this.cbRecord.Size = new System.Drawing.Size(97, 40);
            this.cbRecord.TabIndex = 1;
            this.cbRecord.Text = "Record";
            this.cbRecord.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cbRecord.Click += new System.EventHandler(this.cbRecord_Click);
            // 
            // _tabDetach
            // 
            this._tabDetach.ImageIndex = 3;
            this._tabDetach.Location = new System.Drawing.Point(4, 26);
            this._tabDetach.Name = "_tabDetach";
            this._tabDetach.Size = new System.Drawing.Size(479, 342);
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
            // _pnlStream
            // 
            this._pnlStream.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._pnlStream.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this._pnlStream.ContextMenuStrip = this._videoMenu;
            this._pnlStream.Location = new System.Drawing.Point(4, 2);
            this._pnlStream.Name = "_pnlStream";
            this._pnlStream.Size = new System.Drawing.Size(356, 231);
            this._pnlStream.TabIndex = 31;
            // 
            // LargeVideo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._tabVidContext);
            this.Name = "LargeVideo";
            this.Size = new System.Drawing.Size(488, 374);
            this._tabPageStream.ResumeLayout(false);
            this._gbStreamRecording.ResumeLayout(false);
            this._gbStreamRecording.PerformLayout();
            this._subMenuStream.ResumeLayout(false);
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
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// On the Open split button, "Save to Active Header" opens a file without a placeholder.
        /// </summary>
        private void saveToActiveHeaderToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            OpenVideo(false);
        }

        /// <summary>
        /// "Save to Placeholder" opens a file and asks VidChange subscribers to create a
        /// placeholder for it.
        /// </summary>
        private void saveToPlaceholderToolStripMenuItem1_Click_1(object sender, EventArgs e)
        {
            OpenVideo(true);
        }

        /// <summary>
        /// Changes the file player's aspect mode and moves the check mark. The stream panel shares
        /// this menu, but only _video is switched.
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
        /// Needs a built capture object. The Live tab builds it when first shown.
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

        private void pnlCapturePreview_SizeChanged(object sender, EventArgs e)
        {
            // notify the capture class that the user has resized the window
            // this can apply to window style changes as well - double click on the video to go full screen, etc
            // this function also instructs the capture class to reset the video window so that when toggling
            // between capture and video, the position of the video window is corect
            // this will call OnPaint and repaint the video
            if ( _capture != null )
                _capture.UpdateVideoWindowSize();
        }

        /// <summary>
        /// Resizing the player's window is skipped when no file is loaded, that is when
        /// _sActiveVideo is null or empty.
        /// </summary>
        private void pnlVideo_SizeChanged(object sender, EventArgs e)
        {
            if (_video != null)
            {
                if (_sActiveVideo != null && _sActiveVideo != "")
                {
                    _video.UpdateVideoWindowSize();
                }
            }
        }

		/// <summary>
		/// Reports whether the Enlarge tab is present. Setting it adds or removes that page. A
		/// re-added page goes at the end, which keeps it at index 3.
		/// </summary>
		public bool DetachEnabled
		{
			get { return _tabVidContext.TabPages.Contains(_tabDetach);}
			set 
			{
				if ( value )
				{
					if ( ! _tabVidContext.TabPages.Contains(_tabDetach) )
						_tabVidContext.TabPages.Add(_tabDetach);
				}
				else
				{
					if ( _tabVidContext.TabPages.Contains(_tabDetach) )
						_tabVidContext.TabPages.Remove(_tabDetach);
				}
			}
		}
		/// <summary>
		/// Disposes any current capture object and builds a fresh one with the capture, recording,
		/// offline, stopping and ready handlers. CapCapable is raised only when the Live tab shows.
		/// It returns false only when construction or the readiness check throws.
		/// </summary>
		public bool RestartCapture()
		{
			if ( _capture != null )
			{
				_capture.Dispose();	
				_capture = null;
				Active = false;
			}
			try
			{
				// This clears the file tab's time text, not the capture time.
				_tbDuration.Text = "";
                _capture = IsRausch ? (IVmr9Capture)new RauschCapture(_pnlCapturePreview, this.Handle) 
                : new Vmr9Capture(_pnlCapturePreview, this.Handle);

                // make this class aware of the captured frame
                _capture.CaptureComplete += new Vmr9Capture.BitmapCaptureReady(this.capture_CaptureComplete);
				_capture.MediaRecording += new Vmr9Capture.PlayerStateDelegate(this.capture_MediaRecording);
				_capture.Offline += new Vmr9Capture.PlayerStateDelegate(this.capture_Offline);
				_capture.Stopping += new Vmr9Capture.PlayerStateDelegate(this.capture_Stopping);
				_capture.Ready += new Vmr9Capture.PlayerStateDelegate(this.capture_Ready);

                // determine state of capture class
                if (_capture.IsReady())
				{
					// enable when ready
					cbRecord.Enabled = true;
					_lbStatus.ForeColor = Color.Black;
					_lbStatus.Text = "Ready";
					if ( _tabVidContext.SelectedIndex == 1 )
						CapCapable?.Invoke(true);
				}
				else
				{
					Active = false;
					_captureTmr.Enabled = false;
					cbRecord.Enabled = false;
					if ( _tabVidContext.SelectedIndex == 1 )
						CapCapable?.Invoke(false);
				}
			}
			catch (Exception ex)
			{
				cbRecord.Enabled = false;
				_lbStatus.ForeColor = Color.DarkRed;
				_lbStatus.Text = "No Device";
				CapCapable?.Invoke(false);
				MessageBox.Show(ex.Message);
				return false;
			}
			return true;
        }
       
        #region Public Functions
        /// <summary>
        /// Public entry for loading a file. InitVid marshals to the UI thread and handles failure
        /// itself, so its result is not needed here.
        /// </summary>
        public void ChangeVid(string sVideoPath)
		{
			// change the video being viewed
            InitVid(sVideoPath);
		}

		/// <summary>
		/// The file is released first so the player no longer holds it, then deleted, with delete
		/// errors ignored. _sActiveVideo becomes "" and grabs are turned off. It returns false only
		/// if releasing or updating the controls throws.
		/// </summary>
		public bool VideoDelete()
		{

			// delete the contents of the video by first stopping the video and releasing
            try
            {
                if (_video != null)
                    _video.ReleaseFile();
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
                CapCapable(false);
                return true;
            }
            catch { return false; }
			
		}

		/// <summary>
		/// Like VideoDelete but the file is kept on disk. Open is disabled too, and CapCapable is
		/// not raised.
		/// </summary>
		public bool VideoRelease()
		{

            try
            {
                // delete the contents of the video by first stopping the video and releasing
                if (_video != null)
                    _video.ReleaseFile();
                _nudFrame.Enabled = false;
                Active = false;
                _sActiveVideo = "";
                cbDeleteVideo.Enabled = false;
                cbExportVideo.Enabled = false;
                cbVideoPlay.Enabled = false;
                cbVideoStop.Enabled = false;
                cbVideoPause.Enabled = false;
                _tbVideoDetails.Text = "No Video File";
                cbOpenVideo.Enabled = false;
                return true;
            }
            catch { return false; }
		}

		/// <summary>
		/// Undoes CaptureRest. It enables the control, both panels, the Video tab and Record, and
		/// sets Open from the argument.
		/// </summary>
		public void VideoControlsReady(bool enabled)
		{
            Enabled = true;
            _pnlVideo.Enabled = true;
            cbRecord.Enabled = true;
            _pnlCapturePreview.Enabled = true;
            _tabVideo.Enabled = true;
            cbOpenVideo.Enabled = enabled;
        }
        
		/// <summary>
		/// Starts a grab on the player for the tab on show. The bitmap is not returned here; it
		/// arrives through that player's CaptureComplete handler. Tab 3 does nothing.
		/// </summary>
		public void CaptureImage(int nFrame, ref int nCapFrame)
		{
			// used to trigger the image to be captured by the Vmr9 class
			
			if ( _tabVidContext.SelectedIndex == 0 )
			{
				_video.CaptureFrame(false);
			}
			else if (_tabVidContext.SelectedIndex == 1)
			{
				_capture.CaptureFrame() ; 			
			}
			else if (_tabVidContext.SelectedIndex == 2)
			{
				// triggers CaptureComplete with the correct frame numbners
				_stream.CaptureFrame(false);
            }

		}

		/// <summary>
		/// Releases the device without disposing it, and grabs are reported as impossible.
		/// </summary>
		public void CaptureRelease()
		{
            if (_capture != null)
            {
                _capture.Release();
                CapCapable?.Invoke(false);
            }
		}

        public void VlcRelease()
        { 
        }
        #endregion

        /// <summary>
        /// Opens the video help page in the default browser. A Win32Exception with the one error
        /// code tested shows a no-browser message. Any other Win32Exception is dropped silently,
        /// and other exceptions show their message.
        /// </summary>
        private void videoHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // open the help guide for video

            string url = "http://help.example/instructions/video-instructions/";
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                if (noBrowser.ErrorCode == -2147467259)
                    MessageBox.Show("You seem to have no default browser.  Please check your browser settings.");
            }
            catch (Exception other)
            {
                MessageBox.Show(other.Message);
            }
        }

		// track the tab indexes with an event
        private void tabVidContext_Deselected(object sender, TabControlEventArgs e)
        {
            // save the last selected tab
            _lastActiveTab = e.TabPageIndex;
        }
        /// <summary>
        /// Paints a tab header with its page's back colour and blue text. The text is moved up 2 px
        /// when the state equals Selected and down 1 px otherwise.
        /// </summary>
        private void tabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            TabPage tabPage = _tabVidContext.TabPages[e.Index];
            e.Graphics.FillRectangle(new SolidBrush(tabPage.BackColor), e.Bounds);
            Rectangle paddedBounds = e.Bounds;
            int yOffset = (e.State == DrawItemState.Selected) ? -2 : 1;
            paddedBounds.Offset(1, yOffset);
            TextRenderer.DrawText(e.Graphics, tabPage.Text, this.Font, paddedBounds, Color.DodgerBlue);
        }
        /// <summary>
        /// The dialog is modal. Only OK starts the network stream, and the source is then kept for
        /// the status label and the history that _stream_Playing writes.
        /// </summary>
        private void butOpenStream_Click(object sender, EventArgs e)
        {
            FrmStreamOpen f = new FrmStreamOpen();
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                // user has asked for the network source to be opened
                ((VLCPlayer)_stream).PlayNetworkStream(f.Source);
                _streamSource = f.Source;
            }
            f.Dispose();
        }

        /// <summary>
        /// "Record" deletes the old stream temp file and starts recording the playing stream into
        /// it. "Stop" ends the recording and disables Open and Record until the recording is saved,
        /// exported or discarded.
        /// </summary>
        private void buttonRecordStream_Click(object sender, EventArgs e)
        {
            if (_buttonRecordStream.Text == "Record")
            {
				// start the recording process
				try
					{
                    File.Delete(_sTempPath + @"\\temp.mp4");
                }
				catch {}

				try
					{
						// Recording needs a stream that is already playing.
						if (!_stream.Playing)
						{
							MessageBox.Show("Please open a video stream.");
							return;
						}

                        ((VLCPlayer)_stream).RecordStreamStart(_sTempPath + @"\\temp.mp4",250);

                        // While this stays true, the stream save, export and placeholder actions
                        // act, and _stream_Playing keeps Record disabled.
                        _bNewStreamCapture = true;
						CapCapable?.Invoke(false);
						_gbStreamRecording.Enabled = false;
                        _buttonRecordStream.Text = "Stop";
						Active = true;
						CapCapable?.Invoke(true);
						_lblStreamControl.Text = "Recording";
					}
					catch (Exception ex)
					{
                        // A failed start also stops the stream and puts the buttons back to their
                        // idle state.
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
                // stop the capture, close the graph and finalise
                ((VLCPlayer)_stream).RecordStreamStop();

                // Each of cbStreamDiscard_Click, cbStreamExport_Click, spSaveStreamrecording_Click
                // and toolStripStreamPlaceholder_Click re-enables these two buttons.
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

				catch (Exception ex)
				{
					// On failure the stream recording is discarded, which deletes its temp file.
					cbStreamDiscard.PerformClick();
					MessageBox.Show(ex.Message);
					Active = false;
					CapCapable?.Invoke(false);
                }
            }
		}

        /// <summary>
        /// Deletes the stream temp recording and re-enables Open and Record for a new one.
        /// </summary>
        private void cbStreamDiscard_Click(object sender, EventArgs e)
        {
			_bNewStreamCapture = false;
			_gbStreamRecording.Enabled = false;
			_buttonRecordStream.Enabled = true;
			_butOpenStream.Enabled = true;
			try { File.Delete(_sTempPath + @"\\temp.mp4"); }
			catch { }
			Active = false;
		}
		/// <summary>
		/// Copies the stream recording to a chosen .mp4, overwriting it if it exists. The finally
		/// block clears _bNewStreamCapture and restores the buttons even if the copy failed, so the
		/// recording can be exported only once.
		/// </summary>
		private void cbStreamExport_Click(object sender, EventArgs e)
		{
			if (_bNewStreamCapture)
			{
				SaveFileDialog SaveVidClipDlg = new SaveFileDialog();

				try
				{
					// Verify that the user wants to save the file.
					SaveVidClipDlg.DefaultExt = "*.mp4";
					SaveVidClipDlg.Filter = "Mpeg 4 Video File |*.mp4";
					SaveVidClipDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
					SaveVidClipDlg.FileName = "Capture.mp4";
					if (SaveVidClipDlg.ShowDialog(this) == DialogResult.OK)
					{
						// copy the temp file to the extracted file
						if (_bNewStreamCapture)
						{
							try
							{
								File.Copy(_sTempPath + @"\temp.mp4", SaveVidClipDlg.FileName, true);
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
        /// Passes the stream recording to VidChange with the placeholder flag false. The finally
        /// block clears _bNewStreamCapture whatever the outcome, so it can be saved once.
        /// </summary>
        private void spSaveStreamrecording_Click(object sender, EventArgs e)
        {
			// save the stream video to the header
			if (_bNewStreamCapture)
			{
				CapCapable(false);

				try
				{
					VidChange(_sTempPath + @"\temp.mp4", false);
					CapCapable(true);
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
				}
			}
			Active = false;
		}

        /// <summary>
        /// Same as spSaveStreamrecording_Click but asks for a new placeholder. Here VidChange is
        /// null-checked.
        /// </summary>
        private void toolStripStreamPlaceholder_Click(object sender, EventArgs e)
        {
			// save the strem video to a new header
			if (_bNewStreamCapture)
			{
				CapCapable(false);

				try
				{
					VidChange?.Invoke(_sTempPath + @"\temp.mp4", true);
					CapCapable(true);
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
				}
			}
			Active = false;
		}

		/// <summary>
		/// Stopping is refused while StreamRecording is true, so a recording can only end through
		/// the Record/Stop button.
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
		/// Every 100 ms while a button is held and the file plays, this steps with SeekEx(2) or
		/// SeekEx(-2). The frame box follows only while the frame is within its Maximum.
		/// </summary>
		private void seekTimer_Tick(object sender, EventArgs e)
        {
            if (_video.Playing)
            {
                // fast forward or rewind
                if (_seekForward)
                    _video.SeekEx(2);
                else
                    _video.SeekEx(-2);

                // update the frame displays
                decimal nFramePos = Convert.ToDecimal(_video.CurrentPublishedFrame);
                if (nFramePos <= _nudFrame.Maximum)
                    _nudFrame.Value = nFramePos;
                
            }
        }

        /// <summary>
        /// For the "FFMPEG" decoder, holding the button plays at rate 2 instead of stepping with
        /// the seek timer.
        /// </summary>
        private void cbVideoForward_MouseDown(object sender, MouseEventArgs e)
        {
            // if ffmpeg, use its play speed functionality
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(2);
                return;
            }
            _seekForward = true;
            _seekTimer.Start();
        }

        /// <summary>
        /// For the "FFMPEG" decoder, reverse uses rate -2. Other decoders step backwards with the
        /// seek timer.
        /// </summary>
        private void cbVideoReverse_MouseDown(object sender, MouseEventArgs e)
        {
            if (_video.Decoder == "FFMPEG")
            {
                _video.SetPlaybackrate(-2);
                return;
            }
            _seekForward = false;
            _seekTimer.Start();
        }

        /// <summary>
        /// Resets the rate to 1 for "FFMPEG". Stopping the seek timer is harmless when it was not
        /// running.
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
        /// Reruns on the UI thread if needed. After OK the current player is stopped, disposed if
        /// a replacement is built, and the loaded file is then reloaded.
        /// </summary>
        private void videoSourceSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(() => {
                    videoSourceSettingsToolStripMenuItem_Click(sender, e);
                    return;
                }));
                return;
            }
            FrmVideoSource frm = new FrmVideoSource();
            frm.ShowDialog();
            if (DialogResult.OK == frm.DialogResult)
            {
                // release and back to blank
                // if Source is VLC a Vmr9Player is disposed of in prep for the VLCPlayer instance
                // vice-versa for other sources; a VLCPlayer kept for VLC is not disposed
                _video.Stop();

                // The exact type test means only a Vmr9Player is swapped out when VLC is chosen.
                if (velteDor.Properties.Settings.Default.preferedSource == "VLC" && _video.GetType() == typeof(Vmr9Player))
                {
                    _video.Dispose();
                    _video = new VLCPlayer(_pnlVideo);
                    ((VLCPlayer)_video).AttachContextMenu(_videoMenu);
                    _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
                    _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
                    _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
                    _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
                    _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);
                }
                else if ( velteDor.Properties.Settings.Default.preferedSource != "VLC")
                {
                    // Any non-VLC choice builds a new Vmr9Player, even over an existing one, so
                    // the new source string reaches its constructor.
                    _video.Dispose();
                    _video = new Vmr9Player(_pnlVideo, Handle, velteDor.Properties.Settings.Default.preferedSource);
                    _video.LogUpdate += new Vmr9Player.LogLogUpdate(_video_LogUpdate);
                    _video.UpdateUserSourcePref = velteDor.Properties.Settings.Default.preferedSource;
                    _video.CaptureComplete += new Vmr9Player.BitmapCaptureReady(_video_CaptureComplete);
                    _video.Ready += new Vmr9Player.PlayerStateDelegate(_video_Ready);
                    _video.Offline += new Vmr9Player.PlayerStateDelegate(_video_Offline);
                    _video.MediaPlaying += new Vmr9Player.PlayerStateDelegate(_video_MediaPlaying);
                    _video.Stopping += new Vmr9Player.PlayerStateDelegate(_video_Stopping);
                }
                else
                {
                    // A VLCPlayer that stays in place only gets the updated preference.
                    _video.UpdateUserSourcePref = velteDor.Properties.Settings.Default.preferedSource;
                }

                // After any swap the display is refreshed and the same path is loaded again
                // through InitVid into the current player.
                UpdateVideoDisplay();
                InitVid(_sActiveVideo);
            }
        }


        private void cbVideoForward_Click(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Draws text on the live capture. It does nothing until the capture object exists, and the
        /// last argument to the capture is always false.
        /// </summary>
        public void OverlayText(int id, string text, raldaZo.VideoOverlayHelper.Alignment align = raldaZo.VideoOverlayHelper.Alignment.AlignLeft, raldaZo.VideoOverlayHelper.FontStyle style = raldaZo.VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24,
            Color? textColor = null, int posX = 0, int posY = 0, string font = "Arial Black", bool textBorder = false)
        {
            _capture?.OverlayText(id,text,align,style,fontSize,textColor,posX,posY,font,textBorder,false);
        }

        public void HideText(int id)
        { _capture?.HideText(id); }

        public void ShowText(int id)
        { _capture?.ShowText(id); }
        /// <summary>
        /// Forwards an image overlay to the capture. It does nothing while there is no capture
        /// object.
        /// </summary>
        public void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null)
        { _capture?.OverlayImage(id,imageFile,posX,posY,alpha,size); }

        public void HideImage(int id)
        { _capture?.HideImage(id); }

        public void ShowImage(int id)
        { _capture?.ShowImage(id); }
        /// <summary>
        /// Returns 0 until the capture object exists, and the device frame height after that.
        /// </summary>
        public int CaptureHeight()
        {
            if (_capture == null) return 0;
            return _capture.FrameHeight;
        }
        public int CaptureWidth()
        {
            if (_capture == null)
                return 0;
            return _capture.FrameWidth;
        }
        /// <summary>
        /// Forwards to the capture and does nothing when none exists.
        /// </summary>
        public void ReleaseImage(int id)
        { _capture?.ReleaseImage(id); }
    }
}
