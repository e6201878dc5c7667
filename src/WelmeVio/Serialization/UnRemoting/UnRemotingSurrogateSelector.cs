/*
 * Sends MarshalByRefObject, its subclasses and ContextBoundObjectHolder to a new
 * UnRemotingSurrogate, with this selector as owner. Every other type falls back to the surrogates
 * registered on the base SurrogateSelector.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Serialization;

namespace WelmeVio.Serialization.UnRemoting
{
	[System.Serializable]
	public class UnRemotingSurrogateSelector : SurrogateSelector
	{
		public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector)
		{
			if (type.FullName == "System.MarshalByRefObject" ||
				type.IsSubclassOf(typeof(MarshalByRefObject)) ||
				type == typeof(ContextBoundObjectHolder))
			{
				selector = this;
				return new UnRemotingSurrogate();
			}

			return base.GetSurrogate(type, context, out selector);
		}
	}
}
