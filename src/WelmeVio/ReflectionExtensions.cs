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

		/// <summary>
		/// The value converted to T (a WMI result or out argument): null or a value that does not
		/// convert gives defaultValue.
		/// </summary>
		public static T As<T>(this object value, T defaultValue = default(T))
		{
			if (value is T)
				return (T)value;
			try
			{
				return value == null ? defaultValue : (T)Convert.ChangeType(value, typeof(T));
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				return defaultValue;
			}
		}
	}
}
