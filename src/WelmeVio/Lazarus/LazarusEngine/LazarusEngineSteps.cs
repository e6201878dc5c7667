/*
 * Holds the display names of the Lazarus engine steps as static strings marked LocalizedSetting.
 * Field initializers run before the static constructor, so the literals shown are the values until
 * LocalizedSettings.Load is handed this type on first use of the class.
 */
using System;
using WelmeVio.Globalization;

namespace WelmeVio.Lazarus.LazarusEngine
{
	[Serializable]
	public class LazarusEngineSteps
	{
		[LocalizedSetting]
		public static string VSS = "Perform VSS snapshot";

		[LocalizedSetting]
		public static string ExchangeConsistencyCheck = "Perform Exchange consistency check";

		[LocalizedSetting]
		public static string ReverseIncrementalFixing = "Check reverse-incremental";

		[LocalizedSetting]
		public static string ReverseIncrementalCreating = "Create reverse-incremental";

		[LocalizedSetting]
		public static string GetBackupItems = "Report backed up items";

		[LocalizedSetting]
		public static string CreateFileCatalogue = "Create file catalogue";

        [LocalizedSetting]
        public static string CompileMediaUsage = "Compile media usage";


        static LazarusEngineSteps()
		{
			LocalizedSettings.Load(typeof(LazarusEngineSteps));
		}
	}
}
