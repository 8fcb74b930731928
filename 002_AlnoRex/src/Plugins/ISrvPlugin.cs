/*
 * Server plugin contract with a single Initialize call that receives an ArrayList of commands.
 */
using System;
using System.Collections;

namespace AlnoRex.Plugins
{
	public interface ISrvPlugin
	{
		void Initialize(ArrayList commands);
	}
}
