// Stand-in for DirectShowLib (the managed declarations of the operating system's media framework,
// DirectShow): the interfaces, structures, constants and helpers the program calls, declared as plain
// managed types. The objects behind them (graph, pins, filters) are in Graph.cs and Filters.cs.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
	public interface IBaseFilter
	{
		int GetClassID(out Guid pClassID);
		int SetSyncSource(IReferenceClock pClock);
		int EnumPins(out IEnumPins ppEnum);
		int QueryFilterInfo(out FilterInfo pInfo);
		int JoinFilterGraph(IFilterGraph pGraph, string pName);
	}

	public interface IPin
	{
		int Disconnect();
		int ConnectedTo(out IPin ppPin);
		int QueryPinInfo(out PinInfo pInfo);
		int QueryDirection(out PinDirection pPinDir);
		int EnumMediaTypes(out IEnumMediaTypes ppEnum);
	}

	public interface IFilterGraph
	{
		int AddFilter(IBaseFilter pFilter, string pName);
		int RemoveFilter(IBaseFilter pFilter);
		int EnumFilters(out IEnumFilters ppEnum);
		int FindFilterByName(string pName, out IBaseFilter ppFilter);
		int ConnectDirect(IPin ppinOut, IPin ppinIn, AMMediaType pmt);
	}

	public interface IGraphBuilder : IFilterGraph
	{
		int Connect(IPin ppinOut, IPin ppinIn);
	}

	public interface IFilterGraph2 : IGraphBuilder
	{
	}

	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IGraphBuilder pfg);
		int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink);
		int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
	}

	public interface IMediaControl
	{
		int Run();
		int Stop();
	}

	public interface IMediaEvent
	{
		int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
		int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
	}

	public interface IMediaSeeking
	{
		int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities);
		int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
	}

	public interface ISampleGrabber
	{
		int SetMediaType(AMMediaType pmt);
		int GetConnectedMediaType(AMMediaType pmt);
		int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
	}

	public interface ISampleGrabberCB
	{
		int SampleCB(double SampleTime, IMediaSample pSample);
		int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
	}

	public interface IMediaSample
	{
	}

	public interface IFileSourceFilter
	{
		int Load(string pszFileName, AMMediaType pmt);
	}

	public interface IFileSinkFilter
	{
		int SetFileName(string pszFileName, AMMediaType pmt);
	}

	public interface ICreateDevEnum
	{
		int CreateClassEnumerator(Guid pType, out IEnumMoniker ppEnumMoniker, CDef dwFlags);
	}

	public interface IPropertyBag
	{
		int Read(string pszPropName, out object pVar, object pErrorLog);
	}

	public interface IEnumFilters
	{
		int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched);
	}

	public interface IEnumPins
	{
		int Next(int cPins, IPin[] ppPins, IntPtr pcFetched);
	}

	public interface IEnumMediaTypes
	{
		int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, IntPtr pcFetched);
	}

	public interface IReferenceClock
	{
	}

	/// <summary>The property pages a native filter offers (OLE's ISpecifyPropertyPages).</summary>
	[ComImport, Guid("B196B28B-BAB4-101A-B69C-00AA00341D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISpecifyPropertyPages
	{
		[PreserveSig]
		int GetPages(out DsCAUUID pPages);
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct DsCAUUID
	{
		public int cElems;
		public IntPtr pElems;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		[MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
		public int sampleSize;
		public Guid formatType;
		public int formatSize;
		public IntPtr formatPtr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		/// <summary>
		/// This stub's VideoInfoHeader starts with AvgTimePerFrame. DirectShowLib's, like the
		/// native VIDEOINFOHEADER, first has two rectangles and two bit-rate fields, so the field
		/// offsets differ.
		/// </summary>
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader;
	}

	[StructLayout(LayoutKind.Sequential, Pack = 2)]
	public class BitmapInfoHeader
	{
		public int Size;
		public int Width;
		public int Height;
		public short Planes;
		public short BitCount;
		public int Compression;
		public int ImageSize;
	}

	public struct FilterInfo
	{
		public string achName;
	}

	public struct PinInfo
	{
		public IBaseFilter filter;
		public PinDirection dir;
		public string name;
	}

	/// <summary>A 64-bit reference time (100 ns units) passed by reference.</summary>
	public class DsLong
	{
		private long m_value;

		public DsLong(long value)
		{
			m_value = value;
		}

		public long ToInt64()
		{
			return m_value;
		}

		public static implicit operator DsLong(long value)
		{
			return new DsLong(value);
		}
	}

	/// <summary>A GUID passed by reference; null stands for "any".</summary>
	public class DsGuid
	{
	}

	public enum PinDirection
	{
		Input,
		Output
	}

	[Flags]
	public enum CDef
	{
	}

	[Flags]
	public enum AMSeekingSeekingFlags
	{
		AbsolutePositioning = 1
	}

	[Flags]
	public enum AMSeekingSeekingCapabilities
	{
		CanSeekAbsolute = 0x001,
		CanSeekForwards = 0x002,
		CanSeekBackwards = 0x004
	}

	public enum EventCode
	{
		Complete = 0x01,
		UserAbort = 0x02,
		ErrorAbort = 0x03
	}

	public static class MediaType
	{
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
		public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
	}

	public static class MediaSubType
	{
		public static readonly Guid RGB24 = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770");
		public static readonly Guid RGB32 = new Guid("E436EB7E-524F-11CE-9F53-0020AF0BA770");
		public static readonly Guid RGB555 = new Guid("E436EB7C-524F-11CE-9F53-0020AF0BA770");
		public static readonly Guid YV12 = new Guid("32315659-0000-0010-8000-00AA00389B71");
		public static readonly Guid Asf = new Guid("3DB80F90-9412-11D1-ADED-0000F8754B99");
	}

	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("05589F80-C356-11CE-BF01-00AA0055595A");
	}

	public static class FilterCategory
	{
		public static readonly Guid LegacyAmFilterCategory = new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86");
		public static readonly Guid VideoCompressorCategory = new Guid("33D9A760-90C8-11D0-BD43-00A0C911CE86");
		public static readonly Guid AudioCompressorCategory = new Guid("33D9A761-90C8-11D0-BD43-00A0C911CE86");
		public static readonly Guid AudioRendererCategory = new Guid("E0F158E1-CB04-11D0-BD4E-00A0C911CE86");
	}

	/// <summary>The framework's HRESULTs the stand-in returns.</summary>
	internal static class HResults
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_POINTER = unchecked((int)0x80004003);
		public const int E_ABORT = unchecked((int)0x80004004);
		public const int E_INVALIDARG = unchecked((int)0x80070057);
		public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
		public const int VFW_E_INVALID_DIRECTION = unchecked((int)0x80040208);
		public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
		public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
		public const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
		public const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
			{
				// This stub always throws a COMException whose message is just the hex code.
				// DirectShowLib's version uses the framework's error text, or
				// Marshal.ThrowExceptionForHR, which can throw other exception types.
				throw new COMException("DirectShow error 0x" + hr.ToString("X8"), hr);
			}
		}
	}

	public static class DsFindPin
	{
		/// <summary>The iIndex-th pin of the given direction, or null.</summary>
		public static IPin ByDirection(IBaseFilter vSource, PinDirection vDir, int iIndex)
		{
			return Find(vSource, pin =>
			{
				PinDirection dir;
				pin.QueryDirection(out dir);
				return dir == vDir && iIndex-- == 0;
			});
		}

		/// <summary>The pin with the given name, or null.</summary>
		public static IPin ByName(IBaseFilter vSource, string vPinName)
		{
			return Find(vSource, pin =>
			{
				PinInfo info;
				pin.QueryPinInfo(out info);
				return info.name == vPinName;
			});
		}

		private static IPin Find(IBaseFilter vSource, Func<IPin, bool> match)
		{
			if (vSource == null)
			{
				return null;
			}
			IEnumPins pins;
			vSource.EnumPins(out pins);
			IPin[] pin = new IPin[1];
			// Unlike DirectShowLib, which releases each pin that does not match and then the
			// enumerator, this stub releases nothing.
			while (pins.Next(1, pin, IntPtr.Zero) == HResults.S_OK)
			{
				if (match(pin[0]))
				{
					return pin[0];
				}
			}
			return null;
		}
	}

	public static class DsUtils
	{
		/// <summary>Frees the format block a media type owns.</summary>
		public static void FreeAMMediaType(AMMediaType mediaType)
		{
			if (mediaType.formatPtr != IntPtr.Zero)
			{
				Marshal.FreeCoTaskMem(mediaType.formatPtr);
				mediaType.formatPtr = IntPtr.Zero;
			}
			mediaType.formatSize = 0;
		}

		/// <summary>Releases the filter reference a PinInfo holds, when it is a COM object.</summary>
		public static void FreePinInfo(PinInfo pinInfo)
		{
			// The IsComObject check lets this stub skip its managed filters, which
			// ReleaseComObject would reject with an ArgumentException. DirectShowLib releases any
			// non-null filter.
			if (pinInfo.filter != null && Marshal.IsComObject(pinInfo.filter))
			{
				Marshal.ReleaseComObject(pinInfo.filter);
			}
		}
	}
}
