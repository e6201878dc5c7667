using System;
using System.Windows.Forms;

using WelmeVio.PrineRex;

namespace GRT
{
	/// <summary>
	/// Starts the granular restore (GRT.exe): its window over the catalogue named by
	/// -catalog:PATH (see -? for the other switches).
	/// </summary>
	public class Program : PrineRexExceptionCatchingProgram
	{
		private readonly string[] args;

		private Program(string[] args)
		{
			this.args = args;
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			new Program(args).Main();
		}

		protected override Form CreateMainForm()
		{
			return new GRTMainForm(args);
		}
	}
}
