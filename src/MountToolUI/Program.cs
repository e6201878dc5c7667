/*
 * The application entry point. Main builds a Program from the command-line arguments and calls the
 * inherited Main, which relies on the CreateMainForm and HandleException overrides here. The first
 * argument, if present, names a MountType; otherwise HyperVImage is used. A license check and then
 * a VHD API check decide whether MainForm, IncompatibleForm or no form is returned. Exceptions are
 * logged; three known UI error messages are ignored, and the rest go to base handling and then a
 * popup.
 */
using System;
using System.Windows.Forms;
using WelmeVio;
using WelmeVio.Commands;
using WelmeVio.Commands.Remoting;
using WelmeVio.PrineRex;
using WelmeVio.PrineRex.Diagnostics.UI;
using WelmeVio.IO.Remoting;
using WelmeVio.Logging;
using System.Diagnostics;
using WelmeVio.Functional;
using WelmeVio.BA.Licensing;

namespace MountToolUI
{
	public class Program : PrineRexExceptionCatchingProgram
	{
		public string[] Args { get { return args; } }

		[STAThread]
		static void Main(string[] args)
		{
			new Program(args).Main();
		}

		public Program(string[] args)
		{
			this.args = args;
		}

		const MountType DEFAULT_MOUNT_TYPE = MountType.HyperVImage;
		private Form form;
		private string[] args;

		protected override void HandleException(ExceptionCatchMethod method, string exceptionTypeDescription, object exceptionObject)
		{
			Exception exception = exceptionObject as Exception;

			try
			{
				// Wrapped in an empty catch so that a failure while logging does not stop the rest
				// of the handling.
				WelmeVio.Logging.EventLog.LogError(ErrorLevel.High, "exceptions", "401", "possible exception being handled", exception);
			}
			catch { }

			if (exception != null && exception.Message != null)
			{
				// These three messages are matched by substring and return before both the base
				// handler and the popup.
				if(exception.Message.Contains("Object is currently in use elsewhere")) { return; }
				if(exception.Message.Contains("A generic error occurred in GDI+")) { return; }
				if(exception.Message.Contains("Error creating window handle")) { return; }
			}

			base.HandleException(method, exceptionTypeDescription, exceptionObject);

			// A thrown object that is not an Exception still gets base handling, but no popup.
			if (exception == null) { return; }

			using (ExceptionPopup popup = new ExceptionPopup(exception))
			{
				popup.TopMost = true;
				// The popup is owned by the main form, which is still null if the failure happens
				// before CreateMainForm sets it.
				popup.ShowDialog(form);
			}
		}

		static bool IsSystemCompatible(MountType mountType)
		{
			// The result depends only on the library's VHD API flag, not on mountType.
			return MountToolLib.MountToolConfiguration.IsVhdApiAvailable;
		}

		protected override Form CreateMainForm()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			MountType mountType = DEFAULT_MOUNT_TYPE;

			if (args.Length > 0)
			{
				// Case-insensitive, so "hypervimage" is accepted; a name that does not parse
				// throws, and the default is kept.
				try { mountType = (MountType)Enum.Parse(typeof(MountType), args[0], true); }
				catch { mountType = DEFAULT_MOUNT_TYPE; }
			}

			// Returns the first form the Maybe holds; if it holds none, the loop body never runs
			// and null is returned.
			foreach(var mainForm in GetMainForm(mountType, null, args))
			{
				form = mainForm;
				return mainForm;
			}

			return null;
		}

		public static Maybe<Form> GetMainForm(MountType mountType, Control owner, string[] args)
		{
			// The license check shows its own UI; on failure no form is created.
			if(!LicenseEnsurerFactory.Create().EnsureLicensedWithUI(BACapabilities.ImagingNtbackup, null))
			{
				return (Form)null;
			}

			if (!IsSystemCompatible(mountType)) { return new IncompatibleForm(); }

			return new MainForm(mountType, args);
		}
	}
}
