/*
 * Exposes the platform's line-break string through a static property on a class that cannot be
 * instantiated.
 */
using System;

namespace WelmeVio.Data.Utils.Environment
{
	internal class XceedEnvironment
	{
    private XceedEnvironment()
    {
    }

    // Public properties
    public static string NewLine
    {
      get { return System.Environment.NewLine; }
    }
	}
}
