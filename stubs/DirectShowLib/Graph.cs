// Stand-in for the media framework's Filter Graph Manager, Capture Graph Builder, System Device
// Enumerator and System Clock (DirectShow coclasses). The graph keeps its filters and their pin
// connections in memory; Run streams the frames of each connected AsyncReader on a worker thread and
// posts EventCode.Complete (or ErrorAbort) when the streams end.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace DirectShowLib
{
	public class FilterGraph : IFilterGraph2, IMediaControl, IMediaEvent, IMediaSeeking
	{
		private readonly List<IBaseFilter> m_filters = new List<IBaseFilter>();
		private readonly Queue<KeyValuePair<EventCode, int>> m_events = new Queue<KeyValuePair<EventCode, int>>();
		private long m_start;
		private long m_stop = long.MaxValue;
		private Thread m_streamThread;
		private volatile bool m_stopRequested;

		public int AddFilter(IBaseFilter pFilter, string pName)
		{
			if (pFilter == null)
			{
				return HResults.E_POINTER;
			}
			if (m_filters.Contains(pFilter))
			{
				return HResults.E_INVALIDARG;
			}
			if (pName == null)
			{
				Guid classId;
				pFilter.GetClassID(out classId);
				pName = classId.ToString("B");
			}
			// A name already in use gets a number, as the framework does.
			string name = pName;
			IBaseFilter existing;
			for (int i = 1; FindFilterByName(name, out existing) == HResults.S_OK; i++)
			{
				name = pName + " " + i.ToString("0000");
			}
			m_filters.Add(pFilter);
			pFilter.JoinFilterGraph(this, name);
			return HResults.S_OK;
		}

		public int RemoveFilter(IBaseFilter pFilter)
		{
			if (!m_filters.Contains(pFilter))
			{
				return HResults.VFW_E_NOT_FOUND;
			}
			StandInFilter standIn = pFilter as StandInFilter;
			if (standIn != null)
			{
				foreach (StandInPin pin in standIn.m_pins)
				{
					if (pin.Peer != null)
					{
						pin.Peer.Disconnect();
						pin.Disconnect();
					}
				}
			}
			m_filters.Remove(pFilter);
			pFilter.JoinFilterGraph(null, null);
			return HResults.S_OK;
		}

		public int EnumFilters(out IEnumFilters ppEnum)
		{
			ppEnum = new Enumerator<IBaseFilter>(m_filters);
			return HResults.S_OK;
		}

		public int FindFilterByName(string pName, out IBaseFilter ppFilter)
		{
			foreach (IBaseFilter filter in m_filters)
			{
				FilterInfo info;
				filter.QueryFilterInfo(out info);
				if (info.achName == pName)
				{
					ppFilter = filter;
					return HResults.S_OK;
				}
			}
			ppFilter = null;
			return HResults.VFW_E_NOT_FOUND;
		}

		/// <summary>
		/// The pmt argument is ignored and no media type is negotiated, so any output can be joined
		/// to any input; DirectShow's ConnectDirect agrees a type between the two pins (or uses
		/// pmt) and fails when they share none.
		/// </summary>
		public int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt)
		{
			StandInPin output = ppinOut as StandInPin;
			StandInPin input = ppinIn as StandInPin;
			if (output == null || input == null)
			{
				return HResults.E_POINTER;
			}
			if (output.Direction != PinDirection.Output || input.Direction != PinDirection.Input)
			{
				return HResults.VFW_E_INVALID_DIRECTION;
			}
			if (output.Peer != null || input.Peer != null)
			{
				return HResults.VFW_E_ALREADY_CONNECTED;
			}
			output.Peer = input;
			input.Peer = output;
			return HResults.S_OK;
		}

		/// <summary>The stand-in has no converters to put between two pins, so this connects them directly.</summary>
		public int Connect(IPin ppinOut, IPin ppinIn)
		{
			return ConnectDirect(ppinOut, ppinIn, null);
		}

		public int Run()
		{
			if (m_streamThread != null)
			{
				return HResults.S_FALSE;
			}
			List<AsyncReader> sources = new List<AsyncReader>();
			foreach (IBaseFilter filter in m_filters)
			{
				StandInFilter standIn = filter as StandInFilter;
				if (standIn != null)
				{
					standIn.Running();
				}
				AsyncReader reader = filter as AsyncReader;
				if (reader != null && reader.CanStream)
				{
					sources.Add(reader);
				}
			}
			m_stopRequested = false;
			// One worker thread streams the sources one after another, so a second source sends
			// nothing until the first has ended; in DirectShow the streams of separate sources run
			// on their own threads at the same time.
			m_streamThread = new Thread(() => Stream(sources));
			m_streamThread.Name = "Stand-in media streaming";
			m_streamThread.IsBackground = true;
			m_streamThread.Start();
			return HResults.S_OK;
		}

		private void Stream(List<AsyncReader> sources)
		{
			try
			{
				foreach (AsyncReader source in sources)
				{
					source.Stream(m_start, m_stop, () => m_stopRequested);
				}
				if (!m_stopRequested)
				{
					PostEvent(EventCode.Complete, HResults.S_OK);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("Stand-in graph: streaming failed: " + e);
				PostEvent(EventCode.ErrorAbort, Marshal.GetHRForException(e));
			}
		}

		public int Stop()
		{
			m_stopRequested = true;
			if (m_streamThread != null && m_streamThread != Thread.CurrentThread)
			{
				m_streamThread.Join();
			}
			m_streamThread = null;
			foreach (IBaseFilter filter in m_filters)
			{
				StandInFilter standIn = filter as StandInFilter;
				if (standIn != null)
				{
					standIn.Stopped();
				}
			}
			return HResults.S_OK;
		}

		private void PostEvent(EventCode code, int hr)
		{
			lock (m_events)
			{
				m_events.Enqueue(new KeyValuePair<EventCode, int>(code, hr));
				Monitor.PulseAll(m_events);
			}
		}

		/// <summary>The next event; E_ABORT when none comes within msTimeout.</summary>
		public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
		{
			lock (m_events)
			{
				if (m_events.Count == 0)
				{
					Monitor.Wait(m_events, msTimeout);
				}
				if (m_events.Count == 0)
				{
					lEventCode = 0;
					lParam1 = IntPtr.Zero;
					lParam2 = IntPtr.Zero;
					return HResults.E_ABORT;
				}
				KeyValuePair<EventCode, int> e = m_events.Dequeue();
				lEventCode = e.Key;
				lParam1 = new IntPtr(e.Value);
				lParam2 = IntPtr.Zero;
				return HResults.S_OK;
			}
		}

		/// <summary>The stand-in's event parameters are plain values: nothing to free.</summary>
		public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2)
		{
			return HResults.S_OK;
		}

		public int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities)
		{
			// The capabilities are fixed, whatever filters the graph holds; DirectShow's graph
			// reports those that its filters support.
			pCapabilities = AMSeekingSeekingCapabilities.CanSeekAbsolute | AMSeekingSeekingCapabilities.CanSeekForwards
				| AMSeekingSeekingCapabilities.CanSeekBackwards;
			return HResults.S_OK;
		}

		public int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags)
		{
			// Only absolute positions are taken and any other flag leaves the position as it was;
			// DirectShow also accepts positions relative to the current one.
			if ((dwCurrentFlags & AMSeekingSeekingFlags.AbsolutePositioning) != 0)
			{
				m_start = pCurrent.ToInt64();
			}
			if ((dwStopFlags & AMSeekingSeekingFlags.AbsolutePositioning) != 0)
			{
				m_stop = pStop.ToInt64();
			}
			return HResults.S_OK;
		}
	}

	public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
	{
		private IGraphBuilder m_graph;

		public int SetFiltergraph(IGraphBuilder pfg)
		{
			m_graph = pfg;
			return HResults.S_OK;
		}

		/// <summary>Adds an ASF writer (the type the program asks for) for the file to the graph; it serves as both the multiplexer and the sink.</summary>
		public int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink)
		{
			// pType is not checked, so an ASF writer is made for any type; the Capture Graph
			// Builder instead adds an AVI Mux and a File writer for MEDIASUBTYPE_Avi.
			StandInAsfWriter writer = new StandInAsfWriter();
			writer.SetFileName(lpstrFile, null);
			ppbf = writer;
			ppSink = writer;
			return m_graph.AddFilter(writer, "WM ASF Writer");
		}

		/// <summary>
		/// Connects the first free output of the source (a filter or an output pin) through the
		/// compressor, when given, to the renderer, when given.
		/// </summary>
		public int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
		{
			// PinCategory and MediaType are not used to pick the source's pin, unlike the Capture
			// Graph Builder, which chooses the output by them.
			IPin from = pSource as IPin ?? FreePin(pSource as IBaseFilter, PinDirection.Output);
			int hr;
			if (pfCompressor != null)
			{
				hr = Connect(from, FreePin(pfCompressor, PinDirection.Input));
				if (hr < 0)
				{
					return hr;
				}
				from = FreePin(pfCompressor, PinDirection.Output);
			}
			if (pfRenderer == null)
			{
				return HResults.S_OK;
			}
			return Connect(from, FreePin(pfRenderer, PinDirection.Input));
		}

		private int Connect(IPin from, IPin to)
		{
			if (from == null || to == null)
			{
				return HResults.VFW_E_CANNOT_RENDER;
			}
			return m_graph.Connect(from, to);
		}

		private static IPin FreePin(IBaseFilter filter, PinDirection direction)
		{
			IPin pin;
			for (int i = 0; (pin = DsFindPin.ByDirection(filter, direction, i)) != null; i++)
			{
				IPin peer;
				if (pin.ConnectedTo(out peer) == HResults.VFW_E_NOT_CONNECTED)
				{
					return pin;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The System Device Enumerator: a moniker for each filter of the category that
	/// FilterGraphTools.GetFilter makes (the stand-in has no installed codecs), its friendly name in
	/// the moniker's property bag.
	/// </summary>
	public class CreateDevEnum : ICreateDevEnum
	{
		public int CreateClassEnumerator(Guid pType, out IEnumMoniker ppEnumMoniker, CDef dwFlags)
		{
			List<IMoniker> monikers = new List<IMoniker>();
			// An empty category still gives S_OK and an empty enumerator; the System Device
			// Enumerator returns S_FALSE and no enumerator for a category that is empty or does
			// not exist.
			if (pType == FilterCategory.LegacyAmFilterCategory)
			{
				monikers.Add(new FilterMoniker(StandInFileWriter.FriendlyName));
			}
			ppEnumMoniker = new Enumerator<IMoniker>(monikers);
			return HResults.S_OK;
		}

		/// <summary>A filter's moniker, bound to its own property bag; the program binds it to storage only.</summary>
		private class FilterMoniker : IMoniker, IPropertyBag
		{
			private readonly string m_name;

			public FilterMoniker(string name)
			{
				m_name = name;
			}

			public void BindToStorage(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riid, out object ppvObj)
			{
				ppvObj = this;
			}

			public int Read(string pszPropName, out object pVar, object pErrorLog)
			{
				pVar = pszPropName == "FriendlyName" ? m_name : null;
				return pVar == null ? HResults.E_INVALIDARG : HResults.S_OK;
			}

			/// <summary>
			/// These members throw NotImplementedException in this stub, whereas a system device
			/// moniker implements them, including BindToObject to create the filter.
			/// </summary>
			public void BindToObject(IBindCtx pbc, IMoniker pmkToLeft, ref Guid riidResult, out object ppvResult) { throw new NotImplementedException(); }
			public void Reduce(IBindCtx pbc, int dwReduceHowFar, ref IMoniker ppmkToLeft, out IMoniker ppmkReduced) { throw new NotImplementedException(); }
			public void ComposeWith(IMoniker pmkRight, bool fOnlyIfNotGeneric, out IMoniker ppmkComposite) { throw new NotImplementedException(); }
			public void Enum(bool fForward, out IEnumMoniker ppenumMoniker) { throw new NotImplementedException(); }
			public int IsEqual(IMoniker pmkOtherMoniker) { throw new NotImplementedException(); }
			public void Hash(out int pdwHash) { throw new NotImplementedException(); }
			public int IsRunning(IBindCtx pbc, IMoniker pmkToLeft, IMoniker pmkNewlyRunning) { throw new NotImplementedException(); }
			public void GetTimeOfLastChange(IBindCtx pbc, IMoniker pmkToLeft, out System.Runtime.InteropServices.ComTypes.FILETIME pFileTime) { throw new NotImplementedException(); }
			public void Inverse(out IMoniker ppmk) { throw new NotImplementedException(); }
			public void CommonPrefixWith(IMoniker pmkOther, out IMoniker ppmkPrefix) { throw new NotImplementedException(); }
			public void RelativePathTo(IMoniker pmkOther, out IMoniker ppmkRelPath) { throw new NotImplementedException(); }
			public void GetDisplayName(IBindCtx pbc, IMoniker pmkToLeft, out string ppszDisplayName) { throw new NotImplementedException(); }
			public void ParseDisplayName(IBindCtx pbc, IMoniker pmkToLeft, string pszDisplayName, out int pchEaten, out IMoniker ppmkOut) { throw new NotImplementedException(); }
			public int IsSystemMoniker(out int pdwMksys) { throw new NotImplementedException(); }
			public void GetClassID(out Guid pClassID) { throw new NotImplementedException(); }
			public int IsDirty() { throw new NotImplementedException(); }
			public void Load(IStream pStm) { throw new NotImplementedException(); }
			public void Save(IStream pStm, bool fClearDirty) { throw new NotImplementedException(); }
			public void GetSizeMax(out long pcbSize) { throw new NotImplementedException(); }
		}
	}

	/// <summary>The System Reference Clock. The stand-in's graph streams as fast as it can, so nothing reads it.</summary>
	public class SystemClock : IReferenceClock
	{
	}
}
