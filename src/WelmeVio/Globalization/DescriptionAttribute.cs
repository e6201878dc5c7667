/*
 * Redeclares the framework's description attribute in this namespace and passes the text straight
 * to the base constructor.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using WelmeVio.Threading;

namespace WelmeVio.Globalization
{
	[AttributeUsage(AttributeTargets.All)]
	public class DescriptionAttribute : System.ComponentModel.DescriptionAttribute
	{
		public DescriptionAttribute(string description)
			:base(description)
		{ }
	}
}
