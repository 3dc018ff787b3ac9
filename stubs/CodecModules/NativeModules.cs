// Stand-in for the codec modules' native parameter interfaces (IModuleConfig / IParamConfig), which the
// encoder filters expose on Windows through QueryInterface. It is not the codec vendor's code: each filter
// gets a real parameter table (the stand-in module's parameters below) that keeps pending and committed
// values, ranges, defaults and meanings. Interface pointers are plain handles; HRESULTs as the native ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace CodecModules
{
	public static class NativeModules
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_INVALIDARG = unchecked((int)0x80070057);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int E_POINTER = unchecked((int)0x80004003);

		private sealed class Param
		{
			public Guid Id;
			public string Name;
			public object Default;
			public int Min, Max;
			public string[] Meanings;
			public bool ReadOnly;
			public object Committed;
			public object Pending;
		}

		private sealed class Module
		{
			public readonly List<Param> Params = new List<Param>();
		}

		private static readonly ConditionalWeakTable<object, Module> modules = new ConditionalWeakTable<object, Module>();
		private static readonly Dictionary<IntPtr, object> handles = new Dictionary<IntPtr, object>();

		/// <summary>The parameters every stand-in encoder module exposes.</summary>
		private static Module CreateModule(object filter)
		{
			Module m = new Module();
			Add(m, new Guid("7B86C379-B4E8-4f16-8AF1-D99FC0CB31F9"), "_CLSID", filter.GetType().GUID.ToString(), 0, 0, null, true);
			Add(m, new Guid(4018193164U, 4181, 0x4dab, 0xa6, 0x50, 0x1e, 0x3f, 0x3, 0xab, 90, 0xa8), "AspectRatio", 0, 0, 3,
				new[] { "Same as input", "1:1", "4:3", "16:9" }, false);
			Add(m, new Guid("4017B706-7E3E-4cd2-93CB-31F366822D7B"), "AspectRatioMP4", "Same as input", 0, 0,
				new[] { "Same as input", "4:3", "16:9", "2.55:1 = 19:6 (2.67:1) HBO-India, DTV-HDTV, DCI-HDTV" }, false);
			Add(m, new Guid("9E3F8C41-3B7A-4F59-A2D8-5C01E6B4A7F2"), "Bitrate", 6000, 100, 50000, null, false);
			return m;
		}

		private static void Add(Module m, Guid id, string name, object def, int min, int max, string[] meanings, bool readOnly)
		{
			m.Params.Add(new Param { Id = id, Name = name, Default = def, Min = min, Max = max, Meanings = meanings, ReadOnly = readOnly, Committed = def });
		}

		private static IntPtr NewHandle(object target)
		{
			IntPtr h = Marshal.AllocHGlobal(IntPtr.Size);
			lock (handles)
			{
				handles[h] = target;
			}
			return h;
		}

		private static T Resolve<T>(IntPtr h) where T : class
		{
			lock (handles)
			{
				object o;
				return handles.TryGetValue(h, out o) ? o as T : null;
			}
		}

		/// <summary>QueryInterface for the module's configuration on a filter's IUnknown.</summary>
		public static int QueryModuleConfig(IntPtr pUnkFilter, out IntPtr ppModuleConfig)
		{
			ppModuleConfig = IntPtr.Zero;
			if (pUnkFilter == IntPtr.Zero)
			{
				return E_POINTER;
			}
			// Here any object gets a parameter table; COM's QueryInterface instead fails with
			// E_NOINTERFACE on an object that does not expose the interface asked for.
			object filter = Marshal.GetObjectForIUnknown(pUnkFilter);
			ppModuleConfig = NewHandle(modules.GetValue(filter, CreateModule));
			return S_OK;
		}

		public static int GetParamConfig(IntPtr pModuleConfig, Guid paramId, out IntPtr ppParamConfig)
		{
			ppParamConfig = IntPtr.Zero;
			Module m = Resolve<Module>(pModuleConfig);
			Param p = m?.Params.FirstOrDefault(x => x.Id == paramId);
			if (p == null)
			{
				return E_NOINTERFACE;
			}
			ppParamConfig = NewHandle(p);
			return S_OK;
		}

		public static Guid[] EnumParams(IntPtr pModuleConfig)
		{
			return Resolve<Module>(pModuleConfig).Params.Select(p => p.Id).ToArray();
		}

		/// <summary>Applies every pending value of the module.</summary>
		public static int CommitChanges(IntPtr pModuleConfig)
		{
			foreach (Param p in Resolve<Module>(pModuleConfig).Params)
			{
				if (p.Pending != null)
				{
					p.Committed = p.Pending;
					p.Pending = null;
				}
			}
			return S_OK;
		}

		/// <summary>Sets a value (rejected when read-only, of the wrong kind or out of range); commit applies it at once.</summary>
		public static int SetValue(IntPtr pParamConfig, object value, bool commit)
		{
			Param p = Resolve<Param>(pParamConfig);
			object v;
			if (p.ReadOnly || !TryConvert(p, value, out v))
			{
				return E_INVALIDARG;
			}
			if (commit)
			{
				p.Committed = v;
				p.Pending = null;
			}
			else
			{
				p.Pending = v;
			}
			return S_OK;
		}

		private static bool TryConvert(Param p, object value, out object v)
		{
			v = null;
			if (value == null)
			{
				return false;
			}
			if (p.Default is string)
			{
				v = Convert.ToString(value);
				return p.Meanings == null || p.Meanings.Contains((string)v);
			}
			long n;
			try
			{
				n = Convert.ToInt64(value);
			}
			catch (FormatException)
			{
				return false;
			}
			if (n < p.Min || n > p.Max)
			{
				return false;
			}
			v = (int)n;
			return true;
		}

		public static int GetValue(IntPtr pParamConfig, bool committed, out object value)
		{
			Param p = Resolve<Param>(pParamConfig);
			value = committed || p.Pending == null ? p.Committed : p.Pending;
			return S_OK;
		}

		public static int GetDefValue(IntPtr pParamConfig, out object value)
		{
			value = Resolve<Param>(pParamConfig).Default;
			return S_OK;
		}

		public static int GetName(IntPtr pParamConfig, out string name)
		{
			name = Resolve<Param>(pParamConfig).Name;
			return S_OK;
		}

		public static int IsReadOnly(IntPtr pParamConfig)
		{
			return Resolve<Param>(pParamConfig).ReadOnly ? S_OK : S_FALSE;
		}

		/// <summary>The name of a value: the option at (value - min) of a numbered parameter, or the option itself.</summary>
		public static int ValueToMeaning(IntPtr pParamConfig, object value, out string meaning)
		{
			meaning = null;
			Param p = Resolve<Param>(pParamConfig);
			object v;
			if (p.Meanings == null || !TryConvert(p, value, out v))
			{
				return E_INVALIDARG;
			}
			meaning = v is string ? (string)v : p.Meanings[(int)v - p.Min];
			return S_OK;
		}

		public static int MeaningToValue(IntPtr pParamConfig, string meaning, out object value)
		{
			value = null;
			Param p = Resolve<Param>(pParamConfig);
			int i = p.Meanings == null ? -1 : Array.IndexOf(p.Meanings, meaning);
			if (i < 0)
			{
				return E_INVALIDARG;
			}
			value = p.Default is string ? (object)meaning : p.Min + i;
			return S_OK;
		}

		/// <summary>
		/// Each handle is freed by its first Release, with no reference count, so every handle
		/// given out must be released exactly once; COM's Release frees an interface only when its
		/// count reaches zero.
		/// </summary>
		public static void Release(IntPtr pInterface)
		{
			lock (handles)
			{
				if (handles.Remove(pInterface))
				{
					Marshal.FreeHGlobal(pInterface);
				}
			}
		}
	}
}
