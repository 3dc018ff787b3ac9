// Stand-in for the media framework's filters (DirectShow's File Source (Async.), SampleGrabber, File
// writer, WM ASF Writer, and the codec filters the program loads from its own filter files). Filters
// and pins are plain managed objects; frames are pushed through the connections in memory.
//
// The stand-in's frame file (read by AsyncReader, written by the file writer), little-endian:
//   8 bytes  ASCII "FRAMES24"
//   int32    width in pixels
//   int32    height in pixels
//   int32    frame count
//   int64    frame duration in 100 ns units
//   then the frames, one after the other: each is a bottom-up RGB24 bitmap as the framework delivers
//   it, rows of width * 3 bytes (blue, green, red) each padded to a multiple of 4 bytes.
// Its sound track is silent: the source offers it on a second output, which sends no samples, only the
// end of the stream.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using WindowsMediaLib;

namespace DirectShowLib
{
	/// <summary>The size and rate of the uncompressed RGB24 video the stand-in carries.</summary>
	internal class FrameFormat
	{
		public const string Magic = "FRAMES24";
		public int Width;
		public int Height;
		public long FrameDuration;

		public int Stride { get { return (Width * 3 + 3) & ~3; } }
		public int FrameSize { get { return Stride * Height; } }

		/// <summary>Fills a media type (Video / RGB24 / VideoInfo) with a newly allocated VIDEOINFOHEADER.</summary>
		public void ToMediaType(AMMediaType mt)
		{
			VideoInfoHeader vih = new VideoInfoHeader();
			vih.AvgTimePerFrame = FrameDuration;
			vih.BmiHeader = new BitmapInfoHeader();
			vih.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
			vih.BmiHeader.Width = Width;
			vih.BmiHeader.Height = Height;
			vih.BmiHeader.Planes = 1;
			vih.BmiHeader.BitCount = 24;
			vih.BmiHeader.ImageSize = FrameSize;
			mt.majorType = MediaType.Video;
			mt.subType = MediaSubType.RGB24;
			mt.formatType = FormatType.VideoInfo;
			mt.fixedSizeSamples = true;
			mt.sampleSize = FrameSize;
			mt.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
			mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
			Marshal.StructureToPtr(vih, mt.formatPtr, false);
		}
	}

	internal class StandInPin : IPin
	{
		public readonly StandInFilter Filter;
		public readonly PinDirection Direction;
		public readonly string Name;
		public StandInPin Peer;
		/// <summary>A sound output: it offers audio and carries no frames.</summary>
		public bool Sound;

		public StandInPin(StandInFilter filter, PinDirection direction, string name)
		{
			Filter = filter;
			Direction = direction;
			Name = name;
		}

		/// <summary>The format on this pin: an output offers its filter's, an input carries its peer's.</summary>
		public FrameFormat Format
		{
			get
			{
				if (Direction == PinDirection.Output)
				{
					return Sound ? null : Filter.OutputFormat;
				}
				return Peer == null ? null : Peer.Format;
			}
		}

		public int Disconnect()
		{
			if (Peer == null)
			{
				return HResults.S_FALSE;
			}
			Peer = null;
			return HResults.S_OK;
		}

		public int ConnectedTo(out IPin ppPin)
		{
			ppPin = Peer;
			return Peer == null ? HResults.VFW_E_NOT_CONNECTED : HResults.S_OK;
		}

		public int QueryPinInfo(out PinInfo pInfo)
		{
			pInfo.filter = Filter;
			pInfo.dir = Direction;
			pInfo.name = Name;
			return HResults.S_OK;
		}

		public int QueryDirection(out PinDirection pPinDir)
		{
			pPinDir = Direction;
			return HResults.S_OK;
		}

		public int EnumMediaTypes(out IEnumMediaTypes ppEnum)
		{
			List<AMMediaType> types = new List<AMMediaType>();
			if (Sound)
			{
				types.Add(new AMMediaType { majorType = MediaType.Audio });
			}
			else if (Format != null)
			{
				AMMediaType mt = new AMMediaType();
				Format.ToMediaType(mt);
				types.Add(mt);
			}
			ppEnum = new Enumerator<AMMediaType>(types);
			return HResults.S_OK;
		}
	}

