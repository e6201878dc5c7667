/*
 * Derives from ApplicationException rather than from GZipException, so handlers catching
 * GZipException do not catch it.
 */
using System;

namespace WelmeVio.Data.GZip
{
	public class QuickGZipException : System.ApplicationException
	{
		public QuickGZipException(string message) : base(message)
		{
		}

		public QuickGZipException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
