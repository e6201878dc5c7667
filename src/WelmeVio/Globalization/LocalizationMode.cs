using System;
using System.Globalization;
using System.Threading;
using WelmeVio.Preferences;

namespace WelmeVio.Globalization
{
	/// <summary>
	/// Which language the program runs in, from BasicPreferences.LanguageCode: English (the strings
	/// in the code), a translated language (Localize, with that language's culture as TestCulture),
	/// or "bob", the pseudo-language that shows every string marked for a visual check.
	/// </summary>
	public static class LocalizationMode
	{
		const string VisualCheckLanguage = "bob";

		static string LanguageCode
		{
			get { return BasicPreferences.GetInstance().LanguageCode ?? string.Empty; }
		}

		/// <summary>
		/// True when the program runs in a translated language.
		/// </summary>
		public static bool Localize
		{
			get
			{
				string code = LanguageCode;
				return code.Length > 0 && !VisualCheck && !code.StartsWith("en", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// True when the program runs in the visual-check pseudo-language.
		/// </summary>
		public static bool VisualCheck
		{
			get { return string.Equals(LanguageCode, VisualCheckLanguage, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// The culture name of the translated language.
		/// </summary>
		public static string TestCulture
		{
			get { return LanguageCode; }
		}

		/// <summary>
		/// Gives the current thread the culture of the program's language (threads of the thread
		/// pool start with the machine's).
		/// </summary>
		public static void EnsureCorrectCultureOnCurrentThread()
		{
			if (!Localize)
				return;
			try
			{
				CultureInfo culture = CultureInfo.GetCultureInfo(TestCulture);
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = culture;
			}
			catch (CultureNotFoundException)
			{
			}
		}
	}
}
