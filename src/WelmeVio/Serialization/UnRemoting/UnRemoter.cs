/*
 * Serializes and deserializes objects, including MarshalByRefObject and ContextBoundObject
 * instances, by pairing a binary or SOAP formatter with UnRemotingSurrogateSelector and
 * ContextBoundObjectBinder. UnRemote round-trips an object through one binary stream to get a
 * local copy. The GetObjectData overloads collect serializable field names and values, dropping
 * the __identity field of MarshalByRefObject. SetObjectData writes values back field by field in
 * member order.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;

namespace WelmeVio.Serialization.UnRemoting
{
	/// <summary>
	/// All these serializers will serialize objects
	/// of any type (inherited from ContextBoundObject)
	/// The only exception - fields of ContextBoundObject
	/// will not be serialized
	/// </summary>
	[System.Serializable]
	public class UnRemoter
	{
		public static object UnRemote(object obj)
		{
			// One formatter does both directions, so the surrogates and the binder's type swap
			// apply when writing and when reading back.
			IFormatter formatter = new BinaryFormatter(
				new UnRemotingSurrogateSelector(),
				new StreamingContext(StreamingContextStates.File));
			formatter.Binder = new ContextBoundObjectBinder();

			MemoryStream ms = new MemoryStream();
			using (ms)
			{
				formatter.Serialize(ms, obj);
				// The stream must be rewound after writing, or Deserialize would start at the end
				// and find nothing.
				ms.Position = 0;
				return formatter.Deserialize(ms);
			}
		}

		private static MemberInfo[] RemoveUnserializableMembers(MemberInfo[] memberInfos)
		{
			ArrayList filtered = new ArrayList();
			foreach (MemberInfo info in memberInfos)
			{
				// Skips __identity only when System.MarshalByRefObject declares it; every other
				// member is kept, including same-named fields declared elsewhere.
				if ((SettingsXmlFormatter.GetMemberName(info.Name) == "__identity") &&
				    (info.DeclaringType.FullName == "System.MarshalByRefObject"))
				    continue;

				filtered.Add(info);
			}
			memberInfos = (MemberInfo[]) filtered.ToArray(typeof(MemberInfo));

			return memberInfos;
		}

		public static void GetObjectData(ContextBoundObject obj,
			out string[] members, out object[] data)
		{
			string[] memberNames;
			object[] values;
			GetObjectData((object) obj, out memberNames, out values);
			// Packs the fields under three entries, Type, Members and Data, which are the names
			// the surrogate reads from a ContextBoundObjectHolder.
			members = new string[] { "Type", "Members", "Data" };
			data = new object[] { obj.GetType(), memberNames, values };
		}

		/// <summary>
		/// members of return will always return short type names (without dots at the front)
		/// </summary>
		public static void GetObjectData(object obj, 
			out string[] members, out object[] data)
		{
			members = null;

			// Filtering keeps mi and data index-aligned: data[i] is the value of mi[i], and
			// members[i] is its name after GetMemberName.
			MemberInfo[] mi = FormatterServices.GetSerializableMembers(obj.GetType());

			//filter MemberInfo[]
			mi = RemoveUnserializableMembers(mi);

			data = FormatterServices.GetObjectData(obj, mi);
			members = new string[mi.Length];
			for (int i = 0; i < mi.Length; i++)
			{
				members[i] = SettingsXmlFormatter.GetMemberName(mi[i].Name);
			}
		}

		/// <summary>
		/// members and data must be the same length and every member must be a FieldInfo; data[i]
		/// is assigned to members[i] in order.
		/// </summary>
		public static void SetObjectData(object obj, 
			MemberInfo[] members, object[] data)
		{
			for (int i = 0; i < members.Length; i++)
			{
				FieldInfo fi = members[i] as FieldInfo;
				fi.SetValue(obj, data[i]);
			}
		}




		#region String/Bytes serializers
		/// <summary>
		/// This serializer can serialize MarshalByRefObject/ContextBoundObject
		/// instances as well as ordinary serializable objects
		/// and returns the result as a SOAP string.
		/// </summary>
		public static string SoapSerialize(object obj)
		{
			// The output is rewound and read back as text by StreamReader, which reads it as UTF-8
			// by default.
			IFormatter formatter = new SoapFormatter(new UnRemotingSurrogateSelector(), new StreamingContext(StreamingContextStates.File));
			formatter.Binder = new ContextBoundObjectBinder();

			MemoryStream ms = new MemoryStream();
			using (ms)
			{
				formatter.Serialize(ms, obj);
				ms.Flush();
				ms.Position = 0;
				StreamReader reader = new StreamReader(ms);
				using (reader)
				{
					return reader.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// Deserializes an object from a SOAP string.
		/// Types derived from ContextBoundObject are restored
		/// through ContextBoundObjectHolder.
		/// </summary>
		public static object SoapDeserialize(string soap)
		{
			IFormatter formatter = new SoapFormatter(new UnRemotingSurrogateSelector(), new StreamingContext(StreamingContextStates.File));
			formatter.Binder = new ContextBoundObjectBinder();


			MemoryStream ms = new MemoryStream();
			using (ms)
			{
				// The string is written as UTF-8 and flushed before rewinding, so the formatter
				// sees the whole document from its start.
				using (StreamWriter writer = new StreamWriter(ms, Encoding.UTF8))
				{
					writer.Write(soap);
					writer.Flush();
					ms.Position = 0;
					return formatter.Deserialize(ms);
				}
			}
		}

		public static byte[] BinarySerialize(object obj)
		{
			IFormatter formatter = new BinaryFormatter(
				new UnRemotingSurrogateSelector(), 
				new StreamingContext(StreamingContextStates.File));
			formatter.Binder = new ContextBoundObjectBinder();

			MemoryStream ms = new MemoryStream();
			using (ms)
			{
				formatter.Serialize(ms, obj);
				ms.Flush();
				// ToArray copies the full buffer whatever the current Position is, so no rewind is
				// needed.
				return ms.ToArray();
			}
		}

		public static object BinaryDeserialize(byte[] data)
		{
			IFormatter formatter = new BinaryFormatter(
				new UnRemotingSurrogateSelector(), 
				new StreamingContext(StreamingContextStates.File));
			formatter.Binder = new ContextBoundObjectBinder();

			// The stream reads the caller's array from position zero.
			MemoryStream ms = new MemoryStream(data);
			using (ms)
			{
				return formatter.Deserialize(ms);
			}
		}
		#endregion
	}
}
