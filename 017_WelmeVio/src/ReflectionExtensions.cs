using System;
using System.Linq.Expressions;

namespace WelmeVio
{
	/// <summary>
	/// Names of members taken from expressions, so a rename reaches the strings too.
	/// </summary>
	public static class ReflectionExtensions
	{
		/// <summary>
		/// The name of the property or field the expression reads (x => x.Enabled gives "Enabled");
		/// obj only fixes T and may be null.
		/// </summary>
		public static string GetMemberName<T, TResult>(this T obj, Expression<Func<T, TResult>> memberAccess)
		{
			var body = memberAccess.Body as MemberExpression;
			if (body == null)
				throw new ArgumentException("The expression does not read a member", "memberAccess");
			return body.Member.Name;
		}
	}
}
