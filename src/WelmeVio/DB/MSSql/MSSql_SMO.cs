/*
 * Declares a serializable subclass of MSSql_TSQL with an empty parameterless constructor.
 */
using System;
using System.Data.SqlClient;

using WelmeVio.Logging;
using IDesign;
using IDesign.Helpers;

namespace WelmeVio.DB.MSSql
{
	[Serializable]
	public class MSSql_SMO : MSSql_TSQL
	{
		public MSSql_SMO()
		{
		}
	}
}
