/*
 * Declares a serializable I_DBCommands implementation; its parameterless constructor is empty.
 */
using System;
using System.Data.SqlClient;

using WelmeVio.DB.Exceptions;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using IDesign;
using IDesign.Helpers;

namespace WelmeVio.DB.MSSql
{
	[Serializable]
	public class MSSql_TSQL : I_DBCommands
	{
		public MSSql_TSQL()
		{
		}
	}
}
