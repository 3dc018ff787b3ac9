using System;

namespace AlmeVo.ModuleConfigInterface
{
	/// <summary>
	/// Managed view of one parameter of a codec module (its native IParamConfig).
	/// </summary>
	public abstract class ParamConfig : IDisposable
	{
		public abstract bool GetValidRange(object minValue, object maxValue, object delta);

		public abstract bool EnumValidValues(ValueType pNumValidValues, object pValidValues, string pValueNames);

		/// <summary>False when the module rejects the value; commit applies it at once.</summary>
		public abstract bool SetValue(object value, bool commit);

		/// <summary>The committed value, or the pending one when committed is false.</summary>
		public abstract object GetValue(bool committed);

		public abstract string GetName();

		public abstract bool IsReadOnly();

		public abstract object GetDefValue();

		/// <summary>The name of a value, or null when the parameter has none.</summary>
		public abstract string ValueToMeaning(object value);

		/// <summary>The value of a name, or null when no value has that name.</summary>
		public abstract object MeaningToValue(string meaning);

		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Finalize()
		{
		}
	}
}
