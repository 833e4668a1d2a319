// Stand-in for the DirectShow filter graph manager, the capture graph builder and the base of the
// filters and pins: graphs that connect pins by media type, render a pin through the filters in
// the graph, change state in order (downstream first on the way up, upstream first on the way
// down) and keep the stream clock; frames move on the sources' own threads under Engine.Lock.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DirectShowLib
{
	internal enum FilterState { Stopped, Paused, Running }

	/// <summary>Frames and state changes of every graph are serialised on this lock.</summary>
	internal static class Engine
	{
		public static readonly object Lock = new object();
	}

	/// <summary>A source whose position can be set (the AVI file source).</summary>
	internal interface ISeekableSource
	{
		double Duration { get; }
		double Position { get; }
		void Seek(double seconds);
		int SetRate(double rate);
		/// <summary>Delivers the frame at the current position (the graph is paused).</summary>
		void Cue();
	}

	/// <summary>The base of the stand-in's filters: pins, name, graph membership and state.</summary>
	public abstract class StandInFilter : DsComObject, IBaseFilter
	{
		private readonly List<StandInPin> _pins = new List<StandInPin>();
		private FilterState _state = FilterState.Stopped;

		internal StandInFilter(string name)
		{
			Name = name;
		}

		internal string Name { get; set; }

		internal FilterGraph Graph { get; set; }

		internal FilterState State { get { return _state; } }

		internal List<StandInPin> Pins { get { return _pins; } }

		internal StandInPin AddPin(string name, PinDirection direction, Guid category = default(Guid))
		{
			return AddPin(new StandInPin(this, name, direction, category));
		}

		internal StandInPin AddPin(StandInPin pin)
		{
			_pins.Add(pin);
			return pin;
		}

		internal StandInPin FirstPin(PinDirection direction, bool unconnected)
		{
			return _pins.FirstOrDefault(p => p.Direction == direction && (!unconnected || p.Peer == null));
		}

		internal bool Implements(Guid iid)
		{
			return Implements(this, iid);
		}

		/// <summary>Whether the stand-in object (a filter or a pin) offers the interface.</summary>
		internal static bool Implements(object o, Guid iid)
		{
			return o.GetType().GetInterfaces().Any(i => i.GUID == iid);
		}

		/// <summary>Whether the input pin takes this type.</summary>
		internal virtual bool Accepts(StandInPin input, VideoFormat format)
		{
			return format.IsVideo && (format.BitCount == 24 || format.BitCount == 32);
		}

		/// <summary>The type an output pin offers: by default what the first input receives.</summary>
		internal virtual VideoFormat OfferedFormat(StandInPin output)
		{
			StandInPin input = FirstPin(PinDirection.Input, false);
			return input == null ? null : input.Format;
		}

		/// <summary>A frame arriving on an input pin; by default it is passed on unchanged.</summary>
		internal virtual void Receive(StandInPin input, Frame frame)
		{
			Deliver(frame);
		}

		/// <summary>Passes a frame to every connected output's downstream filter that is not stopped.</summary>
		internal void Deliver(Frame frame)
		{
			foreach (StandInPin pin in _pins)
			{
				StandInPin peer = pin.Peer;
				if (pin.Direction == PinDirection.Output && peer != null && peer.Filter.State != FilterState.Stopped)
					peer.Filter.Receive(peer, frame);
			}
		}

		internal void SetState(FilterState state)
		{
			FilterState old = _state;
			_state = state;
			if (old != state)
				StateChanged(old, state);
		}

		/// <summary>Called under Engine.Lock when the state changes.</summary>
		internal virtual void StateChanged(FilterState from, FilterState to) { }

		public int EnumPins(out IEnumPins ppEnum)
		{
			ppEnum = new PinEnumerator(_pins.ToArray());
			return HResult.S_OK;
		}

		public int QueryFilterInfo(out FilterInfo pInfo)
		{
			pInfo = new FilterInfo { achName = Name, pGraph = Graph };
			return HResult.S_OK;
		}
	}

	internal class StandInPin : DsComObject, IPin
	{
		internal StandInPin(StandInFilter filter, string name, PinDirection direction, Guid category)
		{
			Filter = filter;
			Name = name;
			Direction = direction;
			Category = category;
		}

		internal StandInFilter Filter { get; }

		internal string Name { get; }

		internal PinDirection Direction { get; }

		internal Guid Category { get; }

		internal StandInPin Peer { get; set; }

		/// <summary>The connection's media type while connected.</summary>
		internal VideoFormat Format { get; set; }

		public int QueryDirection(out PinDirection pPinDir)
		{
			pPinDir = Direction;
			return HResult.S_OK;
		}

		public int QueryPinInfo(out PinInfo pInfo)
		{
			pInfo = new PinInfo { filter = Filter.Graph == null ? Filter : Filter.Graph.Published(Filter), dir = Direction, name = Name };
			return HResult.S_OK;
		}

		public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
		{
			VideoFormat offered = Direction == PinDirection.Output ? Filter.OfferedFormat(this) : Format;
			ppEnum = new MediaTypeEnumerator(offered == null ? new VideoFormat[0] : new[] { offered });
			return HResult.S_OK;
		}

		public int ConnectionMediaType(AMMediaType pmt)
		{
			if (pmt == null)
				return HResult.E_POINTER;
			VideoFormat format = Format;
			if (Peer == null || format == null)
				return HResult.VFW_E_NOT_CONNECTED;
			format.ToMediaType(pmt);
			return HResult.S_OK;
		}
	}

	internal sealed class PinEnumerator : DsComObject, IEnumPins
	{
		private readonly IPin[] _items;
		private int _next;

		internal PinEnumerator(IPin[] items) { _items = items; }

		public int Next(int cPins, IPin[] ppPins, out int pcFetched)
		{
			pcFetched = 0;
			while (pcFetched < cPins && _next < _items.Length)
				ppPins[pcFetched++] = _items[_next++];
			return pcFetched == cPins ? HResult.S_OK : HResult.S_FALSE;
		}
	}

	internal sealed class FilterEnumerator : DsComObject, IEnumFilters
	{
		private readonly IBaseFilter[] _items;
		private int _next;

		internal FilterEnumerator(IBaseFilter[] items) { _items = items; }

		public int Next(int cFilters, IBaseFilter[] ppFilter, out int pcFetched)
		{
			pcFetched = 0;
			while (pcFetched < cFilters && _next < _items.Length)
				ppFilter[pcFetched++] = _items[_next++];
			return pcFetched == cFilters ? HResult.S_OK : HResult.S_FALSE;
		}
	}

	internal sealed class MediaTypeEnumerator : DsComObject, IEnumMediaTypes
	{
		private readonly VideoFormat[] _items;
		private int _next;

		internal MediaTypeEnumerator(VideoFormat[] items) { _items = items; }

		public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, out int pcFetched)
		{
			pcFetched = 0;
			while (pcFetched < cMediaTypes && _next < _items.Length)
			{
				AMMediaType mt = new AMMediaType();
				_items[_next++].ToMediaType(mt);
				ppMediaTypes[pcFetched++] = mt;
			}
			return pcFetched == cMediaTypes ? HResult.S_OK : HResult.S_FALSE;
		}
	}

	/// <summary>
	/// The filter graph manager. Position and duration come from a file source in the graph, else the
	/// position is the stream time (time spent running since the last stop); IVideoWindow and
	/// IQualProp go to the graph's video renderer.
	/// </summary>
	public class FilterGraph : DsComObject, IGraphBuilder, IMediaControl, IMediaEvent, IMediaPosition, IVideoWindow, IQualProp
	{
		private readonly List<StandInFilter> _filters = new List<StandInFilter>();
		private FilterState _state = FilterState.Stopped;
		private readonly Stopwatch _clock = Stopwatch.StartNew();
		private TimeSpan _streamTime = TimeSpan.Zero;
		private TimeSpan _runSince;

		internal List<StandInFilter> Filters { get { return _filters; } }

		/// <summary>
		/// The reference to a filter of this graph that its creator holds. Under Mono a filter's own
		/// "this" is not that reference (it compares Equal, not ==, and Marshal.ReleaseComObject
		/// refuses it), so what the stand-in hands out goes through here.
		/// </summary>
		internal StandInFilter Published(StandInFilter filter)
		{
			return _filters.FirstOrDefault(f => f.Equals(filter)) ?? filter;
		}

		#region IGraphBuilder

		public int AddFilter(IBaseFilter pFilter, string pName)
		{
			StandInFilter filter = pFilter as StandInFilter;
			if (filter == null)
				return HResult.E_POINTER;
			if (filter.Graph == this)
				return HResult.E_INVALIDARG;
			// The stand-in cannot see COM releases: a filter still listed by a graph its caller has
			// released leaves that graph now, as it would have when the graph was destroyed.
			if (filter.Graph != null)
				filter.Graph.RemoveFilter(filter);
			string name = string.IsNullOrEmpty(pName) ? filter.Name : pName;
			string unique = name;
			for (int n = 1; _filters.Any(f => f.Name == unique); n++)
				unique = name + " " + n.ToString("0000");
			filter.Name = unique;
			filter.Graph = this;
			_filters.Add(filter);
			return unique == name ? HResult.S_OK : 0x0004022D; // VFW_S_DUPLICATE_NAME
		}

		public int RemoveFilter(IBaseFilter pFilter)
		{
			StandInFilter filter = pFilter as StandInFilter;
			if (filter == null || filter.Graph != this)
				return HResult.VFW_E_NOT_FOUND;
			lock (Engine.Lock)
			{
				foreach (StandInPin pin in filter.Pins)
					Disconnect(pin);
				filter.SetState(FilterState.Stopped);
				_filters.Remove(filter);
				filter.Graph = null;
			}
			return HResult.S_OK;
		}

		public int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter)
		{
			ppFilter = null;
			AviFileSource source;
			int hr = AviFileSource.Open(lpcwstrFileName, out source);
			if (hr < 0)
				return hr;
			hr = AddFilter(source, string.IsNullOrEmpty(lpcwstrFilterName) ? lpcwstrFileName : lpcwstrFilterName);
			if (hr >= 0)
				ppFilter = source;
			return hr;
		}

		/// <summary>
		/// Connects the pin to a free input of a filter already in the graph that takes its type,
		/// transforms before renderers, and renders the transform's outputs in turn; with no such
		/// filter a default video renderer is added.
		/// </summary>
		public int Render(IPin ppinOut)
		{
			StandInPin pin = ppinOut as StandInPin;
			if (pin == null)
				return HResult.E_POINTER;
			if (pin.Direction != PinDirection.Output || pin.Filter.Graph != this)
				return HResult.E_INVALIDARG;
			if (pin.Peer != null)
				return HResult.VFW_E_ALREADY_CONNECTED;
			VideoFormat format = pin.Filter.OfferedFormat(pin);
			if (format == null || !format.IsVideo)
				return HResult.VFW_E_CANNOT_RENDER;
			foreach (bool transforms in new[] { true, false })
			{
				foreach (StandInFilter filter in _filters.ToArray())
				{
					bool isTransform = filter.FirstPin(PinDirection.Output, false) != null;
					if (filter.Equals(pin.Filter) || isTransform != transforms)
						continue;
					StandInPin input = filter.FirstPin(PinDirection.Input, true);
					if (input == null || Connect(pin, input) < 0)
						continue;
					if (!transforms)
						return HResult.S_OK;
					int hr = HResult.S_OK;
					foreach (StandInPin output in filter.Pins.Where(p => p.Direction == PinDirection.Output && p.Peer == null).ToArray())
						hr = Math.Min(hr, Render(output));
					return hr;
				}
			}
			VideoRenderer renderer = new VideoRenderer();
			AddFilter(renderer, "Video Renderer");
			int result = Connect(pin, renderer.FirstPin(PinDirection.Input, true));
			if (result < 0)
				RemoveFilter(renderer);
			return result < 0 ? HResult.VFW_E_CANNOT_RENDER : result;
		}

		/// <summary>Connects directly when the input takes what the output offers.</summary>
		public int Connect(IPin ppinOut, IPin ppinIn)
		{
			StandInPin output = ppinOut as StandInPin, input = ppinIn as StandInPin;
			if (output == null || input == null)
				return HResult.E_POINTER;
			if (output.Direction != PinDirection.Output || input.Direction != PinDirection.Input)
				return HResult.E_INVALIDARG;
			if (output.Peer != null || input.Peer != null)
				return HResult.VFW_E_ALREADY_CONNECTED;
			if (output.Filter.Graph != this || input.Filter.Graph != this)
				return HResult.VFW_E_NOT_IN_GRAPH;
			if (_state != FilterState.Stopped)
				return unchecked((int)0x80040224); // VFW_E_NOT_STOPPED
			VideoFormat format = output.Filter.OfferedFormat(output);
			if (format == null)
				return HResult.VFW_E_NO_ACCEPTABLE_TYPES;
			if (!input.Filter.Accepts(input, format))
				return HResult.VFW_E_CANNOT_CONNECT;
			lock (Engine.Lock)
			{
				output.Peer = input;
				input.Peer = output;
				output.Format = input.Format = format;
			}
			return HResult.S_OK;
		}

		private static void Disconnect(StandInPin pin)
		{
			StandInPin peer = pin.Peer;
			if (peer != null)
			{
				peer.Peer = null;
				peer.Format = null;
			}
			pin.Peer = null;
			pin.Format = null;
		}

		public int EnumFilters(out IEnumFilters ppEnum)
		{
			ppEnum = new FilterEnumerator(_filters.ToArray());
			return HResult.S_OK;
		}

		#endregion

		#region IMediaControl

		/// <summary>The filters from the sources downstream.</summary>
		private List<StandInFilter> Upstream_First()
		{
			List<StandInFilter> order = new List<StandInFilter>();
			Dictionary<StandInFilter, int> waiting = _filters.ToDictionary(f => f, f => f.Pins.Count(p => p.Direction == PinDirection.Input && p.Peer != null && _filters.Contains(p.Peer.Filter)));
			Queue<StandInFilter> ready = new Queue<StandInFilter>(_filters.Where(f => waiting[f] == 0));
			while (ready.Count > 0)
			{
				StandInFilter f = ready.Dequeue();
				order.Add(f);
				foreach (StandInPin p in f.Pins.Where(p => p.Direction == PinDirection.Output && p.Peer != null))
				{
					StandInFilter next = p.Peer.Filter;
					if (waiting.ContainsKey(next) && --waiting[next] == 0)
						ready.Enqueue(next);
				}
			}
			order.AddRange(_filters.Except(order));
			return order;
		}

		private void ChangeState(FilterState to)
		{
			lock (Engine.Lock)
			{
				FilterState from = _state;
				if (from == to)
					return;
				List<StandInFilter> order = Upstream_First();
				if (to != FilterState.Stopped)
					order.Reverse();
				if (from == FilterState.Running)
					_streamTime += _clock.Elapsed - _runSince;
				if (to == FilterState.Running)
					_runSince = _clock.Elapsed;
				if (to == FilterState.Stopped)
					_streamTime = TimeSpan.Zero;
				_state = to;
				foreach (StandInFilter f in order)
					f.SetState(to);
				// Leaving Stopped for Paused cues the current frame of each file source.
				if (from == FilterState.Stopped && to == FilterState.Paused)
				{
					foreach (ISeekableSource source in _filters.OfType<ISeekableSource>())
						source.Cue();
				}
			}
		}

		public int Run()
		{
			if (_state == FilterState.Stopped)
				ChangeState(FilterState.Paused);
			ChangeState(FilterState.Running);
			return HResult.S_OK;
		}

		public int Pause()
		{
			ChangeState(FilterState.Paused);
			return HResult.S_OK;
		}

		public int Stop()
		{
			ChangeState(FilterState.Stopped);
			return HResult.S_OK;
		}

		/// <summary>Cues the frame at the current position, then stops.</summary>
		public int StopWhenReady()
		{
			ChangeState(FilterState.Paused);
			ChangeState(FilterState.Stopped);
			return HResult.S_OK;
		}

		#endregion

		#region IMediaPosition

		private ISeekableSource Seekable { get { return _filters.OfType<ISeekableSource>().FirstOrDefault(); } }

		private double StreamTime
		{
			get
			{
				lock (Engine.Lock)
					return (_streamTime + (_state == FilterState.Running ? _clock.Elapsed - _runSince : TimeSpan.Zero)).TotalSeconds;
			}
		}

		public int get_Duration(out double pLength)
		{
			ISeekableSource source = Seekable;
			pLength = source == null ? 0 : source.Duration;
			return source == null ? HResult.E_NOTIMPL : HResult.S_OK;
		}

		/// <summary>While paused the frame at the new position is shown at once.</summary>
		public int put_CurrentPosition(double llTime)
		{
			ISeekableSource source = Seekable;
			if (source == null)
				return HResult.E_NOTIMPL;
			lock (Engine.Lock)
			{
				source.Seek(llTime);
				if (_state == FilterState.Paused)
					source.Cue();
			}
			return HResult.S_OK;
		}

		public int get_CurrentPosition(out double pllTime)
		{
			ISeekableSource source = Seekable;
			pllTime = source == null ? StreamTime : source.Position;
			return HResult.S_OK;
		}

		public int put_Rate(double dRate)
		{
			ISeekableSource source = Seekable;
			if (source == null)
				return HResult.E_NOTIMPL;
			return source.SetRate(dRate);
		}

		#endregion

		#region IVideoWindow and IQualProp of the graph's renderer

		private T Renderer<T>() where T : class
		{
			return _filters.OfType<T>().FirstOrDefault();
		}

		public int put_WindowStyle(WindowStyle windowStyle)
		{
			IVideoWindow w = Renderer<IVideoWindow>();
			return w == null ? HResult.E_NOINTERFACE : w.put_WindowStyle(windowStyle);
		}

		public int put_Visible(OABool visible)
		{
			IVideoWindow w = Renderer<IVideoWindow>();
			return w == null ? HResult.E_NOINTERFACE : w.put_Visible(visible);
		}

		public int SetWindowPosition(int left, int top, int width, int height)
		{
			IVideoWindow w = Renderer<IVideoWindow>();
			return w == null ? HResult.E_NOINTERFACE : w.SetWindowPosition(left, top, width, height);
		}

		public int put_Owner(IntPtr owner)
		{
			IVideoWindow w = Renderer<IVideoWindow>();
			return w == null ? HResult.E_NOINTERFACE : w.put_Owner(owner);
		}

		public int get_FramesDrawn(out int pcFramesDrawn)
		{
			pcFramesDrawn = 0;
			IQualProp q = Renderer<IQualProp>();
			return q == null ? HResult.E_NOINTERFACE : q.get_FramesDrawn(out pcFramesDrawn);
		}

		public int get_AvgFrameRate(out int piAvgFrameRate)
		{
			piAvgFrameRate = 0;
			IQualProp q = Renderer<IQualProp>();
			return q == null ? HResult.E_NOINTERFACE : q.get_AvgFrameRate(out piAvgFrameRate);
		}

		#endregion
	}

	/// <summary>
	/// Builds capture graphs: the AVI file writer, capture streams through a compressor, and the
	/// search for a filter's interfaces and pins.
	/// </summary>
	public class CaptureGraphBuilder2 : DsComObject, ICaptureGraphBuilder2
	{
		private FilterGraph _graph;

		public int SetFiltergraph(IGraphBuilder pfg)
		{
			FilterGraph graph = pfg as FilterGraph;
			if (graph == null)
				return HResult.E_POINTER;
			if (_graph != null)
				return HResult.E_UNEXPECTED;
			_graph = graph;
			return HResult.S_OK;
		}

		private FilterGraph Graph
		{
			get
			{
				if (_graph == null)
					_graph = new FilterGraph();
				return _graph;
			}
		}

		/// <summary>Adds an AVI mux and a file writer connected to it; the file is made when the graph runs.</summary>
		public int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink)
		{
			ppbf = null;
			ppSink = null;
			if (pType != MediaSubType.Avi)
				return HResult.E_INVALIDARG;
			if (string.IsNullOrEmpty(lpstrFile))
				return HResult.E_POINTER;
			AviMux mux = new AviMux();
			FileWriter writer = new FileWriter(lpstrFile);
			int hr = Graph.AddFilter(mux, "AVI Mux");
			if (hr >= 0)
				hr = Graph.AddFilter(writer, "File Writer");
			if (hr >= 0)
				hr = Graph.Connect(mux.FirstPin(PinDirection.Output, true), writer.FirstPin(PinDirection.Input, true));
			if (hr < 0)
				return hr;
			ppbf = mux;
			ppSink = writer;
			return HResult.S_OK;
		}

		/// <summary>
		/// Searches as DirectShow does. With no category: the filter, its pins, then the filters
		/// downstream and upstream of it with their pins. LOOK_DOWNSTREAM_ONLY or LOOK_UPSTREAM_ONLY:
		/// only what lies beyond the filter's output or input pins, not the filter or its own pins. A
		/// pin category: the filter's output pin of that category (and major type, when given), then
		/// what lies downstream of it. An analog capture filter's crossbar is found from the filter.
		/// </summary>
		public int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pbf, Guid riid, out object ppint)
		{
			ppint = null;
			StandInFilter start = pbf as StandInFilter;
			if (start == null)
			{
				ppint = Graph.Filters.FirstOrDefault(f => f.Implements(riid));
				return ppint == null ? HResult.E_NOINTERFACE : HResult.S_OK;
			}
			Guid category = pCategory;
			bool upOnly = category == FindDirection.UpstreamOnly, downOnly = category == FindDirection.DownstreamOnly;
			if (category == Guid.Empty && start.Implements(riid))
			{
				ppint = start;
				return HResult.S_OK;
			}
			AnalogCaptureFilter analog = start as AnalogCaptureFilter;
			if (analog != null && riid == typeof(IAMCrossbar).GUID)
			{
				StandInFilter crossbar = analog.Crossbar;
				if (crossbar.Graph == null && start.Graph != null)
					start.Graph.AddFilter(crossbar, crossbar.Name);
				ppint = crossbar;
				return HResult.S_OK;
			}
			Func<StandInPin, bool> has = p => StandInFilter.Implements(p, riid);
			IEnumerable<StandInPin> first = start.Pins.Where(p => upOnly ? p.Direction == PinDirection.Input : !downOnly || p.Direction == PinDirection.Output);
			IPin categoryPin;
			if (category != Guid.Empty && !upOnly && !downOnly)
				first = FindPin(start, PinDirection.Output, category, pType, false, 0, out categoryPin) < 0 ? new StandInPin[0] : new[] { (StandInPin)categoryPin };
			if (!upOnly && !downOnly)
				ppint = first.FirstOrDefault(has);
			HashSet<StandInFilter> seen = new HashSet<StandInFilter> { start };
			Queue<StandInPin> next = new Queue<StandInPin>(first);
			while (ppint == null && next.Count > 0)
			{
				StandInPin pin = next.Dequeue(), peer = pin.Peer;
				if (peer == null || !seen.Add(peer.Filter))
					continue;
				StandInFilter filter = peer.Filter;
				if (filter.Implements(riid))
					ppint = filter.Graph == null ? filter : filter.Graph.Published(filter);
				else
					ppint = filter.Pins.FirstOrDefault(has);
				foreach (StandInPin onward in filter.Pins.Where(p => p.Direction == pin.Direction))
					next.Enqueue(onward);
			}
			return ppint == null ? HResult.E_NOINTERFACE : HResult.S_OK;
		}

		/// <summary>
		/// Connects the source's pin of the category (or its first free output) through the
		/// compressor, when there is one, to the renderer or mux.
		/// </summary>
		public int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
		{
			StandInPin from = pSource as StandInPin;
			if (from == null)
			{
				IPin pin;
				if (FindPin(pSource, PinDirection.Output, PinCategory, MediaType, true, 0, out pin) < 0)
					return HResult.VFW_E_NOT_FOUND;
				from = (StandInPin)pin;
			}
			StandInFilter compressor = pfCompressor as StandInFilter, renderer = pfRenderer as StandInFilter;
			int hr;
			if (compressor != null)
			{
				StandInPin compressorIn = compressor.FirstPin(PinDirection.Input, true);
				if (compressorIn == null)
					return HResult.VFW_E_CANNOT_CONNECT;
				if ((hr = Graph.Connect(from, compressorIn)) < 0)
					return hr;
				from = compressor.FirstPin(PinDirection.Output, true);
				if (from == null)
					return HResult.VFW_E_CANNOT_CONNECT;
			}
			if (renderer == null)
				return Graph.Render(from);
			StandInPin rendererIn = renderer.FirstPin(PinDirection.Input, true);
			return rendererIn == null ? HResult.VFW_E_CANNOT_CONNECT : Graph.Connect(from, rendererIn);
		}

		public int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int ZeroBasedIndex, out IPin ppPin)
		{
			ppPin = null;
			StandInFilter filter = pSource as StandInFilter;
			if (filter == null)
				return HResult.E_POINTER;
			Guid category = PinCategory, type = MediaType;
			foreach (StandInPin pin in filter.Pins)
			{
				if (pin.Direction != pindir || (fUnconnected && pin.Peer != null))
					continue;
				if (category != Guid.Empty && pin.Category != category)
					continue;
				if (type != Guid.Empty)
				{
					VideoFormat format = pin.Direction == PinDirection.Output ? filter.OfferedFormat(pin) : pin.Format;
					if (format == null || format.MajorType != type)
						continue;
				}
				if (ZeroBasedIndex-- == 0)
				{
					ppPin = pin;
					return HResult.S_OK;
				}
			}
			return HResult.VFW_E_NOT_FOUND;
		}
	}
}
