using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace WelmeVio.Ralledex {
	/// <summary>
	/// What the command-line builders read from the members of an attributes container.
	/// </summary>
	public static class ReflectionExtensions {
		/// <summary>
		/// The member's [Description] text (the option name sent to the service), or an empty
		/// string when it has none.
		/// </summary>
		public static string GetMemberDescription(this MemberInfo member) {
			var description = member.GetCustomAttributes(typeof(DescriptionAttribute), true).OfType<DescriptionAttribute>().FirstOrDefault();
			return description == null ? string.Empty : description.Description;
		}

		/// <summary>
		/// Whether the property or field holds values of type T.
		/// </summary>
		public static bool Is<T>(this MemberInfo member) {
			var property = member as PropertyInfo;
			if (property != null)
				return property.PropertyType == typeof(T);
			var field = member as FieldInfo;
			return field != null && field.FieldType == typeof(T);
		}

		/// <summary>
		/// The property or field the expression reads (fsa => fsa.Password gives Password) on the
		/// object's own type.
		/// </summary>
		public static MemberInfo GetMember<TObject, TValue>(TObject obj, Expression<Func<TObject, TValue>> memberAccess) {
			var body = memberAccess.Body as MemberExpression;
			if (body == null)
				throw new ArgumentException("The expression does not read a member", "memberAccess");
			var type = obj == null ? typeof(TObject) : obj.GetType();
			return type.GetMember(body.Member.Name, BindingFlags.Instance | BindingFlags.Public).FirstOrDefault() ?? body.Member;
		}
	}
}
