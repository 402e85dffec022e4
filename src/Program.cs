using System;
using System.Windows.Forms;

namespace ChartDisp
{
	static class Program
	{
		/// <summary>
		/// The measuring software starts the viewer with four arguments; ChartDisp reads them itself.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new ChartDisp());
		}
	}
}
