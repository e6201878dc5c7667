using System;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
{
	public static class StoreWith
	{
		/// <summary>
		/// A store of this value as a part of imm: setting it gives a clone of imm with the part set
		/// through a, imm itself unchanged.
		/// </summary>
		public static Store<T, U> With<T, U>(this U value, T imm, Action<T, U> a) where T : ICloneable<T>
		{
			return Store.Create(imm, value, a);
		}
	}
}
