/*
 * Uses ulong.MaxValue as the marker for an undefined update id.
 */
namespace WelmeVio.Traverser {
	public static class FileUpdateIdProviderConstants {
		public static ulong UndefinedUpdateId
		{
			get { return ulong.MaxValue; }
		}
	}
}
