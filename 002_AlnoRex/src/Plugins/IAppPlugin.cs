/*
 * Application plugin contract: Initialize reports success as a bool, and Dispose releases the
 * plugin.
 */
using System;

namespace AlnoRex.Plugins
{
	public interface IAppPlugin
	{
		bool Initialize();
		void Dispose();
	}
}
