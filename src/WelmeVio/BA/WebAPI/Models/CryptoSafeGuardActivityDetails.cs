/*
 * Activity detail carrying an operation name and its log messages; it is excluded from code
 * coverage.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace WelmeVio.BA.WebAPI.Models
{
	[ExcludeFromCodeCoverage]
	public class CryptoSafeGuardActivityDetails : ActivityDetail
	{
		public string Operation { get; set; }
		public IEnumerable<string> LogMessages { get; set; }
	}
}
