using System;

namespace WelmeVio.Core.CapabilitiesManagement
{
	/// <summary>
	/// Something a type can do (an engine working with a container, a destination holding one),
	/// recorded against that type in the <see cref="CapabilityRegistry{T}"/>.
	/// </summary>
	public abstract class CapabilityBase
	{
		/// <summary>
		/// Whether the capability applies to objects of the given type. Any type it is registered
		/// for qualifies unless a subclass narrows it.
		/// </summary>
		public virtual bool Supports(Type type)
		{
			return type != null;
		}
	}

	/// <summary>
	/// A capability that only objects of <typeparamref name="T"/> (or types derived from it) can have.
	/// </summary>
	public abstract class CapabilityBase<T> : CapabilityBase
	{
		public override bool Supports(Type type)
		{
			return base.Supports(type) && typeof(T).IsAssignableFrom(type);
		}
	}
}
