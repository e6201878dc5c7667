/*
 * Flags; NormalAndKey, 0x0C, is Key 0x04 combined with Normal 0x08.
 */
using System;


namespace WelmeVio.Settings {
[Flags] public enum MemberSettingType {
	None=0, Localized=0x01, Static=0x02, Key=0x04, Normal=0x08, NormalAndKey=0x0C, All=0x10, TargetedLocalized=0x20
}
}
