/*
 * Supplies the display text for boolean values from two static fields that start as "True" and
 * "False" before LocalizedSettings.Load runs for this type; the two properties and
 * GetLocalizedString all return whatever those fields then hold.
 */
using System;

namespace WelmeVio.Globalization {
    [Serializable]
    public class BoolStrings {
        [LocalizedSetting]
        private static string lsTrue;

        [LocalizedSetting]
        private static string lsFalse;

        static BoolStrings() {
            lsTrue = @"True";
            lsFalse = @"False";

            // Runs only after both defaults are assigned, so the fields already hold text when
            // loading starts.
            LocalizedSettings.Load(typeof(BoolStrings));
        }

        public static string True {
            get {
                return lsTrue;
            }
        }

        public static string False {
            get {
                return lsFalse;
            }
        }

        public static string GetLocalizedString(bool value) {
            if (value) {
                return lsTrue;
            } else {
                return lsFalse;
            }
        }
    }
}
