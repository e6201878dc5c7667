/*
 * Maps each serialized type name to a Type through a shared synchronized cache, and swaps any
 * ContextBoundObject subclass for ContextBoundObjectHolder so the surrogate can rebuild it.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace WelmeVio.Serialization.UnRemoting
{
	[Serializable]
	public class ContextBoundObjectBinder : SerializationBinder
	{

		static ContextBoundObjectBinder()
		{
			Hashtable table = new Hashtable();
			TypesCache = Hashtable.Synchronized(table);
		}

		public override Type BindToType(string assemblyName, string typeName)
		{
			string parsedband = typeName + "," + assemblyName;
			Type type = (Type)TypesCache[parsedband];
			if (type == null)
			{
				type = Type.GetType(parsedband);
				// A failed lookup stores null, so an unresolvable name is looked up again on every
				// call.
				TypesCache[parsedband] = type;
			}
			if (type != null && type.IsSubclassOf(typeof(ContextBoundObject)))
			{
				return typeof(ContextBoundObjectHolder);
			}
			return type;
		}

		private static Hashtable TypesCache;
	}
}
