/*
 * Captures video from a DirectShow device in two graphs joined by a bridge controller. The preview
 * graph runs device, decompressor, overlay, colour converter and smart tee; the tee's second
 * output feeds a windowless VMR9 or VMR7 in a panel, and its first output feeds the bridge sink.
 * Record adds a graph from the bridge source through the chosen compressor into an AVI writer.
 * Preview always starts with DestroyGraph and Load, which rebind the device and compressor from
 * names in the current user's registry, and the device, compressor and rescan paths call it to
 * rebuild. A 100 ms timer stops recordings whose frames or file stop growing.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using DirectShowLib;
using System.Drawing.Design;
using System.Text;
using DirectShowLib.BDA;
using DirectShowLib.SBE;
using System.IO;
using Microsoft.Win32;
using System.Xml.Serialization;
using ViewlineUtils;
using raldaZo;

namespace SELRABEX.raldaZo
{
    /// <summary>
    /// Every graph object lives in a field, so teardown (DestroyGraph, Dispose) and rebuild (Load,
    /// Preview, Record) can be reached from any public entry point; most entry points raise
    /// Offline, tear down, rebuild and then raise Ready.
    /// </summary>
    public class Vmr9Capture : IDisposable, IVmr9Capture
    {
        /// <summary>
        /// Read by Preview each time it configures the renderer, so a choice made through
        /// SwitchToWideAspect carries over to every rebuilt graph.
        /// </summary>
        private bool _aspectLetterBox = true;
        /// <summary>
        /// Raised by CaptureFrame with a clone the handler owns. The second argument receives
        /// CapturedVideoFrames and the third receives CurrentFrame, which is captured plus dropped
        /// frames since recording began; both are 0 when not recording.
        /// </summary>
        public delegate void BitmapCaptureReady(Bitmap bmp, long realFrame, long publishedFrame);
        public delegate void CallBack(string strVal);
        public delegate bool CallBackCompressor(string strVal, bool silent);
        public delegate void CallBackNoParam();
        public delegate void PlayerStateDelegate();
        public delegate void LogLogUpdate(string log);
        /// <summary>
        /// Shape of ProvideUpdate, which the settings form calls. The current device and compressor
        /// names come back through the ref parameters, and the return value is the verified
        /// compressor list itself, not a copy.
        /// </summary>
        public delegate ArrayList CallBackUpdate(ref string device, ref string compressor);

        public event BitmapCaptureReady CaptureComplete;
        /// <summary>
        /// Raised once Record has bridged the two graphs, and again each time Pause resumes a
        /// paused recording.
        /// </summary>
        public event PlayerStateDelegate MediaRecording;
        /// <summary>
        /// Raised by Pause before the bridge is disconnected.
        /// </summary>
        public event PlayerStateDelegate Pausing;
        /// <summary>
        /// Raised by Stop, only when a recording is active, after the watcher timer is stopped and
        /// before the bridge is disconnected.
        /// </summary>
        public event PlayerStateDelegate Stopping;
        /// <summary>
        /// Raised by Preview after the graph runs and again by many callers of Preview, so one
        /// rebuild can raise it twice. Stop also raises it once recording ends, because the preview
        /// keeps running.
        /// </summary>
        public event PlayerStateDelegate Ready;
        /// <summary>
        /// Raised before each teardown or rebuild and by the failure handlers, at a point where the
        /// renderer and overlay are about to be released.
        /// </summary>
        public event PlayerStateDelegate Offline;
        /// <summary>
        /// Preview raises one of these two on each build that gets past graph creation, depending
        /// on whether the device filter implements IAMAnalogVideoDecoder.
        /// </summary>
        public event PlayerStateDelegate AnalogSourceLoaded;
        public event PlayerStateDelegate AnalogSourceUnloaded;
        /// <summary>
        /// Receives progress and error lines prefixed with info:, warning: or error:. Every raise
        /// checks for subscribers first, so logging is optional.
        /// </summary>
        public event LogLogUpdate LogUpdate;

        /// <summary>
        /// Passed to IAMStreamControl.StartAt as a start time that is never reached, which keeps
        /// the device's capture stream off between recordings. Record passes null instead to start
        /// the stream at once.
        /// </summary>
        private const long Never     = long.MaxValue;

        /// <summary>
        /// Recording graph built by Record. CompressorConnects also builds its throwaway test graph
        /// here, which is why each test tears any recording graph down first.
        /// </summary>
        private IGraphBuilder           _graphBuilder         = null;
        /// <summary>
        /// Preview graph holding the device, the overlay chain, the smart tee, the renderer and the
        /// bridge sink; _mediaCtrlPreview is a cast of this object.
        /// </summary>
        private IGraphBuilder           _graphBuilderPreview  = null;
        private IMediaControl           _mediaCtrl            = null;
        private IMediaControl           _mediaCtrlPreview     = null;
        private IVMRFilterConfig9       _filterConfig         = null;
        private IVMRFilterConfig        _filterConfig7        = null;
        private IVMRWindowlessControl _videoWindow7 = null;
        private IVMRWindowlessControl9  _videoWindow          = null;
        /// <summary>
        /// Renderer filter, a VMR9 or a VMR7 depending on _vmr7Mode. The filter config and
        /// windowless control fields are casts of this object, so they are nulled with it rather
        /// than released.
        /// </summary>
        private IBaseFilter             _vmr                  = null;
        /// <summary>
        /// Bound by friendly name from the video input category, through Load or ChangeDevice.
        /// DestroyGraph releases it, so callers run Load again before using it.
        /// </summary>
        private IBaseFilter             _theDevice            = null;
        /// <summary>
        /// Compressor bound by friendly name. When it is null, RenderStream in Record is given no
        /// intermediate filter.
        /// </summary>
        private IBaseFilter             _theCompressor        = null;
        /// <summary>
        /// AVI writer returned by SetOutputFileName, in either the recording graph or the test
        /// graph.
        /// </summary>
        private IBaseFilter             _mux                  = null;
        /// <summary>
        /// Overlay filter bound by friendly name in Preview; _iOverlay is the control interface
        /// found on it.
        /// </summary>
        private IBaseFilter             _overlay              = null;
        private ICaptureGraphBuilder2   _captureGraphBuilder  = null;
        private ICaptureGraphBuilder2   _captureGraphBuilderPreview = null;
        /// <summary>
        /// Created in Preview with one stream. Its sink filter sits in the preview graph and its
        /// source filter in the recording graph. BridgeGraphs joins the two (Record and resume) or
        /// splits them when given nulls (pause and Stop).
        /// </summary>
        private DirectShowLib.GDCL.IGmfBridgeController _bridge             = null;
        private IBaseFilter             _sourceGraphSinkFilter   = null;
        private IBaseFilter             _captureGraphSourceFilter = null;
        
        /// <summary>
        /// Format of the renderer's input connection, read once the preview graph is connected.
        /// DestroyGraph leaves it in place, so FrameWidth and FrameHeight keep the last built size
        /// and are 0 only before the first preview.
        /// </summary>
        private VideoInfoHeader         _videoInfoHeader      = null;

        private DsROTEntry              _previewRot           = null;
        private DsROTEntry              _captureRot           = null;
        private object                  _comIntermediate      = null;

        /// <summary>
        /// Set in Preview from the device filter; the analog format properties do nothing until it
        /// is true.
        /// </summary>
        private bool                    _isAnalogSource;
        /// <summary>
        /// Set while CaptureFrame runs and cleared in its finally block, so an overlapping call
        /// returns without grabbing a frame.
        /// </summary>
        private bool                    _captureLock          = false;
        /// <summary>
        /// Set to true by Preview, most often after a COMException during a build. Nothing in this
        /// class clears it, so from then on every rebuilt preview and every window call uses the
        /// VMR7 interfaces.
        /// </summary>
        private bool                    _vmr7Mode             = false;


        /// <summary>
        /// Panel used as the renderer's clipping window; its client rectangle sets the video
        /// position.
        /// </summary>
        private Panel    _pnlPreview    = null;
        /// <summary>
        /// Owner window for the property frames opened by DisplayPropertyPage.
        /// </summary>
        private IntPtr  _pOwnerHandle  = IntPtr.Zero;
        /// <summary>
        /// Windows Forms timer that ticks every 100 ms on the UI thread while a recording runs;
        /// Record starts it and Stop stops it.
        /// </summary>
        private Timer   _tmrWatcher    = null;

        /// <summary>
        /// Verified compressor names for the current device, loaded from and saved to the device
        /// name plus .xml under _settingsSavePath. ChangeCompressor appends each name it newly
        /// verifies.
        /// </summary>
        private ArrayList _alSafeCompressors = new ArrayList();
        /// <summary>
        /// Output file of the current recording, watched by the timer for growth.
        /// </summary>
        private string _sFile;
        private string _compressorName = "";
        private string _deviceName = "";
        /// <summary>
        /// Folder under the common application data folder that holds one compressor list file per
        /// device name.
        /// </summary>
        private string _settingsSavePath;

        /// <summary>
        /// State flags. DestroyGraph and Dispose reset all four, and _previewing is set only after
        /// the preview graph runs.
        /// </summary>
        private bool _recording, _paused, _stopped = true, _previewing = false;
        /// <summary>
        /// Counter values taken at the moment of pausing; the counter properties return these while
        /// paused.
        /// </summary>
        private long _pausedDropped, _pausedFrames = 0;
        /// <summary>
        /// Device totals at the start of recording, subtracted so the counters start from zero.
        /// Example: if GetNumNotDropped reports 1200 when recording starts and 1950 later,
        /// CapturedVideoFrames is 1950 - 1200 = 750.
        /// </summary>
        private long _frameOffset, _droppedOffset = 0;
        /// <summary>
        /// Captured frame count at the previous 50-tick check. A value of 0 disables the stall
        /// checks for the next window.
        /// </summary>
        private long _lastFramesCaptured = 0;
        /// <summary>
        /// Output file length at the previous 50-tick check, compared with the current length to
        /// spot a file that has stopped growing.
        /// </summary>
        private long _lastTempFileSize = 0;
        private bool _bQualityDisplayed = false;
        /// <summary>
        /// False only when Record added a compressor whose name equals the one literal it tests.
        /// The first timer tick then closes a window found by caption and sets this to true, so
        /// that step runs once per recording.
        /// </summary>
        private bool _xvidSquashed = false;

        /// <summary>
        /// Ticks counted from 1 to 50 and then reset, so the checks in tmrWatcher_Tick run every 50
        /// x 100 ms = 5 seconds.
        /// </summary>
        private int _monitorCount = 0;
        /// <summary>
        /// Object found in Preview as the IAMCrossbar upstream of the device, held as a filter so
        /// its property page can be shown; null when the device has none.
        /// </summary>
        private IBaseFilter _crossbar = null;
        /// <summary>
        /// Splits the converted stream: output pin 1 goes to the bridge and output pin 2 to the
        /// renderer.
        /// </summary>
        private IBaseFilter _smartTee = null;
        private IBaseFilter _mjpegDecom = null;
        private IBaseFilter _colourConv = null;
        /// <summary>
        /// Overlay control found after the preview graph runs. Every overlay method checks it for
        /// null and does nothing without it.
        /// </summary>
        private IUMVideoOverlay _iOverlay = null;

        /// <summary>
        /// OLE call that opens a modal property frame for one object. Both DisplayPropertyPage
        /// overloads pass it the page CLSIDs returned by ISpecifyPropertyPages.GetPages.
        /// </summary>
        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y, [MarshalAs(UnmanagedType.LPWStr)] String lpszCaption, int cObjects, [MarshalAs(UnmanagedType.Interface, ArraySubType = UnmanagedType.IUnknown)] ref Object ppUnk, int cPages, IntPtr lpPageClsId, int lcid, int dwReserved, IntPtr lpvReserved);

        public bool IsAnalogSource { get { return _isAnalogSource; } }
        /// <summary>
        /// An empty name reads as "None", the same text ChangeCompressor stores when no compressor
        /// is selected.
        /// </summary>
        public string CompressorName { get { return _compressorName == "" ? "None" : _compressorName; } }
        public string DeviceName { get { return _deviceName; } }
        public bool Recording { get { return _recording; } }
        public bool Stopped { get { return _stopped; } }
        public bool Paused { get { return _paused; } }

        /// <summary>
        /// Returns AnalogVideoStandard.None unless Preview has found the device to be analog;
        /// otherwise it returns the flag set of standards the decoder reports.
        /// </summary>
        public AnalogVideoStandard CompatibleAnalogFormats
        {
            get
            {
                AnalogVideoStandard formats = AnalogVideoStandard.None;
                // Both conditions are needed: the flag only says the last Preview saw a decoder,
                // and the device field can be null after a teardown.
                if (_isAnalogSource && _theDevice != null)
                {
                    ((IAMAnalogVideoDecoder)_theDevice).get_AvailableTVFormats(out formats);
                }
                return formats;
            }
        }

        public AnalogVideoStandard AnalogFormat
        {
            set
            {
                // The new format is ignored on digital sources or when no device is bound, and the
                // decoder's return code is not checked.
                if (_isAnalogSource && _theDevice != null) ((IAMAnalogVideoDecoder)_theDevice).put_TVFormat(value);
            }
            get
            {
                AnalogVideoStandard format = AnalogVideoStandard.None;
                if (_isAnalogSource && _theDevice != null) ((IAMAnalogVideoDecoder)_theDevice).get_TVFormat(out format);
                return format;

            }
        }

        /// <summary>
        /// Needs a device name. It builds the preview, tries once more when the first build leaves
        /// no preview running, and raises Ready even if both attempts failed quietly.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                // Checks only the name. A saved name whose device no longer binds still goes on to
                // Preview, which then falls back to the first installed device.
                if (DeviceName == "")
                {
                    throw new DeviceNotReadyException("No Compatible Capture Device Found!");
                }
      
                Preview();          //Preview
                // Preview returns without throwing after a COMException while not yet in VMR7
                // mode, leaving _vmr7Mode on and _previewing false, so this second call is the
                // attempt with the VMR7 renderer.
                if (!_previewing)   //Retry once if failed, sometimes a second attempt works.
                {
                    Preview();
                }

                // Raised after both attempts whatever their outcome, and in addition to the Ready
                // that Preview raised itself.
                if (Ready != null)
                {
                    Ready();
                }
            }
            catch (DeviceNotReadyException _DNRex)
            {
                throw _DNRex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a plain text report: every installed capture device name, then the verified
        /// compressors, then the filters of the current preview graph by name. An exception is
        /// appended to the text instead of being thrown.
        /// </summary>
        public string DescribePreviewGraph()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Capture Hardware:");
            try
            {
                foreach (string devName in CaptureDevices())
                {
                    sb.AppendLine(devName);
                }
                sb.AppendLine("");
                sb.AppendLine("Compatible Filters");
                foreach (string fName in _alSafeCompressors)
                {
                    sb.AppendLine(fName);
                }
                sb.AppendLine("");
                sb.AppendLine("Current preview");
                // This section stays empty when no preview graph exists, for example after
                // DestroyGraph.
                if (_graphBuilderPreview != null)
                {
                    if (_vmr7Mode)
                    {
                        sb.AppendLine("VMR 7 Render Surface from source " + _deviceName);
                    }
                    else
                    {
                        sb.AppendLine("VMR 9 Render Surface from source" + _deviceName);
                    }
                    IEnumFilters ief;
                    _graphBuilderPreview.EnumFilters(out ief);
                    IBaseFilter[] ibfa = new IBaseFilter[1];
                    int fetched = 0;
                    // Next returns 0 while it fetched a filter, and a non-zero code at the end of
                    // the list.
                    while (ief.Next(1, ibfa, out fetched) == 0)
                    {
                        FilterInfo fi;
                        ibfa[0].QueryFilterInfo(out fi);
                        sb.AppendLine(fi.achName);
                    }
                }

            }
            catch (Exception ex)
            {
                sb.AppendLine("There was an error enumerating capture setup " + ex.ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// Call after the panel is resized; it moves the video rectangle to the panel's client
        /// area. It does nothing when neither window control exists, which is the case before the
        /// first preview and after DestroyGraph.
        /// </summary>
        public void UpdateVideoWindowSize()
        {
            int hr = 0;
            try
            {
                if (_videoWindow != null || _videoWindow7 != null)
                {
                    if (!_vmr7Mode)
                        hr = _videoWindow.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle));
                    else
                        hr = _videoWindow7.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle));

                    // A failure HRESULT becomes a GenericDsException carrying DirectShow's error
                    // text; the catch below only rethrows.
                    if (hr < 0)
                        throw new GenericDsException("Could not set window position.\n\n" + DsError.GetErrorText(hr));
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Stores the letterbox choice before touching the renderer, so a later Preview applies it
        /// even if this call fails. Applying it now needs the window control of a built preview.
        /// </summary>
        public void SwitchToWideAspect(bool letterbox)
        {
            int hr = 0;
            try
            {
                _aspectLetterBox = letterbox;

                if (!_vmr7Mode)
                    hr = _videoWindow.SetAspectRatioMode((_aspectLetterBox ? VMR9AspectRatioMode.LetterBox : VMR9AspectRatioMode.None));
                else
                    hr = _videoWindow7.SetAspectRatioMode((_aspectLetterBox ? VMRAspectRatioMode.LetterBox : VMRAspectRatioMode.None));

                if (hr < 0)
                    throw new GenericDsException("Could not set VMR aspect ratio.\n\n" + DsError.GetErrorText(hr));

            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// Seconds from the recording graph's IMediaPosition while recording, and TimeSpan.Zero
        /// otherwise. During a pause it reports whatever the paused graph returns.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                if (_graphBuilder != null && _recording)
                {
                    double pos;
                    (_graphBuilder as IMediaPosition).get_CurrentPosition(out pos);
                    return TimeSpan.FromSeconds(pos);
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Dropped frames since recording began. RealFrame gives -1 when the device won't report,
        /// so with an offset of 5 the result would be -6, showing the count was unavailable.
        /// </summary>
        public long DroppedVideoFrames
        {
            get
            {
                if (_paused) return _pausedDropped;
                if (_recording) return RealFrame(true) - _droppedOffset;
                return 0;
            }
        }

        /// <summary>
        /// Captured frames since recording began, computed the same way from GetNumNotDropped. A
        /// negative value shows the count was unavailable, and the watcher stops the recording when
        /// it sees one.
        /// </summary>
        public long CapturedVideoFrames
        {
            get
            {
                if (_paused) return _pausedFrames;
                if (_recording) return RealFrame(false) - _frameOffset;
                return 0;
            }
        }

        public long AvgFrameRate
        {
            // Convert.ToInt64 rounds a double to the nearest whole number with halves going to
            // even, so 100 frames over 8 seconds gives 12.5 and returns 12.
            get
            {
                // Average of captured frames over the graph's current position in seconds, 0 while
                // the position is still zero. Example: 750 frames at 30 s gives 25.
                if (_captureGraphBuilder != null && _recording && this.Position.TotalSeconds > 0) return Convert.ToInt64(this.CapturedVideoFrames / this.Position.TotalSeconds);
                return 0;
            }
        }

        /// <summary>
        /// Every frame the device delivered since recording began, whether kept or dropped.
        /// Example: 750 captured plus 10 dropped gives 760.
        /// </summary>
        public long CurrentFrame
        {
            get
            {
                if (_captureGraphBuilder != null && _recording) return this.CapturedVideoFrames + this.DroppedVideoFrames;
                return 0;
            }
        }

        /// <summary>
        /// Height as stored in the renderer's bitmap header; 0 until the first preview has
        /// connected.
        /// </summary>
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

        /// <summary>
        /// Order matters here. The timer is created but stopped, the settings folder is created,
        /// and Load restores the saved device and compressor. The first installed device is picked
        /// when none was saved, and the compressor list is read before any prompt to rescan.
        /// </summary>
        public Vmr9Capture(Panel pnlPreview, IntPtr pHandle)
        {
            _pnlPreview = pnlPreview;
            _pOwnerHandle = pHandle;

            // The Tick handler only does work while recording, but the timer is also kept stopped
            // until Record starts it.
            _tmrWatcher = new Timer();
            _tmrWatcher.Interval = 100;
            _tmrWatcher.Tick += new EventHandler(tmrWatcher_Tick);
            _tmrWatcher.Enabled = true;
            _tmrWatcher.Stop();

            //Sets the default settings save location
            _settingsSavePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"VMR9Capture");
            if (!(Directory.Exists(_settingsSavePath)))
            {
                Directory.CreateDirectory(_settingsSavePath);
            }

            //Load users previous settings
            Load();

            //Check that a device is still selected
            if (DeviceName == "")
            {
                //Change to first capture device on initial execution.
                ArrayList devs = CaptureDevices();
                if (devs.Count > 0)
                {
                    // ChangeDevice sees a new name, so it saves it, builds the preview and may
                    // itself prompt for a compressor scan. With no devices installed, the object
                    // is left without a device and no prompt appears.
                    ChangeDevice((string)devs[0]);
                }
            }

            //Check that a preview graph can be created, and that at least one compressor can be initialised.
            if (_theDevice != null)
            {
                // LoadCompressionList returns false when the device's list file is missing,
                // unreadable or empty, so only two false results in a row lead to the prompt.
                if (!LoadCompressionList(ref _alSafeCompressors))
                {
                    //Try again, drivers sometimes need priming
                    if (!LoadCompressionList(ref _alSafeCompressors))
                    {
                        // Declining leaves the list empty; ChangeCompressor can still verify names
                        // one at a time later.
                        DialogResult dr = MessageBox.Show("No verified compressor list exists for this device.\nOne should be generated now.\nThis could take several seconds to several minutes depending on driver performance.\nIt is highly recommended that you continue.\nContinue?", "Verify Compressors?", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            ReScanCompressors();
                        }
                    }
                }
            }


        }
        /// <summary>
        /// Runs Dispose when the object is collected without an explicit call. Dispose nulls each
        /// COM field it releases.
        /// </summary>
        ~Vmr9Capture()
        {
            Dispose();
        }
        /// <summary>
        /// Releases the recording graph, the preview graph and each filter held in a field, resets
        /// the state flags and clears the device and compressor names. The registry values stay, so
        /// a new instance's Load picks the same device again.
        /// </summary>
        public void Dispose()
        {
            if (_graphBuilder != null)
            {
                //Try to take the graph offline
                (_graphBuilder as IMediaControl).Stop();
                //Release ALL resources associated with the graph
                Marshal.ReleaseComObject(_graphBuilder);
                _graphBuilder = null;
            }

            if (_mediaCtrl != null)
            {
                Marshal.ReleaseComObject(_mediaCtrl);
                _mediaCtrl = null;
            }

            if (_vmr != null)
            {
                Marshal.ReleaseComObject(_vmr);
                _vmr = null;
            }
            //Reset these on shutdown, so that pre-configuration is reloaded later - in case resources have been swapped out.
            _videoWindow = null;
            _filterConfig = null;
            _videoWindow7 = null;
            _filterConfig7 = null;
            if (_captureGraphBuilder != null)
            {
                Marshal.ReleaseComObject(_captureGraphBuilder);
                _captureGraphBuilder = null;
            }

            _stopped = true;
            _paused = false;
            _recording = false;
            _previewing = false;

            if (_overlay != null)
            {
                Marshal.ReleaseComObject(_overlay);
                _overlay = null;
            }

            if (_theDevice != null)
            {
                Marshal.ReleaseComObject(_theDevice);
                _theDevice = null;
            }

            if (_theCompressor != null)
            {
                Marshal.ReleaseComObject(_theCompressor);
                _theCompressor = null;
            }

            if (_crossbar != null)
            {
                Marshal.ReleaseComObject(_crossbar);
                _crossbar = null;
            }

            if (_captureGraphBuilderPreview != null)
            {
                Marshal.ReleaseComObject(_captureGraphBuilderPreview);
                _captureGraphBuilderPreview = null;
            }
            if (_graphBuilderPreview != null)
            {
                Marshal.ReleaseComObject(_graphBuilderPreview);
                _graphBuilderPreview = null;
                // The media control is a cast of the graph object, so it is nulled without a
                // release of its own.
                _mediaCtrlPreview = null;
            }

            if (_captureGraphSourceFilter != null)
            {
                Marshal.ReleaseComObject(_captureGraphSourceFilter);
                _captureGraphSourceFilter = null;
            }

            if (_sourceGraphSinkFilter != null)
            {
                Marshal.ReleaseComObject(_sourceGraphSinkFilter);
                _sourceGraphSinkFilter = null;
            }

            if (_captureRot != null)
            {
                _captureRot.Dispose();
                _captureRot = null;
            }

            if (_previewRot != null)
            {
                _previewRot.Dispose();
                _previewRot = null;
            }

            if (_mux != null)
            {
                Marshal.ReleaseComObject(_mux);
            }
            _mux = null;

            if (_bridge != null) Marshal.ReleaseComObject(_bridge);
            if (_smartTee != null) Marshal.ReleaseComObject(_smartTee);
            if (_mjpegDecom != null) Marshal.ReleaseComObject(_mjpegDecom);
            if (_colourConv != null) Marshal.ReleaseComObject(_colourConv);
            if (_iOverlay != null) Marshal.ReleaseComObject(_iOverlay);
            _bridge = null; _smartTee = null; _mjpegDecom = null; _colourConv = null; _iOverlay = null;
            // The timer is disposed here but not in DestroyGraph, which is what separates a final
            // shutdown from a rebuild.
            _tmrWatcher.Dispose();

            // Names are cleared only here. DestroyGraph keeps them, and Preview relies on that
            // when it checks DeviceName.
            _deviceName = "";
            _compressorName = "";

        }

        /// <summary>
        /// Matches by friendly name against the current device list, so a device unplugged since
        /// Load is caught before Record builds anything.
        /// </summary>
        private bool DeviceConnected(string deviceName)
        {
            return CaptureDevices().Contains(deviceName);
        }

        
        /// <summary>
        /// Asks the recording capture graph builder for IAMDroppedFrames on the device's video
        /// capture pin and returns its dropped or kept total. It returns -1 when the interface or
        /// the count is unavailable, and 0 when no recording builder exists, for example before
        /// Record.
        /// </summary>
        private long RealFrame(bool dropped)
        {
            if (_captureGraphBuilder != null)
            {
                int hr;
                int frames = 0;
                object o;
                hr = _captureGraphBuilder.FindInterface(PinCategory.Capture, MediaType.Video, _theDevice, typeof(IAMDroppedFrames).GUID, out o);
                if (hr == 0)
                {
                    IAMDroppedFrames df = o as IAMDroppedFrames;
                    if (dropped)
                        hr = df.GetNumDropped(out frames);
                    else
                        hr = df.GetNumNotDropped(out frames);
                }
                // Any failure, including a failed FindInterface, is reported as -1.
                if (hr != 0)
                    frames = -1;

                return frames;
            }
            return 0;
        }

        /// <summary>
        /// Copies the DirectShowLib bitmap header field by field into the Win32 structure, whose
        /// fields carry the bi prefix.
        /// </summary>
        private void CopyBmiHeader32(ref Win32.Bitmapinfoheader bmih32, BitmapInfoHeader bmih)
        {
            bmih32.biBitCount = bmih.BitCount;
            bmih32.biClrImportant = bmih.ClrImportant;
            bmih32.biClrUsed = bmih.ClrUsed;
            bmih32.biCompression = bmih.Compression;
            bmih32.biHeight = bmih.Height;
            bmih32.biPlanes = bmih.Planes;
            bmih32.biSize = bmih.Size;
            bmih32.biSizeImage = bmih.ImageSize;
            bmih32.biWidth = bmih.Width;
            bmih32.biXPelsPerMeter = bmih.XPelsPerMeter;
            bmih32.biYPelsPerMeter = bmih.YPelsPerMeter;
        }

        /// <summary>
        /// Tests whether the device's capture pin can be rendered through the given compressor into
        /// an AVI writer. It tears the whole graph down first, including a running preview, and
        /// builds the test graph in the recording fields. Its finally block tears down again and
        /// calls Load so the device and compressor are bound for the caller; it does not restart
        /// the preview.
        /// </summary>
        private bool CompressorConnects(IBaseFilter filter, string sFilterName)
        {
            IFileSinkFilter sink = null;
            bool bRetVal = false;
            Guid pinCatagory = new DsGuid();

            //Destroy any existing graph directly.
            this.DestroyGraph();
            // Load rebinds the device from the registry. When no source is saved, the device stays
            // null, AddFilter below fails, and the result is false.
            this.Load();

            //Build a test graph
            try
            {
                _graphBuilder = (IGraphBuilder)new FilterGraph();
                if (_graphBuilder == null) throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo FilterGraph.");

                _captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                if (_captureGraphBuilder == null) throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo CaptureGraph.");

                DsError.ThrowExceptionForHR(_captureGraphBuilder.SetFiltergraph(_graphBuilder));

                //Add the capture device to the graph
                DsError.ThrowExceptionForHR(
                _graphBuilder.AddFilter(_theDevice, "source filter"));

                //Add the selected compressor
                DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(filter, "compressor filter"));

                //Create the file writer
                //NB Pass in a random name just to make the render work
                DsError.ThrowExceptionForHR(_captureGraphBuilder.SetOutputFileName(
                    MediaSubType.Avi, @"dummy.avi", out _mux, out sink));

                //Render the capture pin through the compressor into the file writer
                DsError.ThrowExceptionForHR(_captureGraphBuilder.RenderStream(
                    PinCategory.Capture, null, _theDevice, filter, _mux));
                // The graph is never run, so true proves only that the pins connected, not that
                // the compressor encodes frames.
                bRetVal = true;
            }
            catch
            {
                // Any failure, COM or otherwise, counts as not connecting.
                bRetVal = false;
            }
            finally
            {
                if (sink != null)
                {
                    Marshal.ReleaseComObject(sink);
                }
                sink = null;
                // The caller still owns and releases the compressor passed in; DestroyGraph
                // releases only the objects held in fields.
                DestroyGraph();
                Load();
            }
            return bRetVal;
        }

        /// <summary>
        /// Reports whether the nth pin of the given direction, counted from 1, offers a media type
        /// that matches both the major type and the subtype. Returns false when there is no such
        /// pin or its types can't be enumerated.
        /// </summary>
        private bool FilterSupports(int nth, IBaseFilter filter, PinDirection direction, Guid mt, Guid mst)
        {
            IPin fp = GetPin(nth, filter, direction);
            IEnumMediaTypes emt = null;
            AMMediaType[] amt = new AMMediaType[1];
            int fetched;
            bool gotcha = false;
            if (fp == null)
                return false;

            if (fp.EnumMediaTypes(out emt) < 0)
                return false;

            while (!gotcha && emt.Next(1, amt, out fetched) == 0)
            {
                // Each candidate starts as a match and is cleared by either mismatch or by a null
                // entry, so the loop ends on the first type that matches both.
                gotcha = true;
                if (amt[0] != null)
                {
                    if (amt[0].majorType != mt)
                        gotcha = false;

                    if (amt[0].subType != mst) //NB Using subType not subTypeGuid too!
                        gotcha = false;
                }
                else
                {
                    gotcha = false;
                }
                // Each fetched type is freed after the comparison, whether it matched or not.
                if (amt[0] != null)
                {
                    DsUtils.FreeAMMediaType(amt[0]);
                }

            }

            Marshal.ReleaseComObject(emt);
            return gotcha;

        }

        /// <summary>
        /// Returns the nth pin with the given direction, counting from 1 in enumeration order, or
        /// null when the filter has fewer. Example: on the smart tee, GetPin(1, tee, Output) is its
        /// first output and GetPin(2, ...) its second. The returned pin keeps its reference and the
        /// caller releases it; pins passed over are released here.
        /// </summary>
        private IPin GetPin(int nth, IBaseFilter filter, PinDirection direction)
        {

            IEnumPins emp = null;

            IPin[] ip = new IPin[1];
            int hr, nf, i = 0;
            try
            {
                hr = filter.EnumPins(out emp);
            }
            catch
            {
                hr = -1;
            }
            if (hr < 0)
                return null;

            while (emp.Next(1, ip, out nf) == 0)
            {
                if (ip[0] != null)
                {
                    PinDirection pd;
                    hr = ip[0].QueryDirection(out pd);
                    if (hr > -1 && pd == direction)
                    {
                        ++i;
                        // nth is counted from 1, so an nth of 0 never matches and the method
                        // returns null.
                        if (i == nth)
                        {
                            Marshal.ReleaseComObject(emp);
                            return ip[0];
                        }
                    }
                    {
                        // Reached for every pin that is not returned: wrong direction, a failed
                        // direction query, or a matching pin that comes before the nth.
                        Marshal.ReleaseComObject(ip[0]);
                    }
                }
            }
            Marshal.ReleaseComObject(emp);
            return null;
        }

        /// <summary>
        /// Same walk as the overload above, but only pins whose category GUID equals the one given
        /// count toward nth.
        /// </summary>
        private IPin GetPin(int nth, IBaseFilter filter, PinDirection direction, Guid category)
        {

            IEnumPins emp = null;

            IPin[] ip = new IPin[1];
            int hr, nf, i = 0;
            try
            {
                hr = filter.EnumPins(out emp);
            }
            catch
            {
                hr = -1;
            }
            if (hr < 0)
                return null;

            while (emp.Next(1, ip, out nf) == 0)
            {
                if (ip[0] != null)
                {
                    PinDirection pd;
                    hr = ip[0].QueryDirection(out pd);
                    if (hr > -1 && pd == direction)
                    {
                        Guid g = DsUtils.GetPinCategory(ip[0]);
                        if (category == g)
                        {
                            ++i;
                            if (i == nth)
                            {
                                Marshal.ReleaseComObject(emp);
                                return ip[0];
                            }
                        }
                    }
                    {
                        Marshal.ReleaseComObject(ip[0]);
                    }
                }
            }
            Marshal.ReleaseComObject(emp);
            return null;
        }

        /// <summary>
        /// Friendly names in enumeration order. Two devices with the same name give two equal
        /// entries, and CreateFilter then always binds the first of them.
        /// </summary>
        private ArrayList CaptureDevices()
        {
            ArrayList retval = new ArrayList();
            DsDevice[] dv = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            foreach (DsDevice d in dv)
            {
                retval.Add(d.Name);
            }
            return retval;
        }

        /// <summary>
        /// List for the settings form: "None" first, then every installed compressor, whether
        /// tested or not.
        /// </summary>
        private ArrayList VideoCompressors()
        {
            ArrayList retval = new ArrayList();
            DsDevice[] dv = DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory);
            retval.Add("None");
            foreach (DsDevice d in dv)
            {
                retval.Add(d.Name);
            }
            return retval;
        }

        /// <summary>
        /// Tests each installed compressor with CompressorConnects and returns the names that pass.
        /// Names containing the literal below are moved to the front, and "None" is appended last.
        /// Each test tears the graph down, so the preview is gone until the caller rebuilds it.
        /// </summary>
        private ArrayList CleanCompressors()
        {

            ArrayList retval = new ArrayList();
            DsDevice[] dv = DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory);

            IBaseFilter icomp = null;
            bool connects = false;
            bool XvidInstalled = false;

            foreach (DsDevice d in dv)
            {
                // A compressor that can't be bound by name is dropped without a test.
                icomp = CreateFilter(FilterCategory.VideoCompressorCategory, d.Name);
                if (icomp == null)
                {
                    connects = false;
                }
                else
                {
                    connects = CompressorConnects(icomp, new string(d.Name.ToCharArray()));
                }
                if (connects)
                {
                    // The match ignores case. Each such name is inserted at index 0, so when there
                    // are two of them the later one ends up first.
                    if (d.Name.ToLower().Contains("xvid"))
                    {
                        retval.Insert(0, d.Name);
                        XvidInstalled = true;
                    }
                    else
                        retval.Add(d.Name);
                }
                if (icomp != null)
                {
                    Marshal.ReleaseComObject(icomp);
                }
                icomp = null;
            }
            retval.Add("None");

            // When such a name passed, the first list entry, which is one of those names, becomes
            // the active compressor.
            if (XvidInstalled)
            {
                // ReScanCompressors cleared the shared list before calling here, so
                // ChangeCompressor tests this name again, saves a one-entry list and rebuilds the
                // preview. The caller then overwrites that list with the full result.
                ChangeCompressor((string)retval[0], false);
                MessageBox.Show("The operation completed and incompatable codecs have been removed from the list.\nDuring the operation a prefered codec (XVid) was set active.", "Operation completed.");
            }
            else
            {
                DialogResult dr = MessageBox.Show("The operation completed and incompatable codecs have been removed from the list.  During the operation a prefered codec was not found.\nIt is recommended that you install the xvid codec package.  Would you like to do this now?", "Operation Completed", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    // Same path that SaveCompressionList and LoadCompressionList use for this
                    // device; deleting it removes the saved list if one exists.
                    string filename = _settingsSavePath + @"\" + _deviceName + ".xml";
                    try
                    {
                        File.Delete(filename);
                    }
                    catch
                    {
                    }

                    // The caller saves this empty list, so the next LoadCompressionList for the
                    // device returns false and the scan prompt comes back.
                    retval.Clear();

                    //Download and install
                    RemoteInstaller xvidInstallerDownloader = new RemoteInstaller(Path.Combine(Path.GetTempPath(), "ViewlineUpdates"));
                    xvidInstallerDownloader.InstallRemoteSetup("https://downloads.example/latestinstallers/xvid-installer.zip", true);
                }

            }
            return retval;
        }


        /// <summary>
        /// True only when a preview graph ran and its capture builder still exists; a recording
        /// does not change this.
        /// </summary>
        public bool IsReady()
        {
            if (_previewing && _captureGraphBuilderPreview != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans eligable video compression filters and verifies that they can be used before adding them to the compressor selection list
        /// </summary>
        public void ReScanCompressors()
        {
            //Must not run while a recording is active.
            //Preview graph version is always destroyed and recreated...
            try
            {
                // The InvalidOperationException thrown here is caught below and shown in a message
                // box, so the caller sees no exception.
                if (_recording)
                {
                    throw new InvalidOperationException("Please stop the recording operation before performing a compressor scan.");
                }

                if (Offline != null)
                {
                    Offline();
                }

                // Teardown comes first and then Load, so the device is bound from the registry
                // before it is tested.
                DestroyGraph();
                Load();

                //Check that a device is still selected
                if (DeviceName == "")
                {
                    //Change to first capture device on initial execution.
                    ArrayList devs = CaptureDevices();
                    if (devs.Count > 0)
                    {
                        ChangeDevice((string)devs[0]);
                    }
                }

                //Check that a device is available to scan on.
                if (DeviceName == "")
                {
                    throw new DeviceNotReadyException("No Compatible Capture Device Found!");
                }

                //Scan
                _alSafeCompressors.Clear();
                // The field gets a new list object here, so a list handed out earlier by
                // ProvideUpdate no longer tracks it.
                _alSafeCompressors = CleanCompressors();
                SaveCompressionList(_alSafeCompressors);

                // Each compressor test tore the graph down, so the preview is rebuilt before
                // Ready.
                Preview();
                if (Ready != null)
                {
                    Ready();
                }
            }
            catch (DeviceNotReadyException)
            {
                //Suppress this error - happens as controlling code is trying to alter prefered device
            }
            catch (InvalidOperationException _IOex)
            {
                MessageBox.Show(_IOex.Message);
            }
            catch (Exception ex)
            {
                // Preview wraps its own DeviceNotReadyException in a plain Exception, which lands
                // here and is rethrown; only the DeviceNotReadyException thrown above is
                // swallowed.
                throw ex;
            }
        }

        /// <summary>
        /// Opens the settings form modally. It passes the device and compressor lists, callbacks
        /// for ChangeDevice, ChangeCompressor, the two property-page methods and ProvideUpdate, and
        /// the current names; disablePropertyPages goes to the form unchanged.
        /// </summary>
        public void ShowSettings(bool disablePropertyPages = false)
        {
            FrmVmr9CapSettings frmSettings = null;
            // Recorded before the form opens, since choosing a device in the form binds one.
            bool hadNoDevice = (_theDevice == null);

            frmSettings = new FrmVmr9CapSettings(CaptureDevices(),
                VideoCompressors(),
                new CallBack(ChangeDevice),
                new CallBackCompressor(ChangeCompressor),
                new CallBackNoParam(DisplayDeviceProps),
                new CallBackNoParam(DisplayCompressionProps),
                new CallBackUpdate(ProvideUpdate),
                DeviceName,
                CompressorName,
                disablePropertyPages);


            frmSettings.ShowDialog();

            //On opening settings, if the device is null, a null graph exists.
            //We need to force preview to initialise and occur if devices exist.
            if (hadNoDevice && CaptureDevices().Count > 0)
            {
                // A preview is forced only when there was no device before the form opened and at
                // least one device exists now.
                try
                {
                    Preview();
                    if (Ready != null)
                    {
                        Ready();
                    }
                }
                catch (DeviceNotReadyException ex)
                {
                    MessageBox.Show(ex.Message);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // The form closing with Retry is the request to rerun the compressor tests.
            if (frmSettings.DialogResult == DialogResult.Retry)
            {
                //We want to execute the tests here...
                //If the surface is not in preview mode, toss up user error...
                if (_theDevice == null && !_previewing)
                {
                    MessageBox.Show("First set a capture device to test with.");
                    return;
                }
                //Now take us through the test.
                ReScanCompressors();
            }
        }

        /// <summary>
        /// Opens the crossbar's property pages when Preview found a crossbar, and does nothing
        /// otherwise.
        /// </summary>
        public void DisplayCrossBarSettings()
        {
            if (_crossbar != null)
            {
                DisplayPropertyPage(_crossbar);
            }
        }
        /// <summary>
        /// Opens the property pages of the device's first output pin, which the comment below takes
        /// as the capture pin. The pin reference is released after the modal frame closes.
        /// </summary>
        public void DisplayCapturePinSettings()
        {
            if (_theDevice != null)
            {
                IPin p = GetPin(1, _theDevice, PinDirection.Output);//capture pin
                DisplayPropertyPage(p);
                Marshal.ReleaseComObject(p);
                p = null;
            }
        }
        public void DisplayRendererSettings()
        {
            if (_vmr != null)
            {
                DisplayPropertyPage(_vmr);
            }
        }
        public void DisplayMuxSettings()
        {
            if (_mux != null)
            {
                DisplayPropertyPage(_mux);
            }
        }

        private ArrayList ProvideUpdate(ref string sDevice, ref string sCompressor)
        {
            sDevice = DeviceName;
            sCompressor = CompressorName;
            return _alSafeCompressors;
        }
        #region Device and Filter Management

        /// <summary>
        /// Switches to the named device. It refuses while recording, raises Offline, binds the new
        /// filter, saves the name, and rebuilds the preview when the name changed or a preview was
        /// running. If the rebuild fails and a preview had been ready on another device, it tries
        /// to restore that device before rethrowing.
        /// </summary>
        private void ChangeDevice(string deviceName)
        {
            if (_recording)
            {
                MessageBox.Show("Unable to change device, please end recording session");
                return;
            }

            bool bDeviceWasChanged = false;
            // Worked out before anything is torn down, because a failed Preview leaves _previewing
            // false. It is false when the same device is chosen again.
            bool bWasReady = this.IsReady() && deviceName != _deviceName;

            if (Offline != null)
            {
                Offline();
            }
            // Kept for the restore path in the catch below.
            string oldSource = _deviceName;

            // When Preview follows, its DestroyGraph releases this filter and Load binds the saved
            // name again. Without a rebuild, the filter bound here is the device in use.
            if (_theDevice != null) Marshal.ReleaseComObject(_theDevice);
            _theDevice = CreateFilter(FilterCategory.VideoInputDevice, deviceName);

            if (_deviceName != deviceName)
            {
                bDeviceWasChanged = true;
            }

            _deviceName = deviceName;
            // Must come before Preview, because Preview's Load rebinds the device from this saved
            // name; a name that no longer binds makes Preview fall back to the first installed
            // device.
            this.SaveDevice();

            // Choosing the same device again without a running preview saves the name and rebuilds
            // nothing.
            if (bDeviceWasChanged || _previewing)
            {
                try
                {
                    Preview();
                    if (Ready != null)
                    {
                        Ready();
                    }
                    // The compressor list is kept per device, so it is reloaded after each
                    // successful switch.
                    if (!LoadCompressionList(ref _alSafeCompressors))
                    {
                        DialogResult dr = MessageBox.Show("No verified compressor list exists for this device.\nOne should be generated now.\nThis could take several seconds to several minutes depending on driver performance.\nIt is highly recommended that you continue.\nContinue?", "Verify Compressors?", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            ReScanCompressors();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if(LogUpdate != null)
                        LogUpdate("Fatal error changing device, if possible the prevous device has been restored: "+ ex.Message);
                    // Restoring is tried only if a preview was ready on a different device; the
                    // exception is rethrown either way.
                    if (bWasReady)
                    {
                        // Follows the same order as above: bind, save the name, rebuild. If this
                        // rebuild fails too, the device is cleared in memory while the registry
                        // keeps the old name.
                        _theDevice = CreateFilter(FilterCategory.VideoInputDevice, oldSource);

                        _deviceName = oldSource;
                        this.SaveDevice();
                        try
                        {
                            Preview();
                            if (Ready != null)
                            {
                                Ready();
                            }
                        }
                        catch
                        {
                            _theDevice = null;
                            _deviceName = "";
                        }
                    }
                    throw ex;
                }

            }
        }


        /// <summary>
        /// Changes the video compression handler and initialises the corresponding graph.
        /// </summary>
        /// <param name="compressorName">Friendly name of the compression filter to select.</param>
        /// <returns>True if the graph is initialised successfully</returns>
        private bool ChangeCompressor(string compressorName, bool silent = false)
        {
            // Bound only for the test and released right after it, or by the finally block if an
            // exception intervenes.
            IBaseFilter icomp = null;
            bool connects = true;
            //Do not change compressor when recording.
            if (_recording)
            {
                MessageBox.Show("Unable to change compressor, please finish recording operation.");
                return false;
            }
            //Apply the compressor and force a preview.
            try
            {
                // "None", an empty name or null clears the compressor and saves "None" without
                // rebuilding the graph here; the finally block still builds a preview if none is
                // running.
                if (compressorName != "None" && compressorName != "" && compressorName != null)
                {
                    //Take the preview branch offline e.g. if previewing
                    if (Offline != null)
                    {
                        Offline();
                    }
                    // The verification below needs a bound device and an idle graph, so everything
                    // is torn down and rebound from the registry first.
                    DestroyGraph();
                    Load();

                    //Check that a device is still selected
                    if (DeviceName == "")
                    {
                        //Change to first capture device on initial execution.
                        ArrayList devs = CaptureDevices();
                        if (devs.Count > 0)
                        {
                            ChangeDevice((string)devs[0]);
                        }
                    }

                    //Check that a device is available.
                    if (DeviceName == "")
                    {
                        throw new DeviceNotReadyException("No Compatible Capture Device Found!");
                    }

                    //Check to see if the compressor already is verified
                    if (_alSafeCompressors.IndexOf(compressorName) < 0)
                    {
                        // Only names not yet in the verified list are tested, and a listed name is
                        // used without a test. A name that passes is added and the device's list
                        // is saved.
                        icomp = CreateFilter(FilterCategory.VideoCompressorCategory, compressorName);
                        if (icomp == null)
                        {
                            connects = false;
                        }
                        else
                        {
                            connects = CompressorConnects(icomp, compressorName);
                            Marshal.ReleaseComObject(icomp);
                            icomp = null;
                        }
                        if (connects)
                        {
                            _alSafeCompressors.Add(compressorName);
                            SaveCompressionList(_alSafeCompressors);
                        }
                    }

                    // After a failed test, the compressor Load bound from the saved name stays in
                    // place, and the saved name stays as it was.
                    if (connects)
                    {
                        _theCompressor = CreateFilter(FilterCategory.VideoCompressorCategory, compressorName);
                        _compressorName = compressorName;
                        this.SaveCompressor();
                    }
                    // silent suppresses only the failure message; it has no effect on success.
                    if (!silent)
                    {
                        if (!connects)
                        {
                            MessageBox.Show("The selected compression filter failed to load, and your previous compressor is still active.\n"
                                + "If the compressor has been installed whilst Viewline was running it is possible that Viewline cannot yet access this filter.  Restarting Viewline may resolve this issue.", "Compressor Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        }
                    }

                    // Returns false after a failed test. The finally block then rebuilds the
                    // preview, since DestroyGraph above stopped it.
                    if (!connects)
                    {
                        return false;
                    }

                    Preview();
                    if (Ready != null)
                    {
                        Ready();
                    }
                }
                else
                {
                    _theCompressor = null;
                    _compressorName = "None";
                    this.SaveCompressor();
                }
            }
            catch (DeviceNotReadyException _DNRex)
            {
                // Reached when no device exists; the user sees the message and the method returns
                // false.
                MessageBox.Show(_DNRex.Message);
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (icomp != null)
                {
                    Marshal.ReleaseComObject(icomp);
                }
                icomp = null;
                // Runs on every exit from the try, including the false returns, and restarts a
                // preview that the teardown above left stopped.
                if (!_previewing && _theDevice != null)
                {
                    Preview();
                    if (Ready != null)
                    {
                        Ready();
                    }
                }
            }

            return true;
        }

        public void DisplayDeviceProps()
        {
            if (_theDevice != null)
            {
                DisplayPropertyPage(_theDevice);
            }
        }

        public void DisplayCompressionProps()
        {
            if (_theCompressor != null)
            {
                DisplayPropertyPage(_theCompressor);
            }
        }

        /// <summary>
        /// Walks the devices of a category and binds the first one whose friendly name compares
        /// equal under culture-sensitive CompareTo, returning it as a filter. It stops at that
        /// first match even when binding fails. It returns null after a failed bind, which is
        /// logged through LogUpdate, or when no name matches.
        /// </summary>
        private IBaseFilter CreateFilter(Guid category, string friendlyname)
        {
            object source = null;
            Guid iid = typeof(IBaseFilter).GUID;
            foreach (DsDevice device in DsDevice.GetDevicesOfCat(category))
            {
                if (device.Name.CompareTo(friendlyname) == 0)
                {
                    try
                    {
                        device.Mon.BindToObject(null, null, ref iid, out source);
                    }
                    catch (Exception ex)
                    {
                        if (LogUpdate != null)
                        {
                            LogUpdate("Failed to bind filter " + friendlyname + ": " + ex.Message);
                        }
                        source = null;
                    }
                    break;
                }
            }
            return (IBaseFilter)source;
        }

        /// <summary>
        /// Opens the filter's property pages in an OLE property frame owned by _pOwnerHandle and
        /// captioned with the filter's name. Filters without ISpecifyPropertyPages fall back to the
        /// VfW compressor configuration dialog, and filters with neither show nothing. Any failure
        /// is logged and reported in a message box instead of thrown.
        /// </summary>
        private void DisplayPropertyPage(IBaseFilter dev)
        {
            try
            {
                //Get the ISpecifyPropertyPages for the filter
                ISpecifyPropertyPages pProp = dev as ISpecifyPropertyPages;
                int hr = 0;

                if (pProp == null)
                {
                    //If the filter doesn't implement ISpecifyPropertyPages, try displaying IAMVfwCompressDialogs instead!
                    IAMVfwCompressDialogs compDialog = dev as IAMVfwCompressDialogs;
                    if (compDialog != null)
                    {
                        hr = compDialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    return;
                }

                //Get the name of the filter from the FilterInfo struct
                FilterInfo filterInfo;
                // QueryFilterInfo returns the name used for the caption and a counted reference to
                // the filter's graph, which is released at the end.
                hr = dev.QueryFilterInfo(out filterInfo);
                DsError.ThrowExceptionForHR(hr);

                // Get the propertypages from the property bag
                DsCAUUID caGUID;
                // GetPages allocates the CLSID array with the COM task allocator; it is freed
                // after the frame closes.
                hr = pProp.GetPages(out caGUID);
                DsError.ThrowExceptionForHR(hr);

                // Create and display the OlePropertyFrame
                Object oDevice = dev;
                // The frame is modal, so the cleanup that follows runs after the user closes it.
                hr = OleCreatePropertyFrame(_pOwnerHandle, 0, 0, filterInfo.achName, 1, ref oDevice, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                // Release COM objects; pProp is the filter's own wrapper, which the class keeps using.
                Marshal.FreeCoTaskMem(caGUID.pElems);
                if (filterInfo.pGraph != null) Marshal.ReleaseComObject(filterInfo.pGraph);
            }
            catch (Exception ex)
            {
                if (this.LogUpdate != null)
                {
                    LogUpdate("Failed to open property page - please try again later when the player is in a different state: " + ex.Message);
                }
                MessageBox.Show("The property page cannot be displayed. This may be due to an active recording or an unsupported filter state.");
            }
        }

        /// <summary>
        /// Same flow as the filter overload, using the pin's name from QueryPinInfo for the
        /// caption.
        /// </summary>
        private void DisplayPropertyPage(IPin pin)
        {
            try
            {
                //Get the ISpecifyPropertyPages for the pin
                ISpecifyPropertyPages pProp = pin as ISpecifyPropertyPages;
                int hr = 0;
                if (pProp == null)
                {
                    //If the pin doesn't implement ISpecifyPropertyPages, try displaying IAMVfwCompressDialogs instead!
                    IAMVfwCompressDialogs compDialog = pin as IAMVfwCompressDialogs;
                    if (compDialog != null)
                    {
                        hr = compDialog.ShowDialog(VfwCompressDialogs.Config, IntPtr.Zero);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    return;
                }

                //Get the name of the pin from the PinInfo struct
                PinInfo pInfo;
                hr = pin.QueryPinInfo(out pInfo);
                DsError.ThrowExceptionForHR(hr);

                // Get the propertypages from the property bag
                DsCAUUID caGUID;
                hr = pProp.GetPages(out caGUID);
                DsError.ThrowExceptionForHR(hr);

                // Create and display the OlePropertyFrame
                Object oPin = pin;
                hr = OleCreatePropertyFrame(_pOwnerHandle, 0, 0, pInfo.name, 1, ref oPin, caGUID.cElems, caGUID.pElems, 0, 0, IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);

                // Release COM objects
                Marshal.FreeCoTaskMem(caGUID.pElems);
                Marshal.ReleaseComObject(pProp);
            }
            catch (Exception ex)
            {
                if (this.LogUpdate != null)
                {
                    LogUpdate("Failed to open property page - please try again later when the player is in a different state: " + ex.Message);
                }
                MessageBox.Show("The property page cannot be displayed. This may be due to an active recording or an unsupported pin state.");
            }
        }
        #endregion

        #region Build Graph

        /// <summary>
        /// Tears both graphs down. It stops the recording graph, releases every graph object and
        /// filter held in fields (including the device and compressor), disposes the ROT entries
        /// and resets the state flags. Device and compressor names, _vmr7Mode, _videoInfoHeader and
        /// the compressor list survive, so callers follow with Load to bind the filters again.
        /// </summary>
        private void DestroyGraph()
        {

            if (_graphBuilder != null)
            {
                (_graphBuilder as IMediaControl).Stop();

                Marshal.ReleaseComObject(_graphBuilder);
                _graphBuilder = null;
            }

            if (_mediaCtrl != null)
            {
                Marshal.ReleaseComObject(_mediaCtrl);
                _mediaCtrl = null;
            }

            if (_mediaCtrlPreview != null)
            {
                Marshal.ReleaseComObject(_mediaCtrlPreview);
                _mediaCtrlPreview = null;
            }

            if (_vmr != null)
            {
                Marshal.ReleaseComObject(_vmr);
            }
            _vmr = null;
            //We need to retain these across preview reloads to hold pre-configuration, but they need kicking when the graph is destroyed.
            _videoWindow = null;
            _filterConfig = null;
            _videoWindow7 = null;
            _filterConfig7 = null;
            if (_captureGraphBuilder != null)
            {
                Marshal.ReleaseComObject(_captureGraphBuilder);

            }
            _captureGraphBuilder = null;

            if (_theDevice != null)
            {
                Marshal.ReleaseComObject(_theDevice);
            }
            _theDevice = null;

            if (_theCompressor != null)
            {
                Marshal.ReleaseComObject(_theCompressor);
            }
            _theCompressor = null;

            if (_overlay != null)
            {
                Marshal.ReleaseComObject(_overlay);
            }
            _overlay = null;
            if (_iOverlay != null)
            {
                Marshal.ReleaseComObject(_iOverlay);
            }
            _iOverlay = null;
            if (_smartTee != null)
            {
                Marshal.ReleaseComObject(_smartTee);
            }
            _smartTee = null;
            if (_mjpegDecom != null)
            {
                Marshal.ReleaseComObject(_mjpegDecom);
            }
            _mjpegDecom = null;
            if (_colourConv != null)
            {
                Marshal.ReleaseComObject(_colourConv);
            }
            _colourConv = null;
            if (_crossbar != null)
            {
                Marshal.ReleaseComObject(_crossbar);
            }
            _crossbar = null;

            if (_captureGraphBuilderPreview != null)
            {
                Marshal.ReleaseComObject(_captureGraphBuilderPreview);
                _captureGraphBuilderPreview = null;
            }
            if (_graphBuilderPreview != null)
            {
                Marshal.ReleaseComObject(_graphBuilderPreview);
                _graphBuilderPreview = null;
                _mediaCtrlPreview = null;
            }

            if (_captureGraphSourceFilter != null)
            {
                Marshal.ReleaseComObject(_captureGraphSourceFilter);
                _captureGraphSourceFilter = null;
            }

            if (_sourceGraphSinkFilter != null)
            {
                Marshal.ReleaseComObject(_sourceGraphSinkFilter);
                _sourceGraphSinkFilter = null;
            }

            if (_bridge != null)
            {
                Marshal.ReleaseComObject(_bridge);
                _bridge = null;
            }

            if (_captureRot != null)
            {
                _captureRot.Dispose();
                _captureRot = null;
            }

            if (_previewRot != null)
            {
                _previewRot.Dispose();
                _previewRot = null;
            }

            if (_mux != null)
            {
                Marshal.ReleaseComObject(_mux);
            }
            _mux = null;

            // All flags are reset even when a recording was running, so a Stop call after this
            // does nothing.
            _previewing = false;
            _recording = false;
            _stopped = true;
            _paused = false;
            _lastFramesCaptured = 0;

            // Forces a collection so COM wrappers dropped without an explicit release are cleaned
            // up as well.
            GC.Collect();
        }


        /// <summary>
        /// Builds and runs the preview graph from scratch. A device that no longer binds leads to
        /// the first installed device through ChangeDevice. A missing filter or failed connection
        /// raises Offline, tears down and throws a wrapping Exception, while a first COMException
        /// switches to VMR7 and returns quietly. On success _previewing is true, Ready has been
        /// raised and the overlay image is drawn.
        /// </summary>
        private void Preview()
        {
            LogUpdate?.Invoke("info: Starting Preview method.");

            // Notify that the system is going offline for reconfiguration
            Offline?.Invoke();

            // Destroy any existing graph
            DestroyGraph();
            LogUpdate?.Invoke("info: Loading device and filter.");

            // Load device and filters
            Load();

            // Ensure that a device is selected
            if (string.IsNullOrEmpty(DeviceName) || _theDevice == null)
            {
                LogUpdate?.Invoke("info: No device set, attempting to load the first capture device.");
                // ChangeDevice saves the new name and calls Preview itself, so this call nests. If
                // that inner build throws, the exception leaves this method before its try block
                // is reached.
                ArrayList availableDevices = CaptureDevices();

                if (availableDevices.Count > 0)
                {
                    // Attempt to set up the first available device
                    ChangeDevice(availableDevices[0].ToString());
                    LogUpdate?.Invoke($"info: First capture device loaded: {availableDevices[0]}");
                    // ChangeDevice has already built and run the preview for a changed device, so
                    // a second build here would add that running device again.
                    if (_previewing) return;
                }
                else
                {
                    LogUpdate?.Invoke("error: No capture devices found.");
                    throw new DeviceNotReadyException("No capture devices found.");
                }
            }

            // Check again to ensure the device is ready
            if (string.IsNullOrEmpty(DeviceName) || _theDevice == null)
            {
                // Also reached after the nested build came back without a preview, for example
                // after its VMR7 switch, since its teardown left no device bound.
                LogUpdate?.Invoke("error: No capture device loaded after attempts.");
                throw new DeviceNotReadyException("No capture device loaded after attempts.");
            }

            int hr = 0;
            AMMediaType mt = null;
            IPin pinOut = null;
            IPin pinIn = null;

            // Counters start from zero for the new graph; Record sets the real offsets later.
            _droppedOffset = 0;
            _frameOffset = 0;
            _pausedDropped = 0;
            _pausedFrames = 0;

            try
            {
                LogUpdate?.Invoke("info: Starting graph construction in Preview method.");

                // Initialize the graph builder for the preview
                LogUpdate?.Invoke("info: Initializing graph builder for preview.");
                // A failed creation of any COM class in this block surfaces as a COMException,
                // which is handled below.
                _graphBuilderPreview = (IGraphBuilder)new FilterGraph();
                if (_graphBuilderPreview == null)
                {
                    throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo FilterGraph.");
                }

                // Initialize the Capture Graph Builder
                LogUpdate?.Invoke("info: Creating the Capture Graph Builder.");
                _captureGraphBuilderPreview = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                if (_captureGraphBuilderPreview == null)
                {
                    throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo CaptureGraph.");
                }

                // Set up the media control
                LogUpdate?.Invoke("info: Defining the media control for the graph.");
                _mediaCtrlPreview = (IMediaControl)_graphBuilderPreview;

                // Check if the device supports analog video decoding
                LogUpdate?.Invoke("info: Checking if the device supports IAMAnalogVideoDecoder.");
                // Analog detection is redone on each build because the device may have changed.
                if (_theDevice is IAMAnalogVideoDecoder)
                {
                    _isAnalogSource = true;
                    AnalogSourceLoaded?.Invoke();
                    LogUpdate?.Invoke("info: Analog source loaded.");
                }
                else
                {
                    _isAnalogSource = false;
                    AnalogSourceUnloaded?.Invoke();
                    LogUpdate?.Invoke("info: Analog source not loaded.");
                }

                // Add the device to the graph
                LogUpdate?.Invoke("info: Attaching the filter graph to the capture graph.");
                // From here on the capture builder works on the preview graph; it is used for the
                // crossbar and pin searches.
                hr = _captureGraphBuilderPreview.SetFiltergraph(_graphBuilderPreview);

                if (hr < 0)
                {
                    throw new GenericDsException("Could not set filter graph.\n\n" + DsError.GetErrorText(hr));
                }
                LogUpdate?.Invoke("info: Starting VMR (Video Mixing Renderer) setup.");

                // Set up the bridge
                _bridge = (DirectShowLib.GDCL.IGmfBridgeController)new DirectShowLib.GDCL.GMFBridgeController();
                if (_bridge == null)
                {
                    LogUpdate?.Invoke("error: GMFBridge Filter not registered!");
                    throw new NotSupportedException("GMFBridge Filter not registered!");
                }

                // One stream is declared on the bridge. The sink inserted next into this graph,
                // and the source Record inserts into the recording graph, each expose one pin for
                // it.
                hr = _bridge.AddStream(true, DirectShowLib.GDCL.EFormatType.Any, true);
                if (hr < 0)
                {
                    LogUpdate?.Invoke("error: Could not add stream to bridge.");
                    throw new GenericDsException("Could not add stream to bridge.\n\n" + DsError.GetErrorText(hr));
                }

                // The sink's input pin is connected to the tee's first output further down.
                hr = _bridge.InsertSinkFilter(_graphBuilderPreview, out _sourceGraphSinkFilter);
                if (hr < 0)
                {
                    LogUpdate?.Invoke("error: Could not add sink filter to source graph.");
                    throw new GenericDsException("Could not add sink filter to source graph.\n\n" + DsError.GetErrorText(hr));
                }
                LogUpdate?.Invoke("info: Starting VMR (Video Mixing Renderer) setup.");

                // Determine the VMR version to use
                LogUpdate?.Invoke("info: Attempting to set up VMR9.");
                // When the VMR9 class can't be created, the COMException handler below sets
                // _vmr7Mode and returns, so the next call takes the VMR7 branch.
                _vmr = (IBaseFilter)new VideoMixingRenderer9();

                if (_vmr == null)
                {
                    LogUpdate?.Invoke("info: VMR9 not available, switching to VMR7 mode.");
                    // This is possible on XP with DSwindows update not yet installed.
                    _vmr7Mode = true;
                }

                if (_vmr7Mode)
                {
                    LogUpdate?.Invoke("info: Setting up VMR7.");
                    // Create the VMR7
                    _vmr = (IBaseFilter)new VideoMixingRenderer();
                    if (_vmr == null)
                    {
                        LogUpdate?.Invoke("error: DirectShow not installed or damaged - no VMR available.");
                        throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo VMR.");
                    }
                }

                // Set up the VMR filter
                LogUpdate?.Invoke("info: Configuring VMR filter.");

                // Configuration runs in this order: one stream, windowless mode, then the
                // windowless control's clipping window, position and aspect mode. The windowless
                // control is used only after the mode has been set.
                if (!_vmr7Mode)
                {
                    _filterConfig = (IVMRFilterConfig9)_vmr;
                    hr = _filterConfig.SetNumberOfStreams(1);
                    LogUpdate?.Invoke($"info: VMR9 filter configured. Set number of streams result: HR = {hr}");
                }
                else
                {
                    _filterConfig7 = (IVMRFilterConfig)_vmr;
                    hr = _filterConfig7.SetNumberOfStreams(1);
                    LogUpdate?.Invoke($"info: VMR7 filter configured. Set number of streams result: HR = {hr}");
                }
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not set VMR stream count. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not set VMR stream count.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Setting VMR to windowless rendering mode.");
                if (!_vmr7Mode)
                {
                    hr = _filterConfig.SetRenderingMode(VMR9Mode.Windowless);
                    LogUpdate?.Invoke($"info: VMR9 set to windowless mode. Result: HR = {hr}");
                }
                else
                {
                    hr = _filterConfig7.SetRenderingMode(VMRMode.Windowless);
                    LogUpdate?.Invoke($"info: VMR7 set to windowless mode. Result: HR = {hr}");
                }
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not set VMR to windowless rendering mode. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not set VMR to windowless rendering mode.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Configuring VMR for the video window.");
                if (!_vmr7Mode)
                {
                    _videoWindow = (IVMRWindowlessControl9)_vmr;
                    // The panel's window handle is the clipping window, so the video is drawn
                    // inside the panel.
                    hr = _videoWindow.SetVideoClippingWindow(_pnlPreview.Handle);
                    LogUpdate?.Invoke($"info: VMR9 video window configured. Set clipping window result: HR = {hr}");

                }
                else
                {
                    _videoWindow7 = (IVMRWindowlessControl)_vmr;
                    hr = _videoWindow7.SetVideoClippingWindow(_pnlPreview.Handle);
                    LogUpdate?.Invoke($"info: VMR7 video window configured. Set clipping window result: HR = {hr}");
                }

                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not set VMR clipping window. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not set VMR clipping window.\n\n" + DsError.GetErrorText(hr));
                }

                // The video fills the panel's client area; UpdateVideoWindowSize repeats this
                // after a resize.
                LogUpdate?.Invoke("info: Setting VMR video position.");
                if (!_vmr7Mode)
                {
                    hr = _videoWindow.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle));
                    LogUpdate?.Invoke($"info: VMR9 video position set. HR = {hr}");

                }
                else
                {
                    hr = _videoWindow7.SetVideoPosition(null, DsRect.FromRectangle(_pnlPreview.ClientRectangle));
                    LogUpdate?.Invoke($"info: VMR7 video position set. HR = {hr}");
                }
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not set VMR video surface position. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not set VMR video surface position.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Setting VMR aspect ratio mode.");
                if (!_vmr7Mode)
                {
                    hr = _videoWindow.SetAspectRatioMode(_aspectLetterBox ? VMR9AspectRatioMode.LetterBox : VMR9AspectRatioMode.None);
                    LogUpdate?.Invoke($"info: VMR9 aspect ratio mode set. HR = {hr}");

                }
                else
                {
                    hr = _videoWindow7.SetAspectRatioMode(_aspectLetterBox ? VMRAspectRatioMode.LetterBox : VMRAspectRatioMode.None);
                    LogUpdate?.Invoke($"info: VMR7 aspect ratio mode set. HR = {hr}");
                }

                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not set VMR aspect ratio. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not set VMR aspect ratio.\n\n" + DsError.GetErrorText(hr));
                }
                LogUpdate?.Invoke("info: Creating the Overlay filter.");

                // Create the various filters to be added to the base source graph
                _overlay = CreateFilter(new Guid("{083863F1-70DE-11D0-BD40-00A0C911CE86}"), "Happytime Video Overlay");
                if (_overlay == null)
                {
                    LogUpdate?.Invoke("error: Failed to create the Overlay filter.");
                    throw new DeviceNotReadyException("Could not create an instance of the Overlay filter.\n Ensure that the device is connected and not in use.");
                }

                LogUpdate?.Invoke("info: Creating Smart Tee filter.");
                _smartTee = (IBaseFilter)new SmartTee();
                if (_smartTee == null)
                {
                    LogUpdate?.Invoke("error: Failed to create Smart Tee filter.");
                    throw new DeviceNotReadyException("Could not create Smart Tee filter.");
                }

                LogUpdate?.Invoke("info: Creating MJPEG Decompressor filter.");
                // The decompressor and the colour converter are bound by friendly name from the
                // same category; either one missing stops the build.
                _mjpegDecom = CreateFilter(new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86"), "IAT YUV");
                if (_mjpegDecom == null)
                {
                    LogUpdate?.Invoke("error: Failed to create MJPEG Decompressor filter.");
                    throw new DeviceNotReadyException("Could not create MJPEG Decompressor filter.");
                }

                LogUpdate?.Invoke("info: Creating Color Space Converter filter.");
                _colourConv = CreateFilter(new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86"), "Color Space Converter");
                if (_colourConv == null)
                {
                    LogUpdate?.Invoke("error: Failed to create Color Space Converter filter.");
                    throw new DeviceNotReadyException("Could not create Color Space Converter filter.");
                }

                LogUpdate?.Invoke("info: Adding filters to the graph.");
                // Add filters to the graph
                LogUpdate?.Invoke("info: Adding source filter to the graph.");
                // All filters join the graph before any pin is connected.
                hr = _graphBuilderPreview.AddFilter(_theDevice, "source filter");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add source device to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add source device to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Adding MJPEG Decompressor to the graph.");
                hr = _graphBuilderPreview.AddFilter(_mjpegDecom, "mjpeg decompressor");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add MJPEG Decompressor to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add MJPEG Decompressor to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Adding Smart Tee filter to the graph.");
                hr = _graphBuilderPreview.AddFilter(_smartTee, "Smart Tee");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add Smart Tee to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add Smart Tee to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Adding Overlay Filter to the graph.");
                hr = _graphBuilderPreview.AddFilter(_overlay, "Overlay Filter");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add Overlay Filter to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add Overlay Filter to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Adding Color Space Converter to the graph.");
                hr = _graphBuilderPreview.AddFilter(_colourConv, "Color Space Converter");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add Color Space Converter to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add Color Space Converter to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Adding VMR filter to the graph.");
                hr = _graphBuilderPreview.AddFilter(_vmr, "vmr");
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not add VMR filter to graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not add VMR filter to graph.\n\n" + DsError.GetErrorText(hr));
                }

                LogUpdate?.Invoke("info: Searching for Crossbar interface.");

                // Search for the crossbar
                object o;
                // Searches upstream of the device's capture pin for a crossbar. The return code is
                // ignored, and o stays null when none is found.
                _captureGraphBuilderPreview.FindInterface(PinCategory.Capture, null,
                    _theDevice, typeof(IAMCrossbar).GUID, out o);
                // The IAMCrossbar object is held as a filter so DisplayCrossBarSettings can show
                // its pages.
                _crossbar = (IBaseFilter)o;

                if (_crossbar != null)
                {
                    LogUpdate?.Invoke("info: Crossbar interface found and added.");
                }
                else
                {
                    LogUpdate?.Invoke("warning: No Crossbar interface found.");
                }

                o = null;

                // Connect all the pins
                LogUpdate?.Invoke("info: Starting to connect pins in the graph.");
                // Capture --> Decompressor
                LogUpdate?.Invoke("info: Connecting pins from capture source to MJPEG Decompressor.");
                // The chain is connected explicitly: device, decompressor, overlay, colour
                // converter, smart tee. DsFindPin.ByDirection counts pins from 0 while this
                // class's GetPin counts from 1, so both pick the first pin in these calls.
                pinOut = DsFindPin.ByDirection(_theDevice, PinDirection.Output, 0);
                pinIn = DsFindPin.ByDirection(_mjpegDecom, PinDirection.Input, 0);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins between capture source and MJPEG Decompressor. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins between the capture source and MJPEG Decompressor " + DsError.GetErrorText(hr));
                }

                // Decompressor --> Overlay Filter
                LogUpdate?.Invoke("info: Connecting pins from MJPEG Decompressor to Overlay Filter.");
                pinOut = DsFindPin.ByDirection(_mjpegDecom, PinDirection.Output, 0);
                pinIn = DsFindPin.ByDirection(_overlay, PinDirection.Input, 0);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins between MJPEG Decompressor and Overlay Filter. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins between the MJPEG Decompressor and the Overlay Filter " + DsError.GetErrorText(hr));
                }

                // Overlay Filter --> CSC
                LogUpdate?.Invoke("info: Connecting pins from Overlay Filter to Color Space Converter.");
                pinOut = DsFindPin.ByDirection(_overlay, PinDirection.Output, 0);
                pinIn = DsFindPin.ByDirection(_colourConv, PinDirection.Input, 0);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins between Overlay Filter and Color Space Converter. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins between the Overlay Filter and Color Space Converter " + DsError.GetErrorText(hr));
                }

                // CSC --> SmartTee
                LogUpdate?.Invoke("info: Connecting pins from Color Space Converter to Smart Tee.");
                pinOut = DsFindPin.ByDirection(_colourConv, PinDirection.Output, 0);
                pinIn = DsFindPin.ByDirection(_smartTee, PinDirection.Input, 0);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins between Color Space Converter and Smart Tee. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins between Color Space Converter and Smart Tee " + DsError.GetErrorText(hr));
                }

                // SmartTee --> Bridge
                LogUpdate?.Invoke("info: Connecting pins from Smart Tee capture branch to bridge.");
                // The tee's first output carries the stream that Record records through the
                // bridge; its second output feeds the renderer.
                pinOut = GetPin(1, _smartTee, PinDirection.Output); // Capture
                pinIn = GetPin(1, _sourceGraphSinkFilter, PinDirection.Input);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins between Smart Tee and capture branch. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins between the Smart Tee and capture branch " + DsError.GetErrorText(hr));
                }

                // SmartTee --> VMR
                LogUpdate?.Invoke("info: Connecting pins from Smart Tee preview branch to VMR.");
                pinOut = GetPin(2, _smartTee, PinDirection.Output); // Preview
                pinIn = GetPin(1, _vmr, PinDirection.Input);
                hr = _graphBuilderPreview.Connect(pinOut, pinIn);
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Failed to connect pins on preview from Smart Tee to VMR. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Failed to connect pins on preview from Smart Tee to VMR " + DsError.GetErrorText(hr));
                }

                // Try to turn off the capture stream
                LogUpdate?.Invoke("info: Attempting to turn off capture stream.");
                // Holds the device's capture stream off until Record starts it. For a pin without
                // IAMStreamControl the cast gives null and the call throws, which only logs a
                // warning.
                hr = _captureGraphBuilderPreview.FindPin(_theDevice, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out pinOut);
                if (hr >= 0 && pinOut != null)
                {
                    try
                    {
                        (pinOut as IAMStreamControl).StartAt(Never, 0);
                        LogUpdate?.Invoke("info: Capture stream turned off successfully.");
                    }
                    catch
                    {
                        LogUpdate?.Invoke("warning: Device does not offer stream control.");
                    }
                }

                LogUpdate?.Invoke("info: Setting up VMR Video Info Header.");
                // Get video sizes etc
                mt = new AMMediaType();
                // The media type of the connected renderer input gives the frame size for
                // FrameWidth and FrameHeight; it is freed in finally.
                pinIn = GetPin(1, _vmr, PinDirection.Input);
                if (pinIn == null)
                {
                    LogUpdate?.Invoke("error: Could not find input pin for VMR.");
                    throw new GenericDsException("Could not find input pin for VMR");
                }
                pinIn.ConnectionMediaType(mt);
                // formatPtr is read as a VideoInfoHeader. The managed copy stays valid after the
                // media type is freed.
                _videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mt.formatPtr, typeof(VideoInfoHeader));

                LogUpdate?.Invoke("info: VMR Video Info Header set up successfully.");

                // Run the graph
                LogUpdate?.Invoke("info: Running the graph.");
                hr = _mediaCtrlPreview.Run();
                if (hr < 0)
                {
                    LogUpdate?.Invoke($"error: Could not run graph. HR: {hr}\nError: {DsError.GetErrorText(hr)}");
                    throw new GenericDsException("Could not run graph, Compressor may be incompatible.\n\n" + DsError.GetErrorText(hr));
                }
                LogUpdate?.Invoke("info: Graph is running.");

                // Inform that system is ready
                Ready?.Invoke();
                LogUpdate?.Invoke("info: Ready event invoked.");
                // _previewing becomes true only after Run succeeds and Ready has been raised, so a
                // throw earlier in the build leaves it false.
                _previewing = true;
                LogUpdate?.Invoke("info: Previewing is now active.");

                // Get overlay interface
                LogUpdate?.Invoke("info: Searching for Overlay interface.");

                // The overlay control interface is looked up by its IID on the overlay filter.
                // Without it, the text and image methods do nothing.
                _captureGraphBuilderPreview.FindInterface(null, null, _overlay, new Guid("{9E3DE05D-0DDC-4d85-86F4-E30639C4BABC}"), out o);
                _iOverlay = o as IUMVideoOverlay;
                if (_iOverlay != null)
                {
                    LogUpdate?.Invoke("info: Overlay interface found and set.");
                }
                else
                {
                    LogUpdate?.Invoke("warning: Overlay interface not found.");
                }

                LogUpdate?.Invoke("info: Setting up overlay image.");
                // Draws the image file from the application's startup folder as overlay image 0;
                // nothing happens when the file is missing.
                OverlayImage(0, Path.Combine(System.Windows.Forms.Application.StartupPath, "soft4.png"), 90, 85, 255);
                LogUpdate?.Invoke("info: Overlay image set.");

                o = null;
            }
            catch (DeviceNotReadyException dnrEx)
            {
                // Device-not-ready and DirectShow failures both raise Offline, tear down, and
                // rethrow as a plain Exception with the original as the inner exception.
                LogUpdate?.Invoke($"error: Device not ready: {dnrEx}\nStackTrace: {dnrEx.StackTrace}");
                Offline?.Invoke();
                DestroyGraph();
                throw new Exception("Device not ready. Please ensure the capture device is connected and operational.", dnrEx);
            }
            catch (GenericDsException dsEx)
            {
                LogUpdate?.Invoke($"error: DirectShow error: {dsEx}\nStackTrace: {dsEx.StackTrace}");
                Offline?.Invoke();
                DestroyGraph();
                throw new Exception("An error occurred in the capture process. Please check the system configuration.", dsEx);
            }
            catch (NotSupportedException nsEx)
            {
                // NotSupportedException is rethrown as it is after the same cleanup.
                LogUpdate?.Invoke($"warning: Not supported operation: {nsEx}\nStackTrace: {nsEx.StackTrace}");
                Offline?.Invoke();
                DestroyGraph();
                throw nsEx;
            }
            catch (COMException comEx)
            {
                // A first COMException turns on VMR7 mode and returns with no preview and no
                // exception, leaving the retry to the caller. A second one, already in VMR7 mode,
                // throws NotSupportedException.
                DestroyGraph();
                _previewing = false;

                if (!_vmr7Mode)
                {
                    _vmr7Mode = true;

                    LogUpdate?.Invoke("warning: Attempting VMR7 mode due to COMException.");
                }
                else
                {
                    LogUpdate?.Invoke($"error: COMException in DirectShow operation: {comEx}\nStackTrace: {comEx.StackTrace}");
                    throw new NotSupportedException("DirectShow error occurred. Please check your capture device and system configuration.");
                }

                return;
            }
            catch (Exception ex)
            {
                // Any other failure tears down and rethrows wrapped, without raising Offline.
                LogUpdate?.Invoke($"error: Unexpected error in Preview: {ex}\nStackTrace: {ex.StackTrace}");
                DestroyGraph();
                _previewing = false;
                throw new Exception("An unexpected error occurred. You could try restarting the application.", ex);
            }
            finally
            {
                // Also runs on the quiet VMR7 return. It frees the media type and releases the
                // pins held in pinIn and pinOut at that point.
                if (mt != null)
                {
                    DsUtils.FreeAMMediaType(mt);
                }
                mt = null;
                if (pinIn != null)
                {
                    Marshal.ReleaseComObject(pinIn);
                }
                pinIn = null;
                if (pinOut != null)
                {
                    Marshal.ReleaseComObject(pinOut);
                }
                pinOut = null;
                GC.Collect();
                LogUpdate?.Invoke("info: Preview cleanup completed.");
            }
        }

        /// <summary>
        /// Unless preventRecursion is set, draws the text as two overlay items: a black copy in the
        /// block font at id, then a white copy in the foreground font at id + 10, with the same
        /// text, size and position. Example: id 3 puts the black copy at 3 and the white one at 13,
        /// the pair that HideText(3) and ShowText(3) toggle. On this path the caller's textColor
        /// and font are replaced.
        /// </summary>
        public void OverlayText(int id, string text, VideoOverlayHelper.Alignment align = VideoOverlayHelper.Alignment.AlignCentre, VideoOverlayHelper.FontStyle style = VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24, Color? textColor = null, int posX = 0, int posY = 0, string font = "Arial Foreground Font", bool textBorder = false, bool preventRecursion = false)
        {
            if (!preventRecursion)
            {
                // id is raised first so that id - 10 in the nested call is the caller's original
                // id.
                id = id + 10;
                OverlayText(id - 10, text, align, style, fontSize, Color.Black, posX, posY, "CustomBlockFont", textBorder, true);
                textColor = Color.White;
                font = "Arial Foreground Font";
            }

            text = text.Replace("  ", "\u200E\u200E}}"); // Fix multiple spaces

            if (_iOverlay != null) _iOverlay.put_Text(id, 0, text);
            if (_iOverlay != null) _iOverlay.put_TextPos(id, posX, posY);
            // The colour is passed as a COLORREF built from red, green and blue, with alpha passed
            // separately. A null colour, possible only with preventRecursion, leaves the item's
            // colour as it was.
            if (textColor != null) if (_iOverlay != null) _iOverlay.put_TextColor(id, VideoOverlayHelper.MakeCOLORREF(((Color)textColor).R, ((Color)textColor).G, ((Color)textColor).B), ((Color)textColor).A);
            if (_iOverlay != null) _iOverlay.put_ShowText(id, true);
            if (_iOverlay != null) _iOverlay.put_TextFont(id, font, fontSize, (int)style);
            if (_iOverlay != null) _iOverlay.put_TextAlignment(id, (int)align);
        }

        /// <summary>
        /// Hides both items of a pair drawn by OverlayText, at id and at id + 10.
        /// </summary>
        public void HideText(int id)
        {
            if (_iOverlay != null) _iOverlay.put_ShowText(id, false);
            if (_iOverlay != null) _iOverlay.put_ShowText(id + 10, false);
        }
        public void ShowText(int id)
        {
            if (_iOverlay != null) _iOverlay.put_ShowText(id, true);
            if (_iOverlay != null) _iOverlay.put_ShowText(id + 10, true);
        }

        /// <summary>
        /// Sets image id to the file and shows it. Nothing happens when the file is missing or no
        /// overlay control exists, and the size is set only when one is given.
        /// </summary>
        public void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null)
        {
            if (File.Exists(imageFile))
            {
                if (_iOverlay != null)
                {
                    _iOverlay.put_Image(id, imageFile);
                    _iOverlay.put_ImagePos(id, posX, posY);
                    _iOverlay.put_ImageAlpha(id, alpha);
                    if (size != null) _iOverlay.put_ImageSize(id, ((Size)size).Width, ((Size)size).Height);
                    _iOverlay.put_ShowImage(id, true);
                }
            }
        }

        public void ReleaseImage(int id)
        {
            if (_iOverlay != null) _iOverlay.put_Image(id, "");
        }

        public void HideImage(int id)
        {
            if (_iOverlay != null) _iOverlay.put_ShowImage(id, false);
        }
        public void ShowImage(int id)
        {
            if (_iOverlay != null) _iOverlay.put_ShowImage(id, true);
        }
        #endregion

        #region Settings Management
        /// <summary>
        /// Stores the device name as the "source" value under the current user's software key named
        /// here, creating the key first if needed; Load reads it back.
        /// </summary>
        private void SaveDevice()
        {
            //Save the device details to the registry.
            RegistryKey rkSelrabex = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SELRABEX", true);
            if (rkSelrabex == null) rkSelrabex = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SELRABEX");
            rkSelrabex.SetValue("source", _deviceName);
            rkSelrabex.Close();
        }

        /// <summary>
        /// Writes the list as an XML string array to the device's file, overwriting any earlier
        /// list; the file name is the device name as it stands.
        /// </summary>
        private void SaveCompressionList(ArrayList al)
        {
            //Save the compression list
            TextWriter tw = new StreamWriter(_settingsSavePath + @"\" + _deviceName + ".xml");
            XmlSerializer xs = new XmlSerializer(typeof(string[]));
            xs.Serialize(tw, al.ToArray(typeof(string)));
            tw.Close();
        }

        /// <summary>
        /// Reads the device's verified list into al, replacing its contents, and drops the names of
        /// compressors no longer installed. Returns false when the file is missing or unreadable,
        /// or when it holds no names, and true otherwise, even when pruning empties the list.
        /// Example: a saved list of A and None, with A uninstalled, becomes just None.
        /// </summary>
        private bool LoadCompressionList(ref ArrayList al)
        {
            try
            {
                // Cleared first, so a missing or unreadable file leaves the caller's list empty.
                al.Clear();
                using (FileStream fs = new FileStream(_settingsSavePath + @"\" + _deviceName + ".xml", FileMode.Open))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(string[]));
                    al.InsertRange(0, (string[])xs.Deserialize(fs));
                }
                if (al.Count < 1)
                {
                    return false;
                }
                else
                {
                    //Ensure all compressors mentioned are still installed
                    bool bRemoved;
                    // Dead names are gathered first and removed after the loop, since al can't
                    // change while it is being enumerated.
                    ArrayList deadCodecs = new ArrayList();
                    foreach (string s in al)
                    {
                        bRemoved = true;
                        // With no compressors installed this inner loop never runs, so every saved
                        // name, "None" included, is dropped.
                        foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory))
                        {
                            // "None" is kept even though it is not a filter name.
                            if (s == d.Name || s == "None")
                            {
                                bRemoved = false;
                                break;
                            }
                        }
                        if (bRemoved)
                        {
                            deadCodecs.Add(s);
                        }
                    }
                    if (deadCodecs.Count > 0)
                    {
                        foreach (string s in deadCodecs)
                        {
                            al.Remove(s);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the compressor name, "None" included, as the "compressor" value in the same key.
        /// </summary>
        private void SaveCompressor()
        {
            //Save the compressor
            RegistryKey rkSelrabex = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SELRABEX", true);
            if (rkSelrabex == null) rkSelrabex = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SELRABEX");
            rkSelrabex.SetValue("compressor", _compressorName);
            rkSelrabex.Close();
        }

        /// <summary>
        /// Binds the device and compressor from the saved registry names. Each name field is
        /// updated only when its filter binds, so a vanished device leaves _theDevice null with the
        /// old name still set, and Preview answers that by picking the first installed device.
        /// Every call site other than the constructor runs DestroyGraph first, which releases and
        /// nulls both fields.
        /// </summary>
        private void Load()
        {
            RegistryKey rkSelrabex = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SELRABEX", true);
            if (rkSelrabex == null) rkSelrabex = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SELRABEX");
            if (rkSelrabex.GetValue("source") != null)
            {
                _theDevice = CreateFilter(FilterCategory.VideoInputDevice, rkSelrabex.GetValue("source").ToString());
                if (_theDevice != null) _deviceName = rkSelrabex.GetValue("source").ToString();
            }

            if (rkSelrabex.GetValue("compressor") != null)
            {
                _theCompressor = CreateFilter(FilterCategory.VideoCompressorCategory, rkSelrabex.GetValue("compressor").ToString());
                if (_theCompressor != null) _compressorName = rkSelrabex.GetValue("compressor").ToString();
            }
        }

        #endregion

        /// <summary>
        /// Tears the graphs down unless a recording is running, in which case it does nothing.
        /// Names and settings are kept, so Preview can rebuild later.
        /// </summary>
        public void Release()
        {
            if (_recording)
            {
                return;
            }
            if (Offline != null)
            {
                Offline();
            }

            this.DestroyGraph();
            GC.Collect();
        }

        /// <summary>
        /// Starts recording to sFile. It checks the device, makes sure a preview runs, and replaces
        /// any earlier recording graph with a new one from the bridge source through the compressor
        /// into an AVI writer. It then takes frame offsets, turns the capture stream on, runs the
        /// graph and bridges it. A second call while recording only logs, and each failure is
        /// logged, tears everything down and is rethrown wrapped.
        /// </summary>
        public void Record(string sFile)
        {
            //Start recording from a capture device.
            // Ensure that recording is not already in progress
            if (_recording)
            {
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Recording is already in progress. Exiting Record method.");
                }
                return;
            }
            if (this.LogUpdate != null)
            {
                LogUpdate("info: Starting recording to file: " + sFile);
            }
            // Go offline as we're switching the state of the graph
            if (Offline != null)
            {
                Offline();
            }

            // Check device availability
            if (!DeviceConnected(_deviceName))
            {
                // This check and its throw sit outside the try block, so no cleanup or preview
                // rebuild follows a missing device; Offline has already been raised.
                if (this.LogUpdate != null)
                {
                    LogUpdate($"error: Device {_deviceName} is not connected. Cannot start recording.");
                }
                throw new DeviceNotReadyException("The device : " + _deviceName + " is no longer connected to the system!");
            }

            AMMediaType mt = null;
            IPin pin = null;
            IPin pin0 = null;
            IFileSinkFilter sink= null;

            // The file name and the watcher baselines are set before the build, so the timer
            // starts from a clean state.
            _sFile = sFile;
            _lastFramesCaptured = 0;
            _lastTempFileSize = 0;

            try
            {
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Preparing for recording setup.");
                }
                // Check if the preview is running, otherwise set it up
                if (!_previewing)
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("info: Preview not active. Setting up preview branch.");
                    }
                    this.DestroyGraph();
                    this.Preview();
                }

                // Reached when Preview returned quietly after switching to VMR7. The finally block
                // then calls Preview again, and that call is the VMR7 attempt.
                if (!_previewing)
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("warning: Unable to start preview. Exiting Record method.");
                    }
                    return;
                }
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Destroying existing capture branch.");
                }
                // Destroy previous capture branch - leaving it there can cause unexpected behaviour
                if (_graphBuilder != null)
                {
                    // Only the recording side is released here; the preview graph, the bridge and
                    // its sink are left in place.
                    Marshal.ReleaseComObject(_graphBuilder);
                }
                _graphBuilder = null;
                _mediaCtrl = null;

                if (_mux != null)
                {
                    Marshal.ReleaseComObject(_mux);
                }
                _mux = null;

                if (_captureGraphBuilder != null)
                {
                    Marshal.ReleaseComObject(_captureGraphBuilder);
                }
                _captureGraphBuilder = null;

                if (_captureRot != null)
                {
                    _captureRot.Dispose();
                    _captureRot = null;
                }
                GC.Collect();//Cleanup any old pipeline elements that Release didn't nail!
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Graph destruction completed. Proceeding with graph setup.");
                }
                // Now starting the capture graph
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Initializing new FilterGraph for recording.");
                }
                _graphBuilder = (IGraphBuilder)new FilterGraph();
                if (_graphBuilder == null)
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("error: Failed to create FilterGraph. DirectShow Not Installed or Damaged.");
                    }
                    throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo FilterGraph.");
                }

                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Creating Capture Graph Builder for recording.");
                }
                _captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
                if (_captureGraphBuilder == null)
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("error: Failed to create CaptureGraphBuilder2. DirectShow Not Installed or Damaged.");
                    }
                    throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo CaptureGraph.");
                }

                _mediaCtrl = (IMediaControl)_graphBuilder;
                if (LogUpdate != null)
                {
                    LogUpdate("info: Attaching FilterGraph to CaptureGraph.");
                }
                DsError.ThrowExceptionForHR(_captureGraphBuilder.SetFiltergraph(_graphBuilder));


                // Add compressor if available
                if (_theCompressor != null)
                {
                    // With no compressor bound, nothing is added and RenderStream below gets no
                    // intermediate filter.
                    if (LogUpdate != null)
                    {
                        LogUpdate("info: Adding compressor filter: " + _compressorName + " to the graph.");
                    }
                    DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(_theCompressor, "The Compressor"));
                    // Only an exact match with this compressor name leaves _xvidSquashed false,
                    // which makes the first timer tick look for a window to close.
                    if (_compressorName == "Xvid MPEG-4 Codec")
                    {
                        _xvidSquashed = false;
                    }
                    else
                    {
                        _xvidSquashed = true;
                    }
                }

                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Additional graph components setup complete. Proceeding with GMFBridge setup.");
                }


                // Attach the capture graph to the bridge
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Setting up GMFBridge for recording.");
                }
                // The bridge source filter is created in the recording graph; it is the upstream
                // end of the stream rendered below.
                DsError.ThrowExceptionForHR(_bridge.InsertSourceFilter(
                         _sourceGraphSinkFilter,
                         _graphBuilder,
                         out _captureGraphSourceFilter));

                // Ensure that no existing file is in the way
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Deleting existing file if it exists: " + sFile);
                }
                // File.Delete does nothing when the file is missing. A file held open elsewhere
                // makes it throw, and the general handler catches that.
                File.Delete(sFile);

                // Try to aquire exclusive access on the outbound file
                if (File.Exists(sFile))
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("error: Another process is using the output file. Unable to gain exclusive access.");
                    }
                    throw new UnauthorizedAccessException("Another process is using the output file.");
                }


                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Creating file writer for recording.");
                }
                // SetOutputFileName adds the AVI writer for sFile to the recording graph and
                // returns it in _mux together with its file sink.
                DsError.ThrowExceptionForHR(_captureGraphBuilder.SetOutputFileName(
                    MediaSubType.Avi, sFile, out _mux, out sink));

                // Render the bridge source through the compressor into the file writer
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Rendering stream for recording.");
                }
                // Rendered from the bridge source, not from the device: the recording graph never
                // holds the device filter.
                if (_captureGraphBuilder.RenderStream(null, null, _captureGraphSourceFilter, _theCompressor, _mux) < 0)
                {
                    if (this.LogUpdate != null)
                    {
                        LogUpdate("error: Could not render the device for recording.");
                    }
                    throw new GenericDsException("Could not render the device. Ensure that the device is connected and not in use.");


                }
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Finalizing recording setup.");
                }

                // Update frame count
                _droppedOffset = RealFrame(true);
                // Both offsets are taken now, so the counters read from zero once recording
                // starts.
                _frameOffset = RealFrame(false);

                // Turn the capture pin back on
                if (_captureGraphBuilderPreview.FindPin(_theDevice, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out pin) >= 0 && pin != null)
                {
                    // StartAt with a null time starts the capture stream at once, undoing the
                    // StartAt(Never) from Preview. The pin is looked up through the preview
                    // builder because the device is in the preview graph.
                    try
                    {
                        (pin as IAMStreamControl)?.StartAt(null, 0);
                    }
                    catch
                    {
                        if (this.LogUpdate != null)
                        {
                            LogUpdate("warning: The pin offers no stream control.");
                        }
                    }
                }

                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Starting capture graph for recording.");
                }
                // The recording graph is run before BridgeGraphs connects the sink to the source,
                // so frames arrive at a running graph.
                DsError.ThrowExceptionForHR(_mediaCtrl.Run());
                DsError.ThrowExceptionForHR(_bridge.BridgeGraphs(_sourceGraphSinkFilter, _captureGraphSourceFilter));

                //Notify external we are recording...
                MediaRecording?.Invoke();

                // The watcher and the flags start only after the bridge is connected, so an
                // earlier failure leaves _recording false.
                _tmrWatcher.Start();
                _previewing = true;
                _recording = true;
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Recording started successfully.");
                }
            }
            catch (DeviceNotReadyException ex)
            {
                // HandleRecordingException always throws, so each handler ends with its wrapping
                // Exception, and the finally block then rebuilds the preview that its DestroyGraph
                // removed.
                HandleRecordingException("Device not ready", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                HandleRecordingException("Unauthorized access", ex);
            }
            catch (GenericDsException ex)
            {
                HandleRecordingException("DirectShow error", ex);
            }
            catch (NotSupportedException ex)
            {
                HandleRecordingException("Not supported", ex);

                throw ex;
            }
            catch (COMException ex)
            {
                HandleRecordingException("COM error", ex);

                throw new NotSupportedException("A COM error occurred during recording. " + Win32.GetVfwError(ex.ErrorCode));
            }
            catch (Exception ex)
            {
                HandleRecordingException("General error", ex);

                throw ex;
            }
            finally
            {
                CleanUpRecordingResources(mt, pin, pin0, sink);
                if (this.LogUpdate != null)
                {
                    LogUpdate("info: Cleanup completed after recording.");
                }
                // After a failure DestroyGraph left no preview, so one is rebuilt here; after
                // success _previewing is true and this is skipped.
                if (!_previewing && _theDevice != null)
                {
                    Preview();
                    if (Ready != null)
                    {
                        Ready();
                    }
                }
            }
        }

        /// <summary>
        /// Logs the failure, raises Offline, tears both graphs down, and throws an Exception whose
        /// message starts with the given label and whose inner exception is the original.
        /// </summary>
        private void HandleRecordingException(string message, Exception ex)
        {
            this.LogUpdate?.Invoke($"error: {message}: {ex.Message}");
            this.Offline?.Invoke();
            this.DestroyGraph();
            throw new Exception(message + ": " + ex.Message, ex);
        }

        /// <summary>
        /// Frees the media type and releases the pins and the file sink, each only when not null,
        /// then forces a collection.
        /// </summary>
        private void CleanUpRecordingResources(AMMediaType mt, IPin pin, IPin pin0, IFileSinkFilter sink)
        {
            if (mt != null)
            {
                DsUtils.FreeAMMediaType(mt);
            }
            if (pin != null)
            {
                Marshal.ReleaseComObject(pin);
            }
            if (pin0 != null)
            {
                Marshal.ReleaseComObject(pin0);
            }

            if (sink != null)
            {
                Marshal.ReleaseComObject(sink);
            }
            GC.Collect();
        }


        /// <summary>
        /// Toggles pause while recording and does nothing otherwise. Pausing disconnects the
        /// bridge, snapshots the counters and pauses the recording graph. Resuming shifts the
        /// offsets so counting continues from the snapshot, runs the graph and reconnects the
        /// bridge.
        /// </summary>
        public void Pause()
        {
            //Deal with pause toggle...
            if (_recording)
            {
                try
                {
                    if (!_paused)
                    {

                        //Halt any updates to the progress bar
                        if (Pausing != null)
                        {
                            Pausing();
                        }

                        //Disconnect brige
                        DsError.ThrowExceptionForHR(_bridge.BridgeGraphs(null, null));

                        // The snapshots are taken while _paused is still false, so they are the
                        // live counts; once _paused is set, the properties return them.
                        _pausedFrames = this.CapturedVideoFrames;
                        _pausedDropped = this.DroppedVideoFrames;

                        DsError.ThrowExceptionForHR(_mediaCtrl.Pause());

                        _paused = true;
                    }
                    else
                    {
                        //Allow Updates to the progress bar
                        MediaRecording?.Invoke();

                        // Frames the device delivered during the pause are left out. Example:
                        // paused at 750 captured with a device total of 2100 at resume gives an
                        // offset of 1350, so CapturedVideoFrames reads 750 and rises from there.
                        _frameOffset = RealFrame(false) - _pausedFrames;
                        _droppedOffset = RealFrame(true) - _pausedDropped;
                        DsError.ThrowExceptionForHR(_mediaCtrl.Run());
                        DsError.ThrowExceptionForHR(_bridge.BridgeGraphs(_sourceGraphSinkFilter, _captureGraphSourceFilter));

                        _paused = false;
                    }
                }
                catch (COMException ex)
                {
                    // Any failure raises Offline and tears both graphs down before throwing, so no
                    // preview runs afterwards until a caller rebuilds one.
                    if (Offline != null)
                    {
                        Offline();
                    }
                    DestroyGraph();
                    throw new NotSupportedException("A COM error occured whilst trying to use DirectShow and DirectX.\nPlease ensure that your capture device is still connectd and operational.\n\nIf available more information follows:\n\n" + Win32.GetVfwError(ex.ErrorCode));
                }
                catch (Exception ex)
                {
                    if (Offline != null)
                    {
                        Offline();
                    }
                    DestroyGraph();
                    throw new Exception("Failure to pause/unpause.\\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// On .NET Framework these attributes let the catch blocks below receive corrupted-state
        /// exceptions such as access violations, which would otherwise pass them by.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        public void Stop()
        {
            //Stop recording
            int hr = 0;
            IPin pin = null;
            // Does nothing unless recording. Otherwise it stops the watcher, disconnects the
            // bridge, stops the recording graph, turns the capture stream off again and raises
            // Ready, while the preview keeps running.
            if (_recording)
            {
                _tmrWatcher.Stop();
                if (Stopping != null)
                {
                    Stopping();
                }
                try
                {
                    // The offsets are brought to the values a resume would set, before the graph
                    // stops.
                    if (_paused)
                    {
                        _frameOffset = RealFrame(false) - _pausedFrames;
                        _droppedOffset = RealFrame(true) - _pausedDropped;
                    }
                    // A throw from BridgeGraphs is ignored and hr keeps its starting value of 0,
                    // so only a failure code returned by the call stops the method here.
                    try
                    {
                        hr = _bridge.BridgeGraphs(null, null);
                    }
                    catch
                    {
                    }
                    DsError.ThrowExceptionForHR(hr);

                    _mediaCtrl.Stop();

                    DsError.ThrowExceptionForHR(hr);
                    // The flags change only after the graph has stopped; an exception before this
                    // point leaves them for DestroyGraph to reset.
                    _recording = false;
                    _paused = false;

                    // A failed pin search throws through DsError and ends in one of the handlers
                    // below.
                    hr = _captureGraphBuilderPreview.FindPin(_theDevice, PinDirection.Output, PinCategory.Capture, MediaType.Video, false, 0, out pin);
                    if (hr >= 0)
                    {
                        try
                        {
                            (pin as IAMStreamControl).StartAt(Never, 0);
                        }
                        catch
                        {
                        }
                    }
                    else
                        DsError.ThrowExceptionForHR(hr);

                    _pausedDropped = 0;
                    _pausedFrames = 0;
                    if (Ready != null)
                    {
                        Ready();
                    }
                }
                catch (DeviceNotReadyException _DNRex)
                {
                    // Every failure raises Offline and tears everything down; a device-not-ready
                    // failure is shown in a message box instead of being thrown.
                    if (Offline != null)
                    {
                        Offline();
                    }
                    DestroyGraph();
                    MessageBox.Show(_DNRex.Message);
                }
                catch (COMException ex)
                {
                    if (Offline != null)
                    {
                        Offline();
                    }
                    DestroyGraph();
                    throw new NotSupportedException("A COM error occured whilst trying to use DirectShow.\nPlease ensure that your capture device is still connected and operational.\n\nIf available more information follows:\n\n" + Win32.GetVfwError(ex.ErrorCode));
                }
                catch (Exception ex)
                {
                    if (Offline != null)
                    {
                        Offline();
                    }
                    DestroyGraph();
                    throw ex;
                }
                finally
                {
                    if (pin != null)
                    {
                        Marshal.ReleaseComObject(pin);
                    }
                    pin = null;
                }
            }
        }

        /// <summary>
        /// Grabs the frame the renderer currently shows and raises CaptureComplete with a clone of
        /// it. It runs only while previewing and not already capturing, and any failure is
        /// swallowed, so no event means no frame.
        /// </summary>
        [STAThread]
        public void CaptureFrame()
        {
            //Capture still frame.
            if (!_captureLock && _previewing)
            {
                _captureLock = true;
                int hr = 0;

                IntPtr pixelsPtr = IntPtr.Zero;
                IntPtr image = IntPtr.Zero;
                Bitmap bmp = null;


                BitmapInfoHeader bmi = new BitmapInfoHeader();

                try
                {

                    // GetCurrentImage returns a packed DIB, a bitmap info header followed by the
                    // pixels, allocated by the renderer and freed in finally with FreeCoTaskMem.
                    if (!_vmr7Mode)
                        hr = _videoWindow.GetCurrentImage(out image);
                    else
                        hr = _videoWindow7.GetCurrentImage(out image);

                    DsError.ThrowExceptionForHR(hr);

                    bmi = (BitmapInfoHeader)Marshal.PtrToStructure(image, typeof(BitmapInfoHeader));

                    // The pixels start bmi.Size bytes after the start of the header; the pointer
                    // arithmetic uses the width of the process's pointers.
                    if (IntPtr.Size == 4)
                    {
                        pixelsPtr = new IntPtr(image.ToInt32() + bmi.Size);
                    }
                    else
                    {
                        pixelsPtr = new IntPtr(image.ToInt64() + bmi.Size);
                    }

                    bmp = new Bitmap(bmi.Width, bmi.Height, PixelFormat.Format32bppRgb);
                    byte[] achDest;
                    BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, bmi.Width, bmi.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                    // ImageSize bytes go first into a managed array and then straight into the
                    // locked bitmap. Example: a 640 x 480 frame at 32 bits per pixel is 640 x 4 x
                    // 480 = 1,228,800 bytes.
                    achDest = new byte[bmi.ImageSize];
                    Marshal.Copy(pixelsPtr, achDest, 0, bmi.ImageSize);
                    Marshal.Copy(achDest, 0, bmd.Scan0, bmi.ImageSize);
                    bmp.UnlockBits(bmd);
                    // Bitmaps from directshow are upside down showing the first line first so we flip to make sense of it.
                    bmp.RotateFlip(RotateFlipType.Rotate180FlipX);

                    // The handler receives a clone and owns it. The local bitmap is disposed
                    // straight after. With no subscriber, no clone is made.
                    CaptureComplete?.Invoke(
                        (Bitmap)bmp.Clone(),
                        this.CapturedVideoFrames,
                        this.CurrentFrame);
                    bmp.Dispose();

                }
                catch
                {
                }
                finally
                {
                    
                    // Frees the DIB and clears _captureLock even after a failure, so the next call
                    // can capture again.
                    try
                    {
                        if (pixelsPtr != IntPtr.Zero)
                        {
                            pixelsPtr = IntPtr.Zero;
                        }

                        if (image != IntPtr.Zero)
                        {
                            Marshal.FreeCoTaskMem(image);
                        }
                        image = IntPtr.Zero;

                        
                        GC.Collect();
                        _captureLock = false;
                    }
                    catch
                    {
                        throw new Exception("Exception deallocating memory");
                    }
                }

            }
        }


        /// <summary>
        /// Repaints the VMR7 surface into the panel's device context. In VMR9 mode _videoWindow7 is
        /// null and nothing happens.
        /// </summary>
        public void RepaintVideo()
        {
            //Must hook this into _pnlPreview.Paint
            //This is currently the paint event handler of the preview panel...
            if (_videoWindow7 != null)
            {
                IntPtr hdc = IntPtr.Zero;
                // The DC is fetched for the panel window and released after the repaint, even when
                // the repaint throws.
                hdc = Win32.GetDC(_pnlPreview.Handle.ToInt32());

                if (hdc != IntPtr.Zero)
                {
                    try
                    {
                        _videoWindow7.RepaintVideo(_pnlPreview.Handle, hdc);
                    }
                    catch
                    {
                    }
                }

                Win32.ReleaseDC(_pnlPreview.Handle.ToInt32(), hdc);

                if (hdc != IntPtr.Zero)
                {
                    hdc = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Runs every 100 ms. While recording and not paused, every 50th tick compares the captured
        /// frame count and file size with the values from the previous 50th tick. No new frames or
        /// a negative count stops the recording, a file that did not grow also stops it, and fewer
        /// than 15 new frames shows a quality warning. The counter resets every 50 ticks whether
        /// recording or not.
        /// </summary>
        private void tmrWatcher_Tick(object sender, EventArgs e)
        {
            // Record doesn't reset this counter, so the first window of a recording can be shorter
            // than 5 seconds.
            _monitorCount++;
            if (_recording && !_paused)
            {
                // The file size is read on each tick but only used on the 50th.
                FileInfo fi = new FileInfo(_sFile);
                if (!_xvidSquashed)
                {
                    try
                    {
                        // Looks for a window by caption and destroys it if found; failures are
                        // ignored, and this runs once per recording.
                        IntPtr pRefSub = WindowUtil.FindWindowByCaption(IntPtr.Zero, "Xvid Status");
                        if (pRefSub != IntPtr.Zero)
                        {
                            WindowUtil.DestroyWindow(pRefSub);
                        }
                    }
                    catch
                    {
                    }
                    _xvidSquashed = true;
                }
                //Check out how many frames have been captured in the last 5 seconds.
                //If less than 1/s it will be important to tell the operator about it.

                //Special case for dropping of recording...
                if (_lastFramesCaptured != 0 && _lastTempFileSize > 0 && _monitorCount == 50)
                {
                    // The checks run only once baselines exist, and a first window with no
                    // captured frames leaves _lastFramesCaptured at 0, which keeps them off.
                    // Example: a baseline of 750 with the count still at 750 means no frames in 5
                    // seconds.
                    if (CapturedVideoFrames - _lastFramesCaptured == 0 || CapturedVideoFrames < 0)
                    {
                        //Drop recording - there's something badly wrong...
                        try
                        {
                            // Stop, teardown and rebuild are attempted and their errors ignored.
                            // The message appears either way, and because _recording is now false,
                            // later ticks skip these checks.
                            this.Stop();
                            this.DestroyGraph();
                            this.Preview();
                        }
                        catch
                        {
                        }
                        MessageBox.Show("Recording has been stopped, no frames have been captured for five seconds or more.\n"
                            + "Please check that your connections are intact, and that you have not run out of disk space.\n\nSome compressors can cause this behaviour if the computer system is not fast enough to handle on the fly compression.\n"
                            + "This is especially the case with high bandwidth capture formats such as DV Video.\nTry changing the compressor and in the case of high bandwith video try no compressor.");

                    }
                    else if (_lastTempFileSize == fi.Length)
                    {
                        //Drop recording - stopped writing to file, out of disk space. 
                        try
                        {
                            // The same recovery runs when the frame count rose but the file length
                            // equals the one from the previous check.
                            this.Stop();
                            this.DestroyGraph();
                            this.Preview();
                        }
                        catch
                        {
                        }
                        MessageBox.Show("Recording has been stopped, the capture file has not grown for 5 seconds (Out of Disk Space).\n"
                            + "Please check that your connections are intact, and that you have not run out of disk space.\n\nSome compressors can cause this behaviour if the computer system is not fast enough to handle on the fly compression.\n"
                            + "This is especially the case with high bandwidth capture formats such as DV Video.\nTry changing the compressor and in the case of high bandwith video try no compressor.");

                    }
                    else if ((CapturedVideoFrames - _lastFramesCaptured) < 15 && !_bQualityDisplayed)
                    {
                        //Just flag quality issue to user...
                        _bQualityDisplayed = true;
                        // MessageBox.Show is modal but keeps pumping messages, so ticks continue
                        // while it is open; the flag keeps a second warning from stacking up, and
                        // clearing it afterwards allows a new warning in a later window. 15 frames
                        // in 5 seconds is the 3 frames per second the message names.
                        MessageBox.Show("There is a Quality Control Issue.\n\nless than 3 frames per second have been captured for five seconds or more.\nIt is recommended that you halt the recording process.\n\n"
                            + "Please check that your connections are intact, and that you have not run out of disk space.\n\nSome compressors can cause this behaviour if the computer system is not fast enough to handle on the fly compression.\n"
                            + "This is especially the case with high bandwidth capture formats such as DV Video.\nTry changing the compressor and in the case of high bandwith video try no compressor.");
                        _bQualityDisplayed = false;
                    }
                }

                // These baselines are taken in every 50th-tick window, the first one included, so
                // the next comparison covers the following 5 seconds.
                if (_monitorCount == 50)
                {
                    _lastFramesCaptured = CapturedVideoFrames;
                    _lastTempFileSize = fi.Length;
                }
            }
            // Reset at 50 after both checks above have seen it, so each window is 50 ticks long.
            if (_monitorCount == 50)
            {
                _monitorCount = 0;
            }
        }
    }
}
