using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;

namespace SELRABEX.raldaZo
{
    /// <summary>
    /// Plays one file into a panel through a DirectShow graph and a windowless VMR9. The user's
    /// preferred decoder is tried first and the graph's own choice is the fallback.
    /// </summary>
    public class Vmr9Player : IDisposable, IVmr9Player
    {
        public delegate void BitmapCaptureReady(Bitmap bmp, long realFrame, long publishedFrame);
        public delegate void PlayerStateDelegate();
        public delegate void LogLogUpdate(string log);

        public event BitmapCaptureReady CaptureComplete;
        public event PlayerStateDelegate MediaPlaying;
        public event PlayerStateDelegate Ready;
        public event PlayerStateDelegate Offline;
        public event PlayerStateDelegate Stopping;
        public event LogLogUpdate LogUpdate;

        private IGraphBuilder           _graphBuilder     = null;
        private IMediaControl           _mediaCtrl        = null;
        private IMediaPosition          _mediaPos         = null;
        private IBaseFilter             _source           = null;
        private IBaseFilter             _decoder          = null;
        private IBaseFilter             _vmr              = null;
        private IVMRWindowlessControl9  _videoWindow      = null;
        private VideoInfoHeader         _videoInfoHeader  = null;

        private Panel   _pnlPreview    = null;
        private IntPtr  _pOwnerHandle  = IntPtr.Zero;
        private Timer   _tmrEvents     = null;

        private string _sourcePref;
        private string _decoderName = "";
        private bool _aspectLetterBox = true;
        private bool _playing, _paused, _captureLock = false;

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, [MarshalAs(UnmanagedType.LPWStr)] String lpszCaption, int cObjects, [MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref Object ppUnk, int cPages, IntPtr lpPageClsId, int lcid, int dwReserved, IntPtr lpvReserved);

        public bool Playing { get { return _playing; } }
        public bool Paused { get { return _paused; } }

        /// <summary>
        /// A loaded file always shows a frame in the renderer, so it can be grabbed.
        /// </summary>
        public bool ReadyForCapture { get { return _videoWindow != null; } }

        /// <summary>
        /// The preferred decoder's name when it was used, else "DirectShow" for the graph's own
        /// choice; empty with no file loaded.
        /// </summary>
        public string Decoder { get { return _decoderName; } }

        /// <summary>
        /// Takes effect on the next PlayFile.
        /// </summary>
        public string UpdateUserSourcePref { set { _sourcePref = value; } }

        public TimeSpan Position
        {
            get
            {
                if (_mediaPos == null) return TimeSpan.Zero;
                double pos;
                _mediaPos.get_CurrentPosition(out pos);
                return TimeSpan.FromSeconds(pos);
            }
        }

        public TimeSpan Duration
        {
            get
            {
                if (_mediaPos == null) return TimeSpan.Zero;
                double length;
                _mediaPos.get_Duration(out length);
                return TimeSpan.FromSeconds(length);
            }
        }

        /// <summary>
        /// The rate written in the file's video header; 0 with no file loaded.
        /// </summary>
        public double PublishedFrameRate
        {
            get
            {
                if (_videoInfoHeader == null || _videoInfoHeader.AvgTimePerFrame <= 0) return 0;
                return 10000000.0 / _videoInfoHeader.AvgTimePerFrame;
            }
        }

        /// <summary>
        /// The frame at the current position at the published rate, e.g. 2 s at 25 fps is frame 50.
        /// </summary>
        public long CurrentPublishedFrame
        {
            get { return (long)Math.Round(Position.TotalSeconds * PublishedFrameRate); }
        }

        public int FrameHeight
        {
            get
            {
                if (_videoInfoHeader == null) return 0;
                return _videoInfoHeader.BmiHeader.Height;
            }
        }

        public int FrameWidth
        {
            get
            {
                if (_videoInfoHeader == null) return 0;
                return _videoInfoHeader.BmiHeader.Width;
            }
        }

        public Vmr9Player(Panel pnlPreview, IntPtr pHandle, string sourcePref)
        {
            _pnlPreview = pnlPreview;
            _pOwnerHandle = pHandle;
            _sourcePref = sourcePref;

            _tmrEvents = new Timer();
            _tmrEvents.Interval = 100;
            _tmrEvents.Tick += new EventHandler(tmrEvents_Tick);
        }

        /// <summary>
        /// The finalizer releases the graph only; the timer belongs to the UI thread.
        /// </summary>
        ~Vmr9Player()
        {
            ReleaseGraph();
        }

