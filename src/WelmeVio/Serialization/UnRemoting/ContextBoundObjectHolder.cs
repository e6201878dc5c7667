/*
 * The binder substitutes this type for ContextBoundObject subclasses, and the surrogate reads its
 * Type, Members and Data entries.
 */
using System;
using System.Reflection;
using System.Web;

namespace WelmeVio.Serialization.UnRemoting
{
	[Serializable]
	internal class ContextBoundObjectHolder
	{
		public Type Type;
		public MemberInfo[] Members;
		public object[] Data;
	}
}
