using System;
using System.Windows.Forms;

using WelmeVio.PrineRex;

namespace PrineRexRestore
{
	/// <summary>
	/// Starts the restore console: its main form, whose controller loads the backups of the
	/// execution keys given as arguments (or the newest known ones) once it shows.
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
			return new MainForm(args);
		}
	}
}
