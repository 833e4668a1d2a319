// Stand-in for the GMFBridge (GDCL's graph bridge): a sink filter in one graph hands its frames to
// a source filter in another graph while the two are bridged and the second graph runs.
using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace DirectShowLib.GDCL
{
	public enum EFormatType { MuxInputs, Uncompressed, Any }

	public interface IGmfBridgeController
	{
		int AddStream(bool bVideo, EFormatType AllowedTypes, bool bDiscardUnconnected);
		int InsertSinkFilter(IGraphBuilder pGraph, out IBaseFilter ppFilter);
		int InsertSourceFilter(IBaseFilter pUnkSourceGraphSinkFilter, IGraphBuilder pRenderGraph, out IBaseFilter ppFilter);
		int BridgeGraphs(IBaseFilter pSourceGraphSinkFilter, IBaseFilter pRenderGraphSourceFilter);
	}

	public class GMFBridgeController : DsComObject, IGmfBridgeController
	{
		private int _streams;
		private BridgeSink _sink;

		/// <summary>Only video streams are carried.</summary>
		public int AddStream(bool bVideo, EFormatType AllowedTypes, bool bDiscardUnconnected)
		{
			if (!bVideo)
				return HResult.E_NOTIMPL;
			_streams++;
			return HResult.S_OK;
		}

		public int InsertSinkFilter(IGraphBuilder pGraph, out IBaseFilter ppFilter)
		{
			ppFilter = null;
			if (_streams == 0)
				return HResult.E_UNEXPECTED;
			if (pGraph == null)
				return HResult.E_POINTER;
			BridgeSink sink = new BridgeSink(this, _streams);
			int hr = pGraph.AddFilter(sink, "GMFBridge Sink");
			if (hr < 0)
				return hr;
			_sink = sink;
			ppFilter = sink;
			return HResult.S_OK;
		}

		/// <summary>The source offers what the sink's first input receives, so the sink must be connected.</summary>
		public int InsertSourceFilter(IBaseFilter pUnkSourceGraphSinkFilter, IGraphBuilder pRenderGraph, out IBaseFilter ppFilter)
		{
			ppFilter = null;
			BridgeSink sink = pUnkSourceGraphSinkFilter as BridgeSink;
			if (sink == null || sink.Controller != this || pRenderGraph == null)
				return HResult.E_INVALIDARG;
			StandInPin input = sink.FirstPin(PinDirection.Input, false);
			if (input.Peer == null)
				return HResult.VFW_E_NOT_CONNECTED;
			BridgeSource source = new BridgeSource(input.Format);
			int hr = pRenderGraph.AddFilter(source, "GMFBridge Source");
			if (hr < 0)
				return hr;
			ppFilter = source;
			return HResult.S_OK;
		}

		/// <summary>(null, null) unbridges.</summary>
		public int BridgeGraphs(IBaseFilter pSourceGraphSinkFilter, IBaseFilter pRenderGraphSourceFilter)
		{
			if (pSourceGraphSinkFilter == null && pRenderGraphSourceFilter == null)
			{
				if (_sink != null)
					_sink.Target = null;
				return HResult.S_OK;
			}
			BridgeSink sink = pSourceGraphSinkFilter as BridgeSink;
			BridgeSource source = pRenderGraphSourceFilter as BridgeSource;
			if (sink == null || source == null || sink.Controller != this)
				return HResult.E_INVALIDARG;
			lock (Engine.Lock)
			{
				if (_sink != null && _sink != sink)
					_sink.Target = null;
				_sink = sink;
				sink.Target = source;
			}
			return HResult.S_OK;
		}
	}

	/// <summary>Takes any video; frames reach the bridged source, or are dropped while unbridged.</summary>
	internal sealed class BridgeSink : StandInFilter
	{
		internal BridgeSink(GMFBridgeController controller, int streams) : base("GMFBridge Sink")
		{
			Controller = controller;
			for (int i = 0; i < streams; i++)
				AddPin("Input " + (i + 1), PinDirection.Input);
		}

		internal GMFBridgeController Controller { get; }

		internal BridgeSource Target { get; set; }

		internal override void Receive(StandInPin input, Frame frame)
		{
			BridgeSource target = Target;
			if (target != null)
				target.Push(frame);
		}
	}

	internal sealed class BridgeSource : StandInFilter
	{
		private readonly VideoFormat _format;

		internal BridgeSource(VideoFormat format) : base("GMFBridge Source")
		{
			_format = format;
			AddPin("Output", PinDirection.Output);
		}

		internal override VideoFormat OfferedFormat(StandInPin output)
		{
			return _format;
		}

		/// <summary>Frames pass only while this source's graph runs.</summary>
		internal void Push(Frame frame)
		{
			if (State == FilterState.Running)
				Deliver(frame);
		}
	}
}
