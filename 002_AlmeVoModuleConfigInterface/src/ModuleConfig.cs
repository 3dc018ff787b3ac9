using System;
using System.Collections.Generic;

namespace AlmeVo.ModuleConfigInterface
{
	/// <summary>
	/// Managed view of a codec module's parameter set (its native IModuleConfig).
	/// </summary>
	public abstract class ModuleConfig : IDisposable
	{
		/// <summary>The parameter with this id, or null when the module does not support it.</summary>
		public abstract ParamConfig GetParamConfig(Guid paramId);

		public abstract IEnumerable<Guid> EnumParams();

		/// <summary>Applies every value set without commit.</summary>
		public abstract void CommitChanges();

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
