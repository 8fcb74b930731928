using System;

namespace AlnoRex.Plugins
{
	/// <summary>
	/// プラグインの入口クラスに付ける属性
	/// The loader finds plug-ins by IAppPlugin and reads nothing of this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class PluginEntry : Attribute
	{
		public enum ciPluginType
		{
			AppPlugin,
		}

		public PluginEntry(ciPluginType pluginType, string name, bool option, int order, string text1, string text2)
		{
		}
	}
}
