/*
 * Combinable bit flags for C-style expression options, each a distinct bit, with None meaning
 * zero.
 */
using System;
using WelmeVio.Globalization;
using WelmeVio.Functional;


namespace WelmeVio.Text.CStyleExpressions {
	[Flags]
	public enum CStyleExOptions {
		None=0,
		IgnoreCase=0x00000001,
		StringCanIncludeNewlines=0x00000002,
		FormatMessageStyle=0x00000004
	}
}
