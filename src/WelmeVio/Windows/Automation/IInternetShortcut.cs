/*
 * Plain structs laid out like the Win32 list-view item, point, rectangle and window placement
 * structures, for passing to native calls, so field order must stay as declared.
 */
using System;


namespace WelmeVio.Windows.Automation {
public struct LVITEM {
	public UInt32 mask;
	public Int32 item;
	public Int32 subitem;
	public UInt32 state;
	public UInt32 stateMask;
	public string text;
	public Int32 textMax;
	public Int32 image;
	public Int32 indent;
	public Int32 groupId;
}
public struct Point {
	public Int32 X;
	public Int32 Y;
}
public struct Rect {
	public Int32 Left;
	public Int32 Top;
	public Int32 Right;
	public Int32 Bottom;
}
public struct WindowPlacement {
	/// <summary>
	/// length is internal, so code outside the assembly cannot set it, yet native window placement
	/// calls expect it to hold the struct's size.
	/// </summary>
	internal Int32 length;
	private Int32 flags;
	public API.ShowWindowConsts WindowState;
	public Point MinPosition;
	public Point MaxPosition;
	public Rect NormalPosition;
}
}
