/*
 * Acts as a serialization surrogate: on write, an object either supplies its own member/data pairs
 * through IUnRemoteSerializable or is handed to RemotingServices. On read, a
 * ContextBoundObjectHolder is swapped for a new instance of the recorded type that is filled by
 * member name, and any other object gets each entry assigned to a matching field. Errors are
 * logged with the app domain name and rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using WelmeVio.Logging;

namespace WelmeVio.Serialization.UnRemoting
{
	[System.Serializable]
	public class UnRemotingSurrogate : ISerializationSurrogate
	{
		public void GetObjectData(object obj,
			SerializationInfo info, StreamingContext context)
		{
			try
			{
				// The interface is accepted either by type or by its full name.
				if (obj is IUnRemoteSerializable ||
				    obj.GetType().GetInterface(
				    	"WelmeVio.Serialization.UnRemoting.IUnRemoteSerializable") != null)
				{
					// Records the object's concrete type instead of MarshalByRefObject.
					if (info.FullTypeName == "System.MarshalByRefObject")
					{
						info.AssemblyName = obj.GetType().Assembly.FullName;
						info.FullTypeName = obj.GetType().FullName;
					}

					string[] members;
					object[] data;
					((IUnRemoteSerializable)obj).GetObjectData(out members, out data);
					ArrayList names = new ArrayList();
					for (int i = 0; i < members.Length; i++)
					{
						// AddValue rejects a repeated name, so only the first value is kept; for
						// members {"a","b","a"}, "a" takes data[0].
						if (!names.Contains(members[i]))
						{
							info.AddValue(members[i], data[i]);
							names.Add(members[i]);
						}
					}
				}
				else
				{
					RemotingServices.GetObjectData(obj, info, context);
				}
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("UnRemotingSurrogate",
					AppDomainEx.GetReallyFriendlyName(AppDomain.CurrentDomain) + ":" +
					ex.ToString());
				throw;
			}
		}

		public object SetObjectData(object obj,
		                            SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			try
			{
				if (obj is ContextBoundObjectHolder)
				{
					Type type = (Type)info.GetValue("Type", typeof(Type));
					ConstructorInfo ci =
						type.GetConstructor(
						new Type[] { typeof(SerializationInfo), typeof(StreamingContext) });
					if (ci == null)
					{
						throw new Exception("ContextBoundObject type \"" + type.FullName +
							"\" doesn't have public serialization constructor defined" +
							" (don't set any members in it!)");
					}

					// Both constructor arguments are null, so that constructor must not read them.
					obj = ci.Invoke(new object[2]);

					string[] names = (string[])info.GetValue("Members", typeof(string[]));
					List<MemberInfo> fields = new List<MemberInfo>(FormatterServices.GetSerializableMembers(type));
					MemberInfo[] members = new MemberInfo[names.Length];
					for (int i = 0; i < names.Length; i++)
					{
						string name = names[i];
						// A name with no match leaves a null entry, and Remove stops one field
						// from matching twice.
						members[i] = fields.Find(f => SettingsXmlFormatter.GetMemberName(f.Name) == name);
						fields.Remove(members[i]);
					}
					object[] data = (object[])info.GetValue("Data", typeof(object[]));

					((IUnRemoteSerializable)obj).SetObjectData(members, data);
					return obj;
				}

				foreach (SerializationEntry entry in info)
				{
					Type declType = obj.GetType();
					FieldInfo member = null;
					// GetField does not return private fields declared on base types, so each base
					// class is searched in turn.
					do
					{
						member = declType.GetField(entry.Name,
							BindingFlags.Instance |
							BindingFlags.Public | BindingFlags.NonPublic);
						declType = declType.BaseType;
					}
					while (member == null && declType != null);

					if (member == null)
					{
						throw new NotSupportedException(string.Format(
							"where did field '{0}' in type '{1}' come from?",
							entry.Name, obj.GetType().FullName));
					}

					// A string value is converted to the field's type, e.g. "42" into an int
					// field.
					if (entry.Value is string && member.FieldType != typeof(string))
					{
						member.SetValue(obj,
							Convert.ChangeType(entry.Value, member.FieldType));
					}
					else
					{
						member.SetValue(obj, entry.Value);
					}
				}
			}
			catch (Exception ex)
			{
				EventLog.AlternateLog("UnRemotingSurrogate",
					AppDomainEx.GetReallyFriendlyName(AppDomain.CurrentDomain) + ":" +
					ex.ToString());
				throw;
			}

			return obj;
		}
	}
}
