/*
 * Forwards each call on one parameter to NativeModules with the wrapped IParamConfig pointer.
 * SetValue and IsReadOnly turn the HRESULT into a bool. The getters return the out value as
 * NativeModules set it, without looking at the HRESULT. Release drops the native reference at most
 * once.
 */
using System;
using CodecModules;

namespace AlmeVo.ModuleConfigInterface
{
	internal partial class InternalParamConfig
	{
		public override unsafe bool SetValue(object value, bool commit)
		{
			// Any non-negative HRESULT counts as accepted, S_FALSE included.
			return NativeModules.SetValue((IntPtr)m_pParamConfig, value, commit) >= 0;
		}

		public override unsafe object GetValue(bool committed)
		{
			object value;
			NativeModules.GetValue((IntPtr)m_pParamConfig, committed, out value);
			return value;
		}

		public override unsafe string GetName()
		{
			string name;
			NativeModules.GetName((IntPtr)m_pParamConfig, out name);
			return name;
		}

		public override unsafe bool IsReadOnly()
		{
			// Only an exact S_OK means read-only; S_FALSE or a failure code gives false.
			return NativeModules.IsReadOnly((IntPtr)m_pParamConfig) == NativeModules.S_OK;
		}

		public override unsafe object GetDefValue()
		{
			object value;
			NativeModules.GetDefValue((IntPtr)m_pParamConfig, out value);
			return value;
		}

		public override unsafe string ValueToMeaning(object value)
		{
			string meaning;
			NativeModules.ValueToMeaning((IntPtr)m_pParamConfig, value, out meaning);
			return meaning;
		}

		public override unsafe object MeaningToValue(string meaning)
		{
			object value;
			NativeModules.MeaningToValue((IntPtr)m_pParamConfig, meaning, out value);
			return value;
		}

		/// <summary>Releases the native interface once.</summary>
		private unsafe void Release()
		{
			// The flag makes repeated Release calls harmless once the pointer is gone.
			if (!bDisposed)
			{
				NativeModules.Release((IntPtr)m_pParamConfig);
				m_pParamConfig = null;
				bDisposed = true;
			}
		}
	}
}
