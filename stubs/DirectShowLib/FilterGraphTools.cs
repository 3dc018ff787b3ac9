// Stand-in for DirectShowLib.Utils.FilterGraphTools, the graph helpers the program calls, working on the
// stand-in graph. SaveGraphFile writes a plain-text listing of the graph (the stand-in has no .GRF storage).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace DirectShowLib.Utils
{
	public static class FilterGraphTools
	{
		public static void ConnectFilters(IGraphBuilder graphBuilder, IPin sourcePin, IPin destPin, bool useIntelligentConnect)
		{
			if (graphBuilder == null) throw new ArgumentNullException("graphBuilder");
			if (sourcePin == null) throw new ArgumentNullException("sourcePin");
			if (destPin == null) throw new ArgumentNullException("destPin");

			int hr = useIntelligentConnect ? graphBuilder.Connect(sourcePin, destPin) : graphBuilder.ConnectDirect(sourcePin, destPin, null);
			DsError.ThrowExceptionForHR(hr);
		}

		public static IBaseFilter FindFilterByClsid(IFilterGraph graphBuilder, Guid filterClsid)
		{
			foreach (IBaseFilter filter in Filters(graphBuilder))
			{
				Guid clsid;
				filter.GetClassID(out clsid);
				if (clsid == filterClsid)
				{
					return filter;
				}
			}
			return null;
		}

		public static IBaseFilter FindFilterByName(IFilterGraph graphBuilder, string filterName)
		{
			IBaseFilter filter;
			graphBuilder.FindFilterByName(filterName, out filter);
			return filter;
		}

		public static void RemoveAllFilters(IFilterGraph graphBuilder)
		{
			if (graphBuilder == null) throw new ArgumentNullException("graphBuilder");

			foreach (IBaseFilter filter in Filters(graphBuilder))
			{
				DsError.ThrowExceptionForHR(graphBuilder.RemoveFilter(filter));
			}
		}

		/// <summary>
		/// The registered filter with the friendly name in the category, or null. The stand-in has no
		/// installed codecs; of the framework's own filters registered by name, it has the File writer.
		/// </summary>
		public static IBaseFilter GetFilter(string friendlyName, Guid category)
		{
			if (category == FilterCategory.LegacyAmFilterCategory && friendlyName == StandInFileWriter.FriendlyName)
			{
				return new StandInFileWriter();
			}
			return null;
		}

		/// <summary>Adds the registered filter with the friendly name in the category to the graph; null when there is none.</summary>
		public static IBaseFilter AddFilterByName(IGraphBuilder graphBuilder, Guid deviceCategory, string friendlyName)
		{
			IBaseFilter filter = GetFilter(friendlyName, deviceCategory);
			if (filter != null)
			{
				DsError.ThrowExceptionForHR(graphBuilder.AddFilter(filter, friendlyName));
			}
			return filter;
		}

		public static void SaveGraphFile(IFilterGraph graphBuilder, string fileName)
		{
			File.WriteAllLines(fileName, Describe(graphBuilder));
		}

		public static void TraceFilterGraph(IFilterGraph graphBuilder)
		{
			foreach (string line in Describe(graphBuilder))
			{
				Trace.WriteLine(line);
			}
		}

		/// <summary>One line per filter, then one per pin with what it is connected to.</summary>
		private static List<string> Describe(IFilterGraph graph)
		{
			List<string> lines = new List<string>();
			foreach (IBaseFilter filter in Filters(graph))
			{
				FilterInfo info;
				filter.QueryFilterInfo(out info);
				lines.Add("Filter: " + info.achName);
				IEnumPins pins;
				filter.EnumPins(out pins);
				IPin[] pin = new IPin[1];
				while (pins.Next(1, pin, IntPtr.Zero) == 0)
				{
					PinInfo pinInfo;
					pin[0].QueryPinInfo(out pinInfo);
					IPin peer;
					string connection = "not connected";
					if (pin[0].ConnectedTo(out peer) == 0)
					{
						PinInfo peerInfo;
						peer.QueryPinInfo(out peerInfo);
						FilterInfo peerFilter;
						peerInfo.filter.QueryFilterInfo(out peerFilter);
						connection = "connected to " + peerFilter.achName + " / " + peerInfo.name;
					}
					lines.Add("  " + pinInfo.dir + " pin " + pinInfo.name + ": " + connection);
				}
			}
			return lines;
		}

		private static List<IBaseFilter> Filters(IFilterGraph graph)
		{
			List<IBaseFilter> filters = new List<IBaseFilter>();
			IEnumFilters enumFilters;
			DsError.ThrowExceptionForHR(graph.EnumFilters(out enumFilters));
			IBaseFilter[] filter = new IBaseFilter[1];
			while (enumFilters.Next(1, filter, IntPtr.Zero) == 0)
			{
				filters.Add(filter[0]);
			}
			return filters;
		}
	}
}
