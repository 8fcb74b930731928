/*
 * Entry point that enables visual styles and then runs GrmMainForm on an STA thread until that
 * form closes.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new AlnoRex.StdCtrls.GrmMainForm());
		}
	}
}
