namespace AlmeVo.ModuleConfigInterface
{
	/// <summary>The codec module's native interfaces, held only as pointers.</summary>
	internal struct IModuleConfig
	{
	}

	internal struct IParamConfig
	{
	}

	internal struct ModuleCallback
	{
	}
}
