using System;

namespace AldeFen.Processing.Settings
{
	/// <summary>
	/// Settings of the processes that only load images: the alignment and what callers set.
	/// </summary>
	public class LoadingSettings : XmpSettings
	{
		protected override void SetFactoryDefaults()
		{
		}
	}
}
