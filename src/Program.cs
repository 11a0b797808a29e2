/*
 * Runs the Windows Forms message loop with formMainExample as the main window.
 */
using System;
using System.Windows.Forms;

namespace DorsaTra
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new formMainExample());
		}
	}
}
