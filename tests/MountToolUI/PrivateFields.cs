using System.Reflection;

namespace WelmeVio.Tests.MountToolUITests
{
	/// <summary>
	/// The mount tool's forms keep their controls in private fields (as the designer makes them);
	/// the tests reach them by name.
	/// </summary>
	internal static class PrivateFields
	{
		public static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}
	}
}