	/// <summary>Hands out a snapshot of items one by one (IEnumFilters, IEnumPins, IEnumMediaTypes, IEnumMoniker).</summary>
	internal class Enumerator<T> : IEnumFilters, IEnumPins, IEnumMediaTypes, IEnumMoniker
	{
		private readonly List<T> m_items;
		private int m_next;

		public Enumerator(IEnumerable<T> items)
		{
			m_items = new List<T>(items);
		}

		private int Next(int count, object[] target)
		{
			int fetched = 0;
			while (fetched < count && m_next < m_items.Count)
			{
				target[fetched++] = m_items[m_next++];
			}
			return fetched == count ? HResults.S_OK : HResults.S_FALSE;
		}

		public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched) { return Next(cFilters, (object[])ppFilter); }
		public int Next(int cPins, IPin[] ppPins, IntPtr pcFetched) { return Next(cPins, (object[])ppPins); }
		public int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched) { return Next(cMediaTypes, (object[])ppMediaTypes); }
		public int Next(int celt, IMoniker[] rgelt, IntPtr pceltFetched) { return Next(celt, (object[])rgelt); }

		int IEnumMoniker.Skip(int celt)
		{
			m_next = Math.Min(m_next + celt, m_items.Count);
			return m_next < m_items.Count || celt == 0 ? HResults.S_OK : HResults.S_FALSE;
		}

		void IEnumMoniker.Reset()
		{
			m_next = 0;
		}

		void IEnumMoniker.Clone(out IEnumMoniker ppenum)
		{
			ppenum = new Enumerator<T>(m_items) { m_next = m_next };
		}
	}

	/// <summary>
	/// A filter with one input and one output that passes every frame on unchanged: the stand-in for
	/// the codec, tee and muxer filters the program loads from its filter files (frames stay
	/// uncompressed RGB24 all the way). Subclasses override Receive to act on the frames.
	/// </summary>
	public class StandInFilter : IBaseFilter
	{
		internal readonly List<StandInPin> m_pins = new List<StandInPin>();
		private Guid m_classId;
		private string m_name;

		public StandInFilter(Guid classId) : this(classId, 1, 1)
		{
		}

		internal StandInFilter(Guid classId, int inputs, int outputs)
		{
			m_classId = classId;
			for (int i = 0; i < inputs; i++)
			{
				m_pins.Add(new StandInPin(this, PinDirection.Input, "Input"));
			}
			for (int i = 0; i < outputs; i++)
			{
				m_pins.Add(new StandInPin(this, PinDirection.Output, "Output"));
			}
		}

		/// <summary>The format of the frames this filter sends: by default, that of its input.</summary>
		internal virtual FrameFormat OutputFormat
		{
			get
			{
				StandInPin input = m_pins.Find(p => p.Direction == PinDirection.Input);
				return input == null ? null : input.Format;
			}
		}

		/// <summary>Takes one frame (time in 100 ns units from the start of the run); by default passes it on.</summary>
		protected virtual void Receive(long time, IntPtr buffer, int length)
		{
			Send(time, buffer, length);
		}

		/// <summary>Sends a frame to every filter connected downstream of a frame output.</summary>
		protected void Send(long time, IntPtr buffer, int length)
		{
			foreach (StandInPin pin in m_pins)
			{
				if (pin.Direction == PinDirection.Output && pin.Peer != null && !pin.Sound)
				{
					pin.Peer.Filter.Receive(time, buffer, length);
				}
			}
		}

		/// <summary>The stream has ended; by default the end is passed downstream.</summary>
		protected virtual void EndOfStream()
		{
			foreach (StandInPin pin in m_pins)
			{
				if (pin.Direction == PinDirection.Output && pin.Peer != null)
				{
					pin.Peer.Filter.EndOfStream();
				}
			}
		}

		/// <summary>The graph starts running.</summary>
		internal virtual void Running()
		{
		}

		/// <summary>The graph stops.</summary>
		internal virtual void Stopped()
		{
		}

		public int GetClassID(out Guid pClassID)
		{
			pClassID = m_classId;
			return HResults.S_OK;
		}

		public int SetSyncSource(IReferenceClock pClock)
		{
			return HResults.S_OK;
		}

		public int EnumPins(out IEnumPins ppEnum)
		{
			ppEnum = new Enumerator<StandInPin>(m_pins);
			return HResults.S_OK;
		}

		public int QueryFilterInfo(out FilterInfo pInfo)
		{
			pInfo.achName = m_name ?? "";
			return HResults.S_OK;
		}

		public int JoinFilterGraph(IFilterGraph pGraph, string pName)
		{
			m_name = pName;
			return HResults.S_OK;
		}
	}

	/// <summary>File Source (Async.): reads the stand-in's frame file and sends its frames.</summary>
	public class AsyncReader : StandInFilter, IFileSourceFilter
	{
		private string m_fileName;
		private FrameFormat m_format;
		private int m_frameCount;

		public AsyncReader() : base(new Guid("E436EBB5-524F-11CE-9F53-0020AF0BA770"), 0, 1)
		{
			m_pins.Add(new StandInPin(this, PinDirection.Output, "Audio") { Sound = true });
		}

		internal override FrameFormat OutputFormat { get { return m_format; } }

		internal bool CanStream { get { return m_format != null && m_pins[0].Peer != null; } }

		public int Load(string pszFileName, AMMediaType pmt)
		{
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(pszFileName)))
				{
					if (Encoding.ASCII.GetString(reader.ReadBytes(FrameFormat.Magic.Length)) != FrameFormat.Magic)
					{
						return HResults.VFW_E_INVALID_FILE_FORMAT;
					}
					FrameFormat format = new FrameFormat();
					format.Width = reader.ReadInt32();
					format.Height = reader.ReadInt32();
					m_frameCount = reader.ReadInt32();
					format.FrameDuration = reader.ReadInt64();
					m_format = format;
					m_fileName = pszFileName;
				}
				return HResults.S_OK;
			}
			catch (Exception e)
			{
				return Marshal.GetHRForException(e);
			}
		}

		/// <summary>
		/// Sends the frames whose time lies in [start, stop), stamped from the start (as after a seek),
		/// then the end of the stream. Returns early when stopRequested turns true.
		/// </summary>
		internal void Stream(long start, long stop, Func<bool> stopRequested)
		{
			int headerSize = FrameFormat.Magic.Length + 20;
			IntPtr buffer = Marshal.AllocHGlobal(m_format.FrameSize);
			try
			{
				using (FileStream file = File.OpenRead(m_fileName))
				{
					byte[] frame = new byte[m_format.FrameSize];
					for (int i = 0; i < m_frameCount && !stopRequested(); i++)
					{
						long time = i * m_format.FrameDuration;
						if (time < start)
						{
							continue;
						}
						if (time >= stop)
						{
							break;
						}
						file.Position = headerSize + (long)i * frame.Length;
						if (file.Read(frame, 0, frame.Length) != frame.Length)
						{
							break;
						}
						Marshal.Copy(frame, 0, buffer, frame.Length);
						Send(time - start, buffer, frame.Length);
					}
				}
			}
			finally
			{
				Marshal.FreeHGlobal(buffer);
			}
			if (!stopRequested())
			{
				EndOfStream();
			}
		}
	}

	/// <summary>SampleGrabber: hands every frame to the callback before passing it on.</summary>
	public class SampleGrabber : StandInFilter, ISampleGrabber
	{
		private ISampleGrabberCB m_callback;

		public SampleGrabber() : base(new Guid("C1F400A0-3F08-11D3-9F0B-006008039E37"))
		{
		}

		/// <summary>Frames are RGB24 all the way through the stand-in, so there is no other type to hold to.</summary>
		public int SetMediaType(AMMediaType pmt)
		{
			return HResults.S_OK;
		}

		public int GetConnectedMediaType(AMMediaType pmt)
		{
			FrameFormat format = m_pins[0].Format;
			if (format == null)
			{
				return HResults.VFW_E_NOT_CONNECTED;
			}
			format.ToMediaType(pmt);
			return HResults.S_OK;
		}

		public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
		{
			m_callback = pCallback;
			return HResults.S_OK;
		}

		protected override void Receive(long time, IntPtr buffer, int length)
		{
			if (m_callback != null)
			{
				double seconds = time / 10000000.0;
				// As the framework's grabber does, the callback's result is ignored: a failing callback
				// (a managed exception reaches the native grabber as a failure code) does not stop the frame.
				try
				{
					m_callback.BufferCB(seconds, buffer, length);
				}
				catch (Exception e)
				{
					Trace.WriteLine("SampleGrabber: the callback failed: " + e);
				}
			}
			Send(time, buffer, length);
		}
	}

	/// <summary>File writer: writes the frames it receives to a frame file of the stand-in's format.</summary>
	public class StandInFileWriter : StandInFilter, IFileSinkFilter
	{
		public const string FriendlyName = "File writer";
		private string m_fileName;
		private BinaryWriter m_writer;
		private int m_frameCount;
		// Frames and the end of the stream arrive on the streaming thread, Stop on the caller's.
		private readonly object m_lock = new object();

		public StandInFileWriter() : this(new Guid("8596E5F0-0DA5-11D0-BD21-00A0C911CE86"), 1)
		{
		}

		protected StandInFileWriter(Guid classId, int inputs) : base(classId, inputs, 0)
		{
		}

		public int SetFileName(string pszFileName, AMMediaType pmt)
		{
			m_fileName = pszFileName;
			return HResults.S_OK;
		}

		/// <summary>Creates the file and writes the header (of the input that carries frames); the frame count is filled in at the end.</summary>
		internal override void Running()
		{
			FrameFormat format = m_pins.Select(p => p.Format).FirstOrDefault(f => f != null);
			if (m_fileName == null || format == null)
			{
				return;
			}
			lock (m_lock)
			{
				m_frameCount = 0;
				m_writer = new BinaryWriter(File.Create(m_fileName));
				m_writer.Write(Encoding.ASCII.GetBytes(FrameFormat.Magic));
				m_writer.Write(format.Width);
				m_writer.Write(format.Height);
				m_writer.Write(0);
				m_writer.Write(format.FrameDuration);
			}
		}

		protected override void Receive(long time, IntPtr buffer, int length)
		{
			lock (m_lock)
			{
				if (m_writer == null)
				{
					return;
				}
				byte[] frame = new byte[length];
				Marshal.Copy(buffer, frame, 0, length);
				m_writer.Write(frame);
				m_frameCount++;
			}
		}

		protected override void EndOfStream()
		{
			Close();
		}

		internal override void Stopped()
		{
			Close();
		}

		private void Close()
		{
			lock (m_lock)
			{
				if (m_writer == null)
				{
					return;
				}
				m_writer.Seek(FrameFormat.Magic.Length + 8, SeekOrigin.Begin);
				m_writer.Write(m_frameCount);
				m_writer.Close();
				m_writer = null;
			}
		}
	}

	/// <summary>
	/// WM ASF Writer: ConfigureFilterUsingProfile gives it an input for each (audio or video) stream of
	/// the profile, named as the framework names them ("Audio Input 01", "Video Input 01"). It writes the
	/// frames it receives as the File writer does.
	/// </summary>
	public class StandInAsfWriter : StandInFileWriter, IConfigAsfWriter
	{
		public StandInAsfWriter() : base(new Guid("7C23220E-55BB-11D3-8B16-00C04FB6BD3D"), 0)
		{
		}

		public int ConfigureFilterUsingProfile(IWMProfile pProfile)
		{
			int count;
			pProfile.GetStreamCount(out count);
			m_pins.Clear();
			for (int i = 0; i < count; i++)
			{
				IWMStreamConfig stream;
				pProfile.GetStream(i, out stream);
				Guid type;
				stream.GetStreamType(out type);
				string kind = type == MediaType.Video ? "Video" : "Audio";
				int number = m_pins.Count(p => p.Name.StartsWith(kind)) + 1;
				m_pins.Add(new StandInPin(this, PinDirection.Input, kind + " Input " + number.ToString("00")));
			}
			return HResults.S_OK;
		}
	}
}
