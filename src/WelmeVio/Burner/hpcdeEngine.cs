/*
 * Keeps one shared SolteLin engine, created on first access to Engine: the library is initialized,
 * an engine created, licensed and initialized. The static Dispose shuts it down, so the next
 * access builds a new one.
 */
using System;
using SolteLin.Burner;

namespace WelmeVio.Burner
{
	[Serializable]
	internal class hpcdeEngine : System.Object
	{
		class Wrapper
		{
			internal Engine theEngine;

			internal Wrapper()
			{
				SolteLin.Burner.Library.Initialize();
                theEngine = Library.CreateEngine();
                theEngine.SetLicenseInfo("Example Company", "Example Company", "<PRIMOBURNER_LICENSE_KEY>");
				theEngine.Initialize();
			}

			/// <summary>
			/// The null check makes a second call, such as from the finalizer, do nothing.
			/// </summary>
			public void Dispose()
			{
				if (theEngine != null)
				{
					theEngine.Shutdown();
					theEngine.Dispose();
					theEngine = null;
					Library.Shutdown();
				}
			} //Dispose

			~Wrapper()
			{
				Dispose();
			}

		}
		private static Wrapper theWrapper;

		public static Engine Engine
		{
			get 
			{
				if (theWrapper == null)
					theWrapper = new Wrapper();
				return theWrapper.theEngine;
			}
		}

		public static void Dispose()
		{
			if (theWrapper != null)
			{
				theWrapper.Dispose();
				theWrapper = null;
			}
		}
	}
}