        public void Dispose()
        {
            ReleaseFile();
            _tmrEvents.Dispose();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops and releases the whole graph, so the file is no longer held.
        /// </summary>
        public void ReleaseFile()
        {
            _tmrEvents.Enabled = false;
            ReleaseGraph();
        }

        private void ReleaseGraph()
        {
            if (_mediaCtrl != null)
            {
                _mediaCtrl.Stop();
            }
            if (_graphBuilder != null)
            {
                Marshal.ReleaseComObject(_graphBuilder);
                _graphBuilder = null;
            }
            _mediaCtrl = null;
            _mediaPos = null;
            _videoWindow = null;
            if (_source != null)
            {
                Marshal.ReleaseComObject(_source);
                _source = null;
            }
            if (_decoder != null)
            {
                Marshal.ReleaseComObject(_decoder);
                _decoder = null;
            }
            if (_vmr != null)
            {
                Marshal.ReleaseComObject(_vmr);
                _vmr = null;
            }
            _videoInfoHeader = null;
            _decoderName = "";
            _playing = false;
            _paused = false;
        }

        /// <summary>
        /// Builds the graph for the file and cues its first frame paused. On failure the graph is
        /// released and the error thrown; the player stays usable for another file.
        /// </summary>
        public void PlayFile(string sFile, bool forceAutoConnect = false)
        {
            int hr = 0;
            IPin pinOut = null;
            IPin pinIn = null;
            AMMediaType mt = null;

            LogUpdate?.Invoke("info: Loading file " + sFile);
            ReleaseFile();
            try
            {
                _graphBuilder = (IGraphBuilder)new FilterGraph();
                _mediaCtrl = (IMediaControl)_graphBuilder;
                _mediaPos = (IMediaPosition)_graphBuilder;

                // The renderer goes in first so that Render connects to it rather than adding one of
                // its own.
                _vmr = (IBaseFilter)new VideoMixingRenderer9();
                IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)_vmr;
                DsError.ThrowExceptionForHR(filterConfig.SetRenderingMode(VMR9Mode.Windowless));
                DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(_vmr, "vmr"));
                _videoWindow = (IVMRWindowlessControl9)_vmr;
                DsError.ThrowExceptionForHR(_videoWindow.SetVideoClippingWindow(_pnlPreview.Handle));
                DsError.ThrowExceptionForHR(_videoWindow.SetAspectRatioMode(_aspectLetterBox ? VMR9AspectRatioMode.LetterBox : VMR9AspectRatioMode.None));

                hr = _graphBuilder.AddSourceFilter(sFile, "File Source", out _source);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: No source for the file. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new NotSupportedException("The media is not supported.\n\n" + DsError.GetErrorText(hr));
                }
                pinOut = DsFindPin.ByDirection(_source, PinDirection.Output, 0);
                if (pinOut == null)
                {
                    throw new GenericDsException("Could not find an output on media source");
                }

                if (!forceAutoConnect && !string.IsNullOrEmpty(_sourcePref))
                {
                    ConnectPreferredDecoder(pinOut);
                }
                if (_decoder == null)
                {
                    LogUpdate?.Invoke("info: Letting the graph choose the decoder.");
                    hr = _graphBuilder.Render(pinOut);
                    if (hr < 0)
                    {
                        LogUpdate?.Invoke($"error: Could not render the file. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                        throw new NotSupportedException("The media is not supported.\n\n" + DsError.GetErrorText(hr));
                    }
                    _decoderName = "DirectShow";
                }

                // The renderer's connected type gives the negotiated frame size and frame time.
                mt = new AMMediaType();
                pinIn = DsFindPin.ByDirection(_vmr, PinDirection.Input, 0);
                pinIn.ConnectionMediaType(mt);
                if (mt.formatType != FormatType.VideoInfo || mt.formatPtr == IntPtr.Zero)
                {
                    throw new NotSupportedException("The media is not supported.\nNo video stream reached the renderer.");
                }
                _videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));

