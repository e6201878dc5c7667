using System;
using System.Collections.Generic;

namespace WelmeVio.Core.CapabilitiesManagement
{
	/// <summary>
	/// Which capabilities each type of <typeparamref name="TBase"/> has. The assembly initializers
	/// register them at startup; a type also has the capabilities registered for its base types
	/// and interfaces.
	/// </summary>
	public static class CapabilityRegistry<TBase>
	{
		private static readonly object sync = new object();
		private static readonly Dictionary<Type, List<CapabilityBase>> registered = new Dictionary<Type, List<CapabilityBase>>();

		/// <summary>
		/// Registers a new <typeparamref name="TCapability"/> for <typeparamref name="TTarget"/>.
		/// </summary>
		public static void RegisterCapability<TCapability, TTarget>()
			where TCapability : CapabilityBase, new()
			where TTarget : TBase
		{
			RegisterCapability<TTarget>(new TCapability());
		}

		/// <summary>
		/// Registers the given capability for <typeparamref name="TTarget"/>; a capability of the same
		/// type registered before for it is replaced.
		/// </summary>
		public static void RegisterCapability<TTarget>(CapabilityBase capability)
			where TTarget : TBase
		{
			if (capability == null)
				throw new ArgumentNullException("capability");
			lock (sync)
			{
				List<CapabilityBase> capabilities;
				if (!registered.TryGetValue(typeof(TTarget), out capabilities))
				{
					capabilities = new List<CapabilityBase>();
					registered.Add(typeof(TTarget), capabilities);
				}
				capabilities.RemoveAll(c => c.GetType() == capability.GetType());
				capabilities.Add(capability);
			}
		}

		/// <summary>
		/// Finds the <typeparamref name="TCapability"/> registered for the target's type, its base
		/// types or its interfaces; false (and null) where it has none.
		/// </summary>
		public static bool GetCapability<TCapability>(TBase target, out TCapability capability)
			where TCapability : CapabilityBase
		{
			capability = null;
			if (target == null)
				return false;
			Type targetType = target.GetType();
			lock (sync)
			{
				for (Type type = targetType; type != null; type = type.BaseType)
				{
					if (Find(type, targetType, out capability))
						return true;
				}
				foreach (Type type in targetType.GetInterfaces())
				{
					if (Find(type, targetType, out capability))
						return true;
				}
			}
			return false;
		}

		private static bool Find<TCapability>(Type key, Type targetType, out TCapability capability)
			where TCapability : CapabilityBase
		{
			capability = null;
			List<CapabilityBase> capabilities;
			if (!registered.TryGetValue(key, out capabilities))
				return false;
			foreach (CapabilityBase c in capabilities)
			{
				TCapability match = c as TCapability;
				if (match != null && match.Supports(targetType))
				{
					capability = match;
					return true;
				}
			}
			return false;
		}
	}

	public static class CapabilityExtensions
	{
		/// <summary>
		/// Whether a <typeparamref name="TCapability"/> is registered for the object's type.
		/// </summary>
		public static bool SupportsCapability<TCapability>(this object target)
			where TCapability : CapabilityBase
		{
			TCapability capability;
			return CapabilityRegistry<object>.GetCapability(target, out capability);
		}
	}
}
