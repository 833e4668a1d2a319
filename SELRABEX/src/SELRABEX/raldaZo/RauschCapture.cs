/*
 * Wraps a native recorder library behind the IVmr9Capture interface and draws text overlays onto a
 * separate text screen instead of into the video. The constructor opens the library and reads the
 * screen size, StartPreview attaches the preview panel, and Record, Pause and Stop drive recording
 * while a Stopwatch supplies Position. Overlay text is kept in a dictionary by id, so hiding one
 * item can clear the screen and redraw every item still visible. Writes to the text screen go
 * through one lock shared by all instances, and Dispose stops recording, clears the screen and
 * closes the library, in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using raldaZo;
using static raldaZo.VideoOverlayHelper;

namespace SELRABEX.raldaZo {
    public class RauschCapture : IVmr9Capture {
        #region DLL Import
        private const string DLLName = "RauschTabVCR_VB.dll";
        [DllImport(DLLName)]
        public static extern int RTVCR_Open();
        [DllImport(DLLName)]
        public static extern int RTVCR_Close();
        [DllImport(DLLName)]
        public static extern int RTVCR_SetPreview(IntPtr Hdl);
        [DllImport(DLLName)]
        public static extern int RTVCR_SetPreviewSize(int width, int height);
        [DllImport(DLLName, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern int RTVCR_SetFilmName(string flmName, int OverwriteExistingFile);
        [DllImport(DLLName)]
        public static extern int RTVCR_Rec();
        [DllImport(DLLName)]
        public static extern int RTVCR_Pause();
        [DllImport(DLLName)]
        public static extern int RTVCR_Resume();
        [DllImport(DLLName)]
        public static extern int RTVCR_Stop();
        [DllImport(DLLName)]
        public static extern int RTVCR_GetFrame(out IntPtr hbmp);
        [DllImport(DLLName)]
        public static extern int RTVCR_SetBitrate(int value);
        #endregion

        #region Private Members
        /// <summary>
        /// Static, so screen writes from every RauschCapture instance are serialised, one line at a
        /// time.
        /// </summary>
        private static readonly object _screenWriteLock = new object();
        /// <summary>
        /// A value type: reading it from the dictionary gives a copy, so every change must be
        /// stored back under its id, as HideText and ShowText do.
        /// </summary>
        private struct TextSegment {
            public int id;
            public string text;
            public int x;
            public int y;
            public bool visible;
        }
        /// <summary>
        /// Remembers each overlay by id so the whole screen can be rebuilt after a clear.
        /// </summary>
        private Dictionary<int, TextSegment> _textSegments;
        private Stopwatch _stopWatch;
        private Panel _pnlPreview;
        private IntPtr _pOwnerHandle = IntPtr.Zero;
        /// <summary>
        /// These are the fallback screen size if the dimensions cannot be read in the constructor.
        /// _maxRows is the last row index that writes are clamped to.
        /// </summary>
        private int _maxRows = 60;
        private int _maxCols = 80;
        private bool _isDisposed;
        private bool _paused;
        private bool _recording;
        #endregion

        #region Events
        public event Vmr9Capture.BitmapCaptureReady CaptureComplete;
        public event Vmr9Capture.PlayerStateDelegate MediaRecording;
        public event Vmr9Capture.PlayerStateDelegate Pausing;
        public event Vmr9Capture.PlayerStateDelegate Stopping;
        public event Vmr9Capture.PlayerStateDelegate Ready;
        public event Vmr9Capture.PlayerStateDelegate Offline;
        public event Vmr9Capture.PlayerStateDelegate AnalogSourceLoaded;
        public event Vmr9Capture.PlayerStateDelegate AnalogSourceUnloaded;
        public event Vmr9Capture.LogLogUpdate LogUpdate;
        #endregion

        #region Properties
        public bool IsAnalogSource => false;
        public string CompressorName => "unknown";
        public AnalogVideoStandard CompatibleAnalogFormats { get; }
        public AnalogVideoStandard AnalogFormat { get; set; }
        /// <summary>
        /// The stopwatch is stopped during pauses and reset by Record and Stop, so this is recorded
        /// time since the last Record.
        /// </summary>
        public TimeSpan Position => _stopWatch.Elapsed;
        public long DroppedVideoFrames => 0;
        public long CapturedVideoFrames => -1;
        public long AvgFrameRate => 24;
        public long CurrentFrame => -1;
        public int FrameHeight => this._pnlPreview.Height;
        public int FrameWidth => this._pnlPreview.Width;
        public string DeviceName => "Rausch";
        public bool Recording => _recording;
        /// <summary>
        /// Paused and recording can both be true. Stopped is true only when both flags are false.
        /// </summary>
        public bool Stopped => !_recording && !_paused;
        public bool Paused => _paused;
        public bool IsDisposed { get => _isDisposed; set => _isDisposed = value; }
        #endregion

        #region Constructor
        public RauschCapture(Panel pnlPreview, IntPtr pHandle) {
            // The native library is opened before any other call. Dispose closes it.
            RTVCR_Open();
            ViewlineUtils.TScreenDim scrDim = new ViewlineUtils.TScreenDim();
            try {
                // Lines minus one gives the last row index, so 25 lines gives a _maxRows of 24.
                // Any failure keeps the defaults of 60 and 80.
                ViewlineUtils.RauschInstruments.GetScreenDim(ref scrDim);
                this._maxRows = scrDim.Lines - 1;
                this._maxCols = scrDim.Columns;
            }
            catch {;}
            this._textSegments = new Dictionary<int, TextSegment>();
            this._pnlPreview = pnlPreview;
            this._pOwnerHandle = pHandle;
            _stopWatch = new Stopwatch();
        }
        #endregion

        public void StartPreview() {
            // Hands the panel's window handle to the native library for the preview, then signals
            // Ready.
            RTVCR_SetPreview(this._pnlPreview.Handle);
            Ready?.Invoke();
        }

        public string DescribePreviewGraph() { return ""; }
        public void UpdateVideoWindowSize() {
            // Keeps the native preview size in step with the panel, so call it after the panel is
            // resized.
            RTVCR_SetPreviewSize(this._pnlPreview.Width, this._pnlPreview.Height);
        }
        public void SwitchToWideAspect(bool letterbox) { }
        public void Dispose() {
            // Stop runs first so recording ends before the screen is cleared and the library
            // closed.
            Stop();
            try {
                ViewlineUtils.RauschInstruments.ClearScreen();
            } catch { }
            RTVCR_Close();
            this._isDisposed = true;
        }
        public bool IsReady() => true;
        public void ReScanCompressors() {}
        public void ShowSettings(bool disablePropertyPages = false) { }
        public void DisplayCrossBarSettings() { }
        public void DisplayCapturePinSettings() { }
        public void DisplayRendererSettings() { }
        public void DisplayMuxSettings() { }
        public void DisplayDeviceProps() { }
        public void DisplayCompressionProps() { }
        #region Overlay
        public void OverlayText(int id, string text, VideoOverlayHelper.Alignment align = VideoOverlayHelper.Alignment.AlignCentre,
            VideoOverlayHelper.FontStyle style = VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24,
            Color? textColor = null, int posX = 0, int posY = 0,
            string font = "Arial Black", bool textBorder = false, bool preventRecursion = false) {
            try {
                // Positions are divided by three to become columns and rows. For example, posX 90
                // becomes column 30, and posY 300 becomes row 100 before being clamped to
                // _maxRows. Zero and negative values pass through unchanged.
                posX = posX > 0 ? posX / 3 : posX;
                posY = posY > 0 ? posY / 3 : posY;
                if (posY > _maxRows)
                    posY = _maxRows;
                // Centred text ignores posY. With _maxRows 59 and three lines of text, the first
                // line goes on row (59 - 3) / 2 = 28.
                if (align == Alignment.AlignCentre && _maxRows > 0)
                    posY = (_maxRows - text.Split('\n').Length) / 2;

                TextSegment segment = new TextSegment();
                // Reusing an id replaces that overlay's text and position and makes it visible
                // again.
                segment = _textSegments.ContainsKey(id) ? _textSegments[id] : new TextSegment();
                segment.id = id;
                segment.text = text;
                segment.x = posX;
                segment.y = posY;
                segment.visible = true;
                if (_textSegments.ContainsKey(id))
                    _textSegments[id] = segment;
                else
                    _textSegments.Add(id, segment);

                // Only this segment is written, and the rest of the screen is left as it is.
                CommitWriteScreen(segment.y, segment.x, segment.text);
            } catch { ;}
        }
        /// <summary>
        /// Writes one screen row per '\n'-separated line, starting at the given row and column.
        /// Lines that would fall past _maxRows are all clamped onto that last row, so each one
        /// overwrites the one before.
        /// </summary>
        private void CommitWriteScreen(int row, int column, string text) {
            var lines = text.Split('\n');
            int i = 0;
            foreach (var line in lines) {
                int currentRow = row + i;
                if (currentRow > _maxRows)
                    currentRow = _maxRows;
                lock (_screenWriteLock)
                    ViewlineUtils.RauschInstruments.WriteTextXY(currentRow, column, line.Trim());
                i++;
            }
        }
        private void ScreenWrite() {
            // Redraws the visible segments in dictionary order. Each write has its own try, so one
            // failure does not stop the rest.
            foreach (var segment in this._textSegments) {
                if (segment.Value.visible) {
                    try {
                        CommitWriteScreen(segment.Value.y, segment.Value.x, segment.Value.text);
                    }
                    catch {;}
                }
            }
        }

        public void HideText(int id)
        {
            if (_textSegments.ContainsKey(id)) {
                TextSegment s = _textSegments[id];
                s.visible = false;
                _textSegments[id] = s;
            }
            // Hiding works by clearing the whole screen and redrawing the segments still marked
            // visible. This runs even for an unknown id and is skipped after Dispose.
            try {
                if (!_isDisposed)
                {
                    ViewlineUtils.RauschInstruments.ClearScreen();
                    ScreenWrite();
                }
            }
            catch { ;}
        }
        public void ShowText(int id)
        {
            try
            {
                // Unknown ids are ignored. A known one is written again at its stored position
                // without clearing the screen.
                if (_textSegments.ContainsKey(id))
                {
                    TextSegment s = _textSegments[id];
                    s.visible = true;
                    _textSegments[id] = s;
                    CommitWriteScreen(s.y, s.x, s.text);
                }
            }
            catch { ;}
        }
        public void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null) {}
        public void ReleaseImage(int id) {}
        public void HideImage(int id) {}
        public void ShowImage(int id) {}
        #endregion

        public void Release() {
            // Stop already resets the stopwatch, so the extra Stop and Reset leave it at zero as
            // well.
            Stop();
            _stopWatch.Stop();
            _stopWatch.Reset();            
        }

        public void Record(string sFile)
        {
            try {
                // The second argument of 1 allows an existing file of that name to be overwritten.
                RTVCR_SetFilmName(sFile, 1);
                RTVCR_Rec();
                MediaRecording?.Invoke();
                _recording = true;
                // Reset then Start makes Position count from zero for each new recording.
                _stopWatch.Reset();
                _stopWatch.Start();
            } catch(Exception x) {
                // On failure the state is rolled back, the message is shown to the user, and the
                // exception is rethrown to the caller.
                _recording = false;
                _stopWatch.Stop();
                MessageBox.Show(x.Message);
                throw x;
            }
        }
        public void Pause() {
            // Pause toggles. The first call pauses and stops the clock, and the next call resumes
            // and raises MediaRecording again.
            if (!_paused) {
                RTVCR_Pause();
                Pausing?.Invoke();
                _paused = true;
                _stopWatch.Stop();
            }
            else {
                RTVCR_Resume();
                MediaRecording?.Invoke();
                _paused = false;
                _stopWatch.Start();
            }
        }
        public void Stop() {
            // Stopping is raised before the flags and clock are cleared, and Ready after the
            // native stop returns. The method runs in full even when nothing is recording.
            Stopping?.Invoke();
            _recording = false;
            _paused = false;
            _stopWatch.Stop();
            _stopWatch.Reset();
            RTVCR_Stop();  
            Ready?.Invoke();
        }
        public void CaptureFrame()
        {
            IntPtr hbmp = IntPtr.Zero;
            RTVCR_GetFrame(out hbmp);
            // A zero handle means no frame was returned, and no event is raised.
            if(hbmp != IntPtr.Zero) {
                var image = Image.FromHbitmap(hbmp);
                // The GDI handle is deleted once the managed image has been made from it.
                Win32.DeleteObject(hbmp);
                // Subscribers receive a clone they own, and the intermediate image is disposed
                // after the handlers return. Both frame numbers are passed as -1.
                CaptureComplete?.Invoke((Bitmap)image.Clone(), -1, -1);
                image.Dispose();
            }
        }
        public void RepaintVideo() { }
    }
}