                DsError.ThrowExceptionForHR(_videoWindow.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle)));

                // Running and then pausing cues the first frame into the panel.
                DsError.ThrowExceptionForHR(_mediaCtrl.Run());
                DsError.ThrowExceptionForHR(_mediaCtrl.Pause());
                _paused = true;
                LogUpdate?.Invoke($"info: File loaded through {_decoderName}, {FrameWidth}x{FrameHeight} at {PublishedFrameRate} fps, {Duration}.");
                Ready?.Invoke();
            }
            catch (Exception ex)
            {
                LogUpdate?.Invoke("error: Could not play the file: " + ex.Message);
                ReleaseFile();
                throw;
            }
            finally
            {
                if (mt != null)
                {
                    DsUtils.FreeAMMediaType(mt);
                }
                if (pinIn != null)
                {
                    Marshal.ReleaseComObject(pinIn);
                }
                if (pinOut != null)
                {
                    Marshal.ReleaseComObject(pinOut);
                }
            }
        }

        /// <summary>
        /// Puts the decoder the preference names between the source and the renderer. If it is
        /// not installed or does not connect it is taken out again and _decoder stays null.
        /// </summary>
        private void ConnectPreferredDecoder(IPin sourceOut)
        {
            _decoder = CreateFilter(FilterCategory.LegacyAmFilterCategory, _sourcePref);
            if (_decoder == null)
            {
                LogUpdate?.Invoke("warning: The preferred decoder " + _sourcePref + " is not installed.");
                return;
            }
            IPin decIn = DsFindPin.ByDirection(_decoder, PinDirection.Input, 0);
            IPin decOut = DsFindPin.ByDirection(_decoder, PinDirection.Output, 0);
            IPin vmrIn = DsFindPin.ByDirection(_vmr, PinDirection.Input, 0);
            try
            {
                DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(_decoder, _sourcePref));
                DsError.ThrowExceptionForHR(_graphBuilder.Connect(sourceOut, decIn));
                DsError.ThrowExceptionForHR(_graphBuilder.Connect(decOut, vmrIn));
                _decoderName = _sourcePref;
                LogUpdate?.Invoke("info: Connected through the preferred decoder " + _sourcePref);
            }
            catch (Exception ex)
            {
                LogUpdate?.Invoke("warning: The preferred decoder " + _sourcePref + " did not connect: " + ex.Message);
                _graphBuilder.RemoveFilter(_decoder);
                Marshal.ReleaseComObject(_decoder);
                _decoder = null;
            }
            finally
            {
                if (decIn != null) Marshal.ReleaseComObject(decIn);
                if (decOut != null) Marshal.ReleaseComObject(decOut);
                if (vmrIn != null) Marshal.ReleaseComObject(vmrIn);
            }
        }

        /// <summary>
        /// The first filter of the category whose friendly name starts with the given name, e.g.
        /// "LAV" finds "LAV Video Decoder"; null when there is none or it does not bind.
        /// </summary>
        private IBaseFilter CreateFilter(Guid category, string friendlyname)
        {
            object source = null;
            Guid iid = typeof(IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name.StartsWith(friendlyname, StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        device.Mon.BindToObject(null, null, ref iid, out source);
                    }
                    catch (Exception ex)
                    {
                        LogUpdate?.Invoke("Failed to bind filter " + friendlyname + ": " + ex.Message);
                        source = null;
                    }
                    break;
                }
            }
            return (IBaseFilter)source;
        }

        public void Play()
        {
            if (_mediaCtrl == null) return;
            MediaPlaying?.Invoke();
            DsError.ThrowExceptionForHR(_mediaCtrl.Run());
            _playing = true;
            _paused = false;
            _tmrEvents.Enabled = true;
        }

        public void Pause()
        {
            if (_mediaCtrl == null) return;
            DsError.ThrowExceptionForHR(_mediaCtrl.Pause());
            _playing = false;
            _paused = true;
        }

        /// <summary>
        /// Stops and rewinds to the start, leaving the first frame shown.
        /// </summary>
        public void Stop()
        {
            if (_mediaCtrl == null) return;
            Stopping?.Invoke();
            _tmrEvents.Enabled = false;
            _mediaCtrl.Stop();
            _mediaPos.put_CurrentPosition(0);
            _mediaCtrl.StopWhenReady();
            _playing = false;
            _paused = false;
        }

        /// <summary>
        /// Moves to the given second; when not playing the frame there is shown.
        /// </summary>
        public void SetPosition(double seconds)
        {
            if (_mediaPos == null) return;
            _mediaPos.put_CurrentPosition(Math.Max(0, Math.Min(seconds, Duration.TotalSeconds)));
            if (!_playing && !_paused)
            {
                _mediaCtrl.StopWhenReady();
            }
        }

        /// <summary>
        /// Moves relative to the current position: positive seconds skip ahead, negative go back.
        /// </summary>
        public void SeekEx(double seconds)
        {
            SetPosition(Position.TotalSeconds + seconds);
        }

        public void SetPlaybackrate(double speed)
        {
            if (_mediaPos == null) return;
            int hr = _mediaPos.put_Rate(speed);
            if (hr < 0)
            {
                LogUpdate?.Invoke($"warning: Could not set the playback rate {speed}. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
            }
        }

        public void SwitchToWideAspect(bool letterbox)
        {
            _aspectLetterBox = letterbox;
            if (_videoWindow != null)
            {
                int hr = _videoWindow.SetAspectRatioMode(_aspectLetterBox ? VMR9AspectRatioMode.LetterBox : VMR9AspectRatioMode.None);
                if (hr < 0)
                    throw new GenericDsException("Could not set VMR aspect ratio.\n\n" + DsError.GetErrorText(hr));
            }
        }

        public void UpdateVideoWindowSize()
        {
            if (_videoWindow != null)
            {
                int hr = _videoWindow.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle));
                if (hr < 0)
                    throw new GenericDsException("Could not set window position.\n\n" + DsError.GetErrorText(hr));
            }
        }

        /// <summary>
        /// Hooked to the panel's Paint event: the windowless renderer redraws its current frame.
        /// </summary>
        public void RepaintVideo()
        {
            if (_videoWindow != null)
            {
                IntPtr hdc = Win32.GetDC(_pnlPreview.Handle.ToInt32());
                if (hdc != IntPtr.Zero)
                {
                    try
                    {
                        _videoWindow.RepaintVideo(_pnlPreview.Handle, hdc);
                    }
                    catch
                    {
                    }
                }
                Win32.ReleaseDC(_pnlPreview.Handle.ToInt32(), hdc);
            }
        }

        /// <summary>
        /// Grabs the frame the renderer shows. The bitmap is returned when internalReturnBMP is set;
        /// otherwise it goes to CaptureComplete and null is returned.
        /// </summary>
        public Bitmap CaptureFrame(bool internalReturnBMP = false)
        {
            if (_captureLock || _videoWindow == null)
            {
                return null;
            }
            _captureLock = true;
            IntPtr image = IntPtr.Zero;
            try
            {
                DsError.ThrowExceptionForHR(_videoWindow.GetCurrentImage(out image));

                // One CoTaskMem block: a BITMAPINFOHEADER, then bottom-up 32-bit pixels.
                BitmapInfoHeader bmi = (BitmapInfoHeader)Marshal.PtrToStructure(image, typeof(BitmapInfoHeader));
                IntPtr pixelsPtr = new IntPtr(image.ToInt64() + bmi.Size);
                Bitmap bmp = new Bitmap(bmi.Width, bmi.Height, PixelFormat.Format32bppRgb);
                BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, bmi.Width, bmi.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                byte[] achDest = new byte[bmi.ImageSize];
                Marshal.Copy(pixelsPtr, achDest, 0, bmi.ImageSize);
                Marshal.Copy(achDest, 0, bmd.Scan0, bmi.ImageSize);
                bmp.UnlockBits(bmd);
                bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

                if (internalReturnBMP)
                {
                    return bmp;
                }
                CaptureComplete?.Invoke(bmp, CurrentPublishedFrame, CurrentPublishedFrame);
                return null;
            }
            finally
            {
                if (image != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(image);
                }
                _captureLock = false;
            }
        }

        public void DisplayDecoderProperties()
        {
            if (_decoder != null)
            {
                DisplayPropertyPage(_decoder);
            }
        }

        public void DisplayRenderProperties()
        {
            if (_vmr != null)
            {
                DisplayPropertyPage(_vmr);
            }
        }

        /// <summary>
        /// Shows the filter's property pages; a filter without them shows nothing.
        /// </summary>
        private void DisplayPropertyPage(IBaseFilter dev)
        {
            try
            {
                ISpecifyPropertyPages pProp = dev as ISpecifyPropertyPages;
                if (pProp == null)
                {
                    LogUpdate?.Invoke("info: The filter has no property pages.");
                    return;
                }
                FilterInfo filterInfo;
                DsError.ThrowExceptionForHR(dev.QueryFilterInfo(out filterInfo));
                DsCAUUID caGUID;
                DsError.ThrowExceptionForHR(pProp.GetPages(out caGUID));
                Object oDevice = dev;
                DsError.ThrowExceptionForHR(OleCreatePropertyFrame(_pOwnerHandle, 0, 0, filterInfo.achName, 1, ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero));
                Marshal.FreeCoTaskMem(caGUID.pElems);
                if (filterInfo.pGraph != null) Marshal.ReleaseComObject(filterInfo.pGraph);
            }
            catch (Exception ex)
            {
                LogUpdate?.Invoke("Failed to open property page: " + ex.Message);
                MessageBox.Show("The property page cannot be displayed.");
            }
        }

        /// <summary>
        /// Playback that reaches the end stops and rewinds.
        /// </summary>
        private void tmrEvents_Tick(object sender, EventArgs e)
        {
            if (_playing && Position >= Duration)
            {
                Stop();
            }
        }
    }
}
