/*
 * Plays local video files and network streams with LibVLC inside a WinForms panel supplied by the
 * caller, behind the IVmr9Player interface. The constructor docks a VideoView and a transparent
 * panel (which carries the context menu) into that panel. PlayFile and PlayNetworkStream set
 * _isMediaLoading and start an asynchronous load. A semaphore lets only one load run at a time.
 * While the flag is set, controls return at once and state properties give defaults; other calls
 * take _mediaPlayerLock. Snapshots go through a temp folder and come back as CaptureComplete
 * events, and a second LibVLC instance re-opens the current source to record it to a file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LibVLCSharp.Shared;
using LibVLCSharp.WinForms;
using selrabex.raldaZo;

namespace SELRABEX.raldaZo
{
    /// <summary>
    /// Shared state is guarded two ways: _mediaPlayerLock for short synchronous calls on the
    /// player, and _mediaPlayerSemaphore to serialise whole loads, which span awaits where a lock
    /// cannot be held.
    /// </summary>
    public class VLCPlayer : IVmr9Player
    {
        /// <summary>
        /// Each VLCPlayer has its own LibVLC instance, since LibVLC reports a snapshot to every
        /// player of an instance and each player would raise CaptureComplete for it.
        /// </summary>
        private LibVLC _libVLC;
        /// <summary>
        /// The playback player, created once in the constructor; each load only replaces its Media,
        /// so event subscriptions made there stay in place.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        private VideoView _videoView;
        private Panel _overlayPanel;
        private TransparentPanel _hostPanel;
        /// <summary>
        /// A VLCPlayer subfolder of the system temp path; CaptureFrame writes snapshots here and
        /// the SnapshotTaken handler deletes each one after reading it.
        /// </summary>
        private string _sTempPath;
        /// <summary>
        /// Reset to 0 at the start of each load and overwritten by GetAverageFrameRate whenever the
        /// first video track reports a nonzero denominator; otherwise the last value is kept.
        /// </summary>
        private float _lastKnownFrameRate;
        /// <summary>
        /// Set before a load task starts and cleared in its finally unless another load is queued;
        /// while set, Play, Pause, Stop and the seeks do nothing, Playing and Paused read false,
        /// Stopped reads true, and CurrentFrame and the position read 0.
        /// </summary>
        private bool _isMediaLoading;
        private bool _isCueing; // the load's Play before its Pause is not the user's Play
        private bool _isStreamRecording; // Added to track stream recording state

        #region Recording Members
        /// <summary>
        /// Used only by RecordStreamStart and RecordStreamStop, so recording never changes what the
        /// playback player shows.
        /// </summary>
        private LibVLC _recordingLibVLC;
        private MediaPlayer _recordingMediaPlayer;
        /// <summary>
        /// Gates RecordStreamStop, so a stop without a successful start does nothing.
        /// </summary>
        private bool _isRecording = false;

        #endregion

        public event Vmr9Player.BitmapCaptureReady CaptureComplete;

        public event Vmr9Player.PlayerStateDelegate MediaPlaying;

        public event Vmr9Player.PlayerStateDelegate Offline;

        public event Vmr9Player.PlayerStateDelegate Pausing;

        public event Vmr9Player.PlayerStateDelegate Ready;

        public event Vmr9Player.PlayerStateDelegate Stopping;

        public event Vmr9Player.LogLogUpdate LogUpdate;

        /// <summary>
        /// True only after parsing has finished, so it stays false during the first part of a load.
        /// </summary>
        public bool IsMediaLoaded => _mediaPlayer.Media != null && _mediaPlayer.Media.IsParsed;
        /// <summary>
        /// The value is ignored.
        /// </summary>
        public string UpdateUserSourcePref { set { } }
        /// <summary>
        /// Captures are only offered while the player is in the Playing state, so not while paused,
        /// stopped or loading.
        /// </summary>
        public bool ReadyForCapture => Playing;

        #region Invokers

        /// <summary>
        /// Each invoker copies the event to a local first, so a handler removed between the null
        /// check and the call cannot cause a null call.
        /// </summary>
        private void OnCaptureComplete(Bitmap bmp, long realFrame, long publishedFrame)
        {
            var handler = CaptureComplete;
            if (handler != null)
                handler(bmp, realFrame, publishedFrame);
        }

        private void OnMediaPlaying()
        {
            var handler = MediaPlaying;
            if (handler != null)
                handler();
        }

        private void OnOffline()
        {
            var handler = Offline;
            if (handler != null)
                handler();
        }

        private void OnPausing()
        {
            var handler = Pausing;
            if (handler != null)
                handler();
        }

        private void OnReady()
        {
            var handler = Ready;
            if (handler != null)
                handler();
        }

        private void OnStopping()
        {
            var handler = Stopping;
            if (handler != null)
                handler();
        }

        #endregion
        /// <summary>
        /// The lock and the semaphore are separate: loads hold the semaphore across awaits, while
        /// controls and properties take only the lock.
        /// </summary>
        private object _mediaPlayerLock = new object();
        private SemaphoreSlim _mediaPlayerSemaphore = new SemaphoreSlim(1, 1);

        public VLCPlayer(Panel overlayPanel)
        {
            _overlayPanel = overlayPanel;
            // The native LibVLC libraries are loaded before the first LibVLC instance is created.
            Core.Initialize();

            if (_libVLC == null)
            {
                _libVLC = new LibVLC();
            }

            _mediaPlayer = new MediaPlayer(_libVLC);
            _mediaPlayer.SnapshotTaken += _mediaPlayer_SnapshotTaken;
            // During a file load's cue, the Playing event is swallowed; a later user Play, or a
            // network stream's Play, raises MediaPlaying.
            _mediaPlayer.Playing += (sender, e) => { if (!_isCueing) OnMediaPlaying(); };

            _videoView = new VideoView
            {
                Dock = DockStyle.Fill,
                MediaPlayer = _mediaPlayer
            };

            // Create and configure the TransparentPanel
            _hostPanel = new TransparentPanel();
            // The transparent host panel is docked over the same area as the video, giving the
            // context menu a WinForms control to attach to.
            _hostPanel.BackColor = Color.Transparent;
            _hostPanel.Dock = DockStyle.Fill;

            // Add the TransparentPanel and VideoView to the provided panel
            overlayPanel.Controls.Add(_hostPanel);
            overlayPanel.Controls.Add(_videoView);

            _sTempPath = Path.Combine(Path.GetTempPath(), "VLCPlayer");
            if (!Directory.Exists(_sTempPath))
                Directory.CreateDirectory(_sTempPath);

            #region Recording Setup
            // Initialize a separate LibVLC instance and MediaPlayer for recording
            _recordingLibVLC = new LibVLC();
            // A second instance and player that re-open the source for recording on their own.
            _recordingMediaPlayer = new MediaPlayer(_recordingLibVLC);
            #endregion
        }

        /// <summary>
        /// VLC mouse input is turned off so that the video window does not handle mouse events
        /// itself, and the menu goes on the host panel instead.
        /// </summary>
        public void AttachContextMenu(ContextMenuStrip mnu)
        {
            if (_videoView == null)
                return;

            _mediaPlayer.EnableMouseInput = false;
            _hostPanel.ContextMenuStrip = mnu;
        }


        #region Media Player Controls

        public void PlayFile(string sFile, bool forceAutoConnect = false)
        {
            // The flag is set and the load runs up to its parse before this returns, so controls and
            // properties called right after this return see the load as in progress (or the new
            // media) rather than acting on the previous media.
            _isMediaLoading = true;
            // The task is discarded: PlayFile returns once the load first yields, and the caller
            // never sees a later exception or the load's outcome, except through Ready or Offline.
            _ = LoadAndPlayMedia(sFile);
        }

        /// <summary>
        /// Up to the first real await, this runs on the caller's thread. After the parse's
        /// ConfigureAwait(false) it continues on a pool thread, so Ready, Offline and the Pause run
        /// there.
        /// </summary>
        private async Task LoadAndPlayMedia(string sFile)
        {
            if (!File.Exists(sFile))
            {
                Console.WriteLine("File not found: " + sFile);
                _isMediaLoading = _mediaPlayerSemaphore.CurrentCount == 0; // still set only while another load runs
                return;
            }

            // A second PlayFile queues here until the running load releases, so two loads never
            // set Media at the same time.
            await _mediaPlayerSemaphore.WaitAsync();

            try
            {
                // The reset keeps the previous file's rate from being used for frame numbers until
                // the new tracks are read.
                _lastKnownFrameRate = 0;

                var media = new Media(_libVLC, new FileInfo(sFile).FullName);
                _mediaPlayer.Media = media;
                // The rest runs on a pool thread, not inside LibVLC's parse event, so it may wait.
                await Task.Run(() => media.Parse(MediaParseOptions.ParseNetwork).Wait()).ConfigureAwait(false);

                // A parse that fails or times out leaves IsParsed false and raises Offline; no
                // Play is issued in that case.
                if (media.IsParsed)
                {
                    OnReady();
                    _isCueing = true;
                    _mediaPlayer.Play();
                    // Play followed by Pause once the video output is up loads the file and shows
                    // a paused first frame instead of starting playback (a Pause before that finds
                    // the player still opening and does nothing); network streams skip the Pause
                    // and keep playing. LibVLC reports Playing before the video output exists, so
                    // the cue raises no MediaPlaying.
                    SpinWait.SpinUntil(() => _mediaPlayer.VoutCount > 0 || _mediaPlayer.State > VLCState.Paused, 5000);
                    _mediaPlayer.Pause();
                }
                else
                    OnOffline();
            }
            finally
            {
                _mediaPlayerSemaphore.Release();
                // The loading flag is cleared in finally, so a parse failure or exception still
                // lets Play, Pause, Seek and the state properties respond again. It stays set when
                // Release has handed the semaphore to a load that was queued behind this one.
                _isMediaLoading = _mediaPlayerSemaphore.CurrentCount == 0;
                _isCueing = false;
            }
        }

        /// <summary>
        /// The whole load runs on a pool thread, so this returns at once with the loading flag
        /// already set.
        /// </summary>
        public void PlayNetworkStream(string sURL)
        {
            _isMediaLoading = true;
            Task.Run(() => LoadAndPlayNetworkStream(sURL));
        }

        private async Task LoadAndPlayNetworkStream(string sURL)
        {
            await _mediaPlayerSemaphore.WaitAsync();

            try
            {
                _lastKnownFrameRate = 0;

                // FromLocation treats the string as an MRL (a URL), not as a file path.
                var media = new Media(_libVLC, sURL, FromType.FromLocation);
                _mediaPlayer.Media = media;
                // Task.Run unwraps the task returned by Parse, so this await lasts until parsing
                // completes.
                await Task.Run(() => media.Parse(MediaParseOptions.ParseNetwork));

                if (media.IsParsed)
                {
                    OnReady();
                    // No cue here: _isCueing is false, so this Play raises MediaPlaying when
                    // LibVLC reports Playing.
                    _mediaPlayer.Play();
                }
                else
                    OnOffline();
            }
            finally
            {
                _mediaPlayerSemaphore.Release();
                _isMediaLoading = _mediaPlayerSemaphore.CurrentCount == 0;
            }
        }
        /// <summary>
        /// The current media's MRL is re-opened on the recording player with a duplicate/std chain
        /// that writes a TS file. For example, bufferMS 250 gives the two options
        /// ":sout=#duplicate{...}" and ":sout-ts-caching=250". Nothing is recorded unless the
        /// playback player has Media.
        /// </summary>
        public void RecordStreamStart(string sFile, int bufferMS = 250)
        {
            if (_mediaPlayer == null || _mediaPlayer.Media == null)
            {
                Console.WriteLine("No media is currently playing.");
                return;
            }

            try
            {
                lock (_mediaPlayerLock)
                {
                    // Start recording the stream using the separate recording MediaPlayer
                    // LibVLC gets the full path, as in PlayFile, since it does not read '\' as a
                    // folder separator on every system.
                    string sout = $":sout=#duplicate{{dst=std{{access=file,mux=ts,dst='{new FileInfo(sFile).FullName}'}}}}";
                    if (bufferMS > 0)
                    {
                        // The caching option goes in as a second media option, split off below; a
                        // bufferMS of zero or less adds no caching option at all.
                        sout += string.Format("\n:sout-ts-caching={0}", bufferMS); // Set the desired caching value
                    }

                    // The source is opened a second time through its MRL, so the recording reads
                    // the source itself and not the decoded frames of the playback player.
                    var url = _mediaPlayer.Media.Mrl;
                    var recordingMedia = new Media(_recordingLibVLC, url, FromType.FromLocation, sout.Split('\n'));
                    _recordingMediaPlayer.Media = recordingMedia;

                    // The flags are set only after Play returns; an exception before that is
                    // logged and leaves both flags false.
                    _recordingMediaPlayer.Play();
                    _isRecording = true;
                    _isStreamRecording = true; // Set the flag to true when recording starts
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error starting stream recording: " + ex.Message);
            }
        }

        public void RecordStreamStop()
        {
            if (_isRecording)
            {
                try
                {
                    lock (_mediaPlayerLock)
                    {
                        // Stop recording the stream
                        _recordingMediaPlayer.Stop();

                        // Release the recording Media object to release the file handle
                        var url = _recordingMediaPlayer.Media.Mrl;
                        // A new Media with the same MRL but without the sout options replaces the
                        // recording one; it is not played.
                        var recordingMedia = new Media(_recordingLibVLC, url, FromType.FromLocation);
                        _recordingMediaPlayer.Media = recordingMedia;

                        _isRecording = false;
                        _isStreamRecording = false; // Set the flag to false when recording stops
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error stopping stream recording: " + ex.Message);
                }
            }
        }

        #region Player Controls Implementation

        /// <summary>
        /// SetPause(true) pauses whatever the current state is, unlike a toggle. Pausing is raised
        /// even when there is no media and the action was skipped, as long as no load is running.
        /// </summary>
        public void Pause()
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.SetPause(true));
            OnPausing();
        }

        public void Play()
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.Play());
        }

        /// <summary>
        /// As with Pause, Stopping is raised whether or not the player had media to stop.
        /// </summary>
        public void Stop()
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.Stop());
            OnStopping();
        }

        /// <summary>
        /// The action runs under the lock and only when media is set. Exceptions are written to the
        /// console and swallowed, so callers never see a failure.
        /// </summary>
        private void ExecuteMediaPlayerAction(Action action)
        {
            lock (_mediaPlayerLock)
            {
                if (_mediaPlayer != null && _mediaPlayer.Media != null)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        return;
                    }
                }
            }
        }

        #endregion

        #region Player Properties

        /// <summary>
        /// Truncated to a whole number, so 29.97 fps reads as 29.
        /// </summary>
        public long AvgFrameRate
        {
            get
            {
                return (long)GetAverageFrameRate();
            }
        }

        /// <summary>
        /// Milliseconds divided by the frame length: 2000 ms at 25 fps is 2000 / 40 = 50. With an
        /// unknown rate (0) the result is 0.
        /// </summary>
        public long CurrentFrame
        {
            get
            {
                if (_isMediaLoading) return 0;
                long nPos = GetCurrentPosition();
                float fFPS = GetAverageFrameRate();
                if (fFPS > 0)
                    return (long)(nPos / (1000f / fFPS));
                return 0;
            }
        }

        /// <summary>
        /// Always the same value as CurrentFrame.
        /// </summary>
        public long CurrentPublishedFrame
        {
            get
            {
                return CurrentFrame;
            }
        }

        public string Decoder
        {
            get { return "LibVLC"; }
        }

        public TimeSpan Duration
        {
            get
            {
                lock (_mediaPlayerLock)
                {
                    if (_mediaPlayer?.Media != null)
                    {
                        // This property blocks the caller for up to 5 seconds while the load parses,
                        // with the lock held, so other lock users wait as well. A second Parse here
                        // would make the load's own Parse fail and take the player offline.
                        SpinWait.SpinUntil(() => _mediaPlayer.Media.IsParsed, TimeSpan.FromSeconds(5)); // Wait for parsing to complete with a timeout
                        // If parsing has not finished within the wait, whatever duration LibVLC
                        // reports at that point is returned.
                        return TimeSpan.FromMilliseconds(_mediaPlayer.Media.Duration);
                    }
                    return TimeSpan.Zero;
                }
            }
        }


        /// <summary>
        /// Each of FrameHeight and FrameWidth calls GetMediaDimensions separately, so each can
        /// block for up to 5 seconds on unparsed media.
        /// </summary>
        public int FrameHeight
        {
            get { return GetMediaDimensions().Height; }
        }

        public int FrameWidth
        {
            get { return GetMediaDimensions().Width; }
        }

        /// <summary>
        /// While stopped or loading, this is zero.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                return TimeSpan.FromMilliseconds(GetCurrentPosition());
            }
        }

        public double PublishedFrameRate
        {
            get
            {
                return GetAverageFrameRate();
            }
        }

        /// <summary>
        /// Playing, Paused and Stopped share one pattern: a local copy of the player, a read of
        /// State under the lock, and any exception logged and turned into the default value.
        /// </summary>
        public bool Playing
        {
            get
            {
                if (_isMediaLoading) return false;
                var localMediaPlayer = _mediaPlayer;
                bool isPlaying = false;
                try
                {
                    lock (_mediaPlayerLock)
                    {
                        if (localMediaPlayer != null && localMediaPlayer.Media != null)
                        {
                            isPlaying = localMediaPlayer.State == VLCState.Playing;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in Playing property: " + ex.Message);
                }
                return isPlaying;
            }
        }

        public bool Paused
        {
            get
            {
                if (_isMediaLoading) return false;
                var localMediaPlayer = _mediaPlayer;
                bool isPaused = false;
                try
                {
                    lock (_mediaPlayerLock)
                    {
                        if (localMediaPlayer != null && localMediaPlayer.Media != null)
                        {
                            isPaused = localMediaPlayer.State == VLCState.Paused;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in Paused property: " + ex.Message);
                }
                return isPaused;
            }
        }

        /// <summary>
        /// The default is true, so a player that is loading or has no media reads as stopped.
        /// </summary>
        public bool Stopped
        {
            get
            {
                if (_isMediaLoading) return true;
                var localMediaPlayer = _mediaPlayer;
                bool isStopped = true;
                try
                {
                    lock (_mediaPlayerLock)
                    {
                        if (localMediaPlayer != null && localMediaPlayer.Media != null)
                        {
                            isStopped = localMediaPlayer.State == VLCState.Stopped;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in Stopped property: " + ex.Message);
                }
                return isStopped;
            }
        }

        public bool StreamRecording
        {
            get
            {
                return _isStreamRecording;
            }
        }

        /// <summary>
        /// The rate comes from the first video track only: 30000/1001 gives about 29.97. A zero
        /// denominator or no video track leaves the last known rate unchanged.
        /// </summary>
        private float GetAverageFrameRate()
        {
            lock (_mediaPlayerLock)
            {
                var localMediaPlayer = _mediaPlayer;
                if (localMediaPlayer.Media != null && localMediaPlayer.Media.Tracks.Any())
                {
                    var videoTracks = localMediaPlayer.Media.Tracks.Where(track => track.TrackType == TrackType.Video).ToList();
                    if (videoTracks.Any())
                    {
                        var videoTrack = videoTracks.First();
                        if (videoTrack.Data.Video.FrameRateDen != 0)
                        {
                            _lastKnownFrameRate = (float)videoTrack.Data.Video.FrameRateNum / (float)videoTrack.Data.Video.FrameRateDen;
                        }
                    }
                }
                return _lastKnownFrameRate;
            }
        }

        /// <summary>
        /// TryEnter with 500 ms, rather than a plain lock, means a caller stuck behind a long
        /// holder such as Duration or GetMediaDimensions gets 0 instead of blocking.
        /// </summary>
        private long GetCurrentPosition()
        {
            try
            {
                if (_isMediaLoading) return 0;
                var localMediaPlayer = _mediaPlayer;
                if (Monitor.TryEnter(_mediaPlayerLock, TimeSpan.FromMilliseconds(500)))
                {
                    try
                    {
                        // Time is reported in the Playing and Paused states; while stopped this
                        // returns 0, and so do CurrentFrame and Position.
                        if (localMediaPlayer != null && (localMediaPlayer.State == VLCState.Playing || localMediaPlayer.State == VLCState.Paused))
                        {
                            // LibVLC's Time is in milliseconds.
                            return localMediaPlayer.Time;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_mediaPlayerLock);
                    }
                }
                else
                {
                    Console.WriteLine("Timeout waiting for lock in GetCurrentPosition.");
                    return 0;
                }

                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in GetCurrentPosition: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Width and height come from the first video track. If it is not ready yet, this polls the
        /// parse every 100 ms for up to 5 seconds with the lock held. Size.Empty is returned when
        /// the media stays unparsed or reports no positive width and height.
        /// </summary>
        private Size GetMediaDimensions()
        {
            lock (_mediaPlayerLock)
            {
                if (_mediaPlayer.Media != null && _mediaPlayer.Media.IsParsed && _mediaPlayer.Media.Tracks.Any())
                {
                    var videoTracks = _mediaPlayer.Media.Tracks.Where(track => track.TrackType == TrackType.Video);
                    if (videoTracks.Any())
                    {
                        var videoTrack = videoTracks.First();
                        var width = videoTrack.Data.Video.Width;
                        var height = videoTrack.Data.Video.Height;

                        if (width > 0 && height > 0)
                        {
                            return new Size((int)width, (int)height);
                        }
                    }
                }

                // Wait for the media to finish parsing if it has not been parsed yet
                var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                try
                {
                    while (_mediaPlayer.Media != null && !_mediaPlayer.Media.IsParsed)
                    {
                        if (cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            // Timeout reached, break out of the loop
                            break;
                        }
                        Task.Delay(100).Wait();
                    }

                    // When the media was already parsed but had no usable dimensions, the loop is
                    // skipped and this check fails again, so the result is Size.Empty.
                    if (_mediaPlayer.Media != null && _mediaPlayer.Media.IsParsed && _mediaPlayer.Media.Tracks.Any())
                    {
                        var videoTracks = _mediaPlayer.Media.Tracks.Where(track => track.TrackType == TrackType.Video);
                        if (videoTracks.Any())
                        {
                            var videoTrack = videoTracks.First();
                            var width = videoTrack.Data.Video.Width;
                            var height = videoTrack.Data.Video.Height;

                            if (width > 0 && height > 0)
                            {
                                return new Size((int)width, (int)height);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception in GetMediaDimensions: " + ex.Message);
                }

                // If parsing fails or the media is still not parsed, return an empty Size
                return Size.Empty;
            }
        }
        #endregion

        #region Player Methods

        /// <summary>
        /// The result always comes back as null; the image arrives later through CaptureComplete,
        /// once LibVLC has written the snapshot. The call is marshalled to the UI thread.
        /// </summary>
        public Bitmap CaptureFrame(bool internalReturnBMP = false)
        {
            if (_videoView.InvokeRequired)
            {
                return (Bitmap)_videoView.Invoke(new Func<Bitmap>(() =>
                {
                    return CaptureFrame(internalReturnBMP);
                }));
            }

            try
            {
                lock (_mediaPlayerLock)
                {
                    var localMediaPlayer = _mediaPlayer;
                    if (localMediaPlayer != null && localMediaPlayer.Media != null)
                    {
                        // A snapshot from the first video output, at the video's own size because
                        // width and height are 0, written into the temp folder under a name LibVLC
                        // chooses.
                        _videoView.MediaPlayer.TakeSnapshot(0, _sTempPath, 0, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in CaptureFrame: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Invoke blocks the LibVLC callback thread until the UI thread has handled the snapshot.
        /// </summary>
        private void _mediaPlayer_SnapshotTaken(object sender, MediaPlayerSnapshotTakenEventArgs e)
        {
            if (_videoView.InvokeRequired)
            {
                _videoView.Invoke(new Action(() =>
                {
                    _mediaPlayer_SnapshotTaken(sender, e);
                }));
                return;
            }

            // The file bitmap is copied and then disposed, so the image handed out does not hold
            // the snapshot file open, and the file is deleted.
            using (var tempBmp = new Bitmap(e.Filename))
            {
                var bmp = new Bitmap(tempBmp);
                // The frame numbers are read when the event is handled, not when the snapshot was
                // taken. The Bitmap handed out is not disposed here.
                OnCaptureComplete(bmp, CurrentFrame, CurrentPublishedFrame);
            }
            File.Delete(e.Filename);
        }

        /// <summary>
        /// DisplayDecoderProperties and DisplayRenderProperties do nothing for this player.
        /// </summary>
        public void DisplayDecoderProperties() { }

        public void DisplayRenderProperties() { }

        /// <summary>
        /// The playback and recording players, the view and both LibVLC instances are disposed.
        /// </summary>
        public void Dispose()
        {
            // The controls come out of the caller's panel first. Each player is disposed before
            // its own LibVLC instance.
            lock (_mediaPlayerLock)
            {
                // Dispose of resources and stop playback
                _overlayPanel.Controls.Remove(_hostPanel);
                _overlayPanel.Controls.Remove(_videoView);
                _mediaPlayer?.Dispose();
                _videoView?.Dispose();
                _recordingMediaPlayer?.Dispose();
                _recordingLibVLC?.Dispose();
                _libVLC?.Dispose();
            }
        }

        /// <summary>
        /// ReleaseFile and RepaintVideo do nothing for this player.
        /// </summary>
        public void ReleaseFile() { }

        public void RepaintVideo() { }


        /// <summary>
        /// Absolute position: 1.5 seconds sets Time to 1500 ms.
        /// </summary>
        public void Seek(double seconds)
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.Time = (long)(seconds * 1000)); // Convert seconds to milliseconds
        }

        /// <summary>
        /// Relative to the current time: -2.5 moves back 2500 ms.
        /// </summary>
        public void SeekEx(double seconds)
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.Time += (long)(seconds * 1000));
        }

        /// <summary>
        /// An absolute seek to a frame number: 50 frames at 25 fps is 2 seconds, so Time becomes
        /// 2000 ms. If the rate or the video track is missing, nothing happens.
        /// </summary>
        public void SeekEx2(int frames)
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() =>
            {
                if (_mediaPlayer.Media != null && _mediaPlayer.Media.Tracks.Any())
                {
                    var videoTracks = _mediaPlayer.Media.Tracks.Where(track => track.TrackType == TrackType.Video);
                    if (videoTracks.Any())
                    {
                        var videoTrack = videoTracks.First();
                        if (videoTrack.Data.Video.FrameRateDen != 0)
                        {
                            float frameRate = (float)videoTrack.Data.Video.FrameRateNum / (float)videoTrack.Data.Video.FrameRateDen;
                            float seconds = (float)frames / frameRate;
                            _mediaPlayer.Time = (long)(seconds * 1000);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The rate is a multiplier of normal speed, so 1.0 is normal.
        /// </summary>
        public void SetPlaybackrate(double speed)
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.SetRate((float)speed));
        }

        /// <summary>
        /// Same effect as Seek.
        /// </summary>
        public void SetPosition(double seconds)
        {
            if (_isMediaLoading) return;
            ExecuteMediaPlayerAction(() => _mediaPlayer.Time = (long)(seconds * 1000));
        }

        /// <summary>
        /// Marshalled to the UI thread; true gives 16:9 and false gives 4:3. It is applied only
        /// when media is set, does not take the lock and is not blocked by a load.
        /// </summary>
        public void SwitchToWideAspect(bool letterbox)
        {
            if (_videoView.InvokeRequired)
            {
                _videoView.Invoke(new Action(() =>
                {
                    SwitchToWideAspect(letterbox);
                }));
                return;
            }

            if (_mediaPlayer != null && _mediaPlayer.Media != null)
            {
                string aspectRatio = letterbox ? "16:9" : "4:3";
                _mediaPlayer.AspectRatio = aspectRatio;
            }
        }

        /// <summary>
        /// No-op; the VideoView is docked to fill the panel.
        /// </summary>
        public void UpdateVideoWindowSize() { }

        #endregion

        #endregion
    }
}
