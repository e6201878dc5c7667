using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

using WelmeVio.Settings;

namespace WelmeVio.Serialization
{
	/// <summary>
	/// Writes setting values as XML elements and reads them back: plain values as text, arrays,
	/// lists and dictionaries as items, settings objects by their setting fields, other serializable
	/// objects by their serialization data or fields. An element whose value is not of the declared
	/// type names its type in a "type" attribute; a null value is an empty element marked null.
	/// </summary>
	public static class SettingsXmlFormatter
	{
		const string TypeAttribute = "type";
		const string NullAttribute = "null";
		const string ItemElement = "Item";
		const string EntryElement = "Entry";
		const string KeyElement = "Key";
		const string ValueElement = "Value";

		static readonly StreamingContext fileContext = new StreamingContext(StreamingContextStates.File);

		/// <summary>
		/// The plain member name of a serializable member: FormatterServices names an inherited
		/// private field "DeclaringType+field".
		/// </summary>
		public static string GetMemberName(string name)
		{
			int index = name.LastIndexOf('+');
			return index < 0 ? name : name.Substring(index + 1);
		}

		public static string EncodeName(string name)
		{
			return XmlConvert.EncodeLocalName(name);
		}

		public static string DecodeName(string name)
		{
			return XmlConvert.DecodeName(name);
		}

		/// <summary>
		/// The type name written in the "type" attribute: the full name and the assembly's simple
		/// name, so the value reads back whatever the assembly's version.
		/// </summary>
		public static string GetTypeName(Type type)
		{
			if (type.IsGenericType)
			{
				Type[] args = type.GetGenericArguments();
				string[] names = new string[args.Length];
				for (int i = 0; i < args.Length; i++)
					names[i] = "[" + GetTypeName(args[i]) + "]";
				return type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", names) + "], " + type.Assembly.GetName().Name;
			}
			return type.FullName + ", " + type.Assembly.GetName().Name;
		}

		public static Type ResolveType(string typeName)
		{
			Type type = Type.GetType(typeName, false);
			if (type != null)
				return type;
			// Without the assembly part, or when the assembly is loaded under another name, the
			// loaded assemblies are searched by full name.
			string fullName = typeName;
			int comma = typeName.LastIndexOf(", ", StringComparison.Ordinal);
			if (comma > 0 && typeName.IndexOf(']', comma) < 0)
				fullName = typeName.Substring(0, comma);
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName, false);
				if (type != null)
					return type;
			}
			throw new SerializationException("Unknown type '" + typeName + "' in the settings data");
		}

		#region Writing
		/// <summary>
		/// Fills element with value, declared as declaredType. encrypt marks an encrypted setting;
		/// the value is written as it is (the tree gives no scheme for encrypting settings).
		/// </summary>
		public static void WriteValue(XmlElement element, object value, Type declaredType, bool encrypt)
		{
			if (value == null)
			{
				element.SetAttribute(NullAttribute, "true");
				return;
			}

			// A Type value is a runtime-internal subclass of Type; it is written as a Type.
			Type type = value is Type ? typeof(Type) : value.GetType();
			Type declared = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
			// A runtime-internal wrapper (SortedList.Synchronized's...) is written as the collection it wraps.
			while (!type.IsVisible && type.Assembly == typeof(object).Assembly)
				type = type.BaseType;
			if (type != declared)
				element.SetAttribute(TypeAttribute, GetTypeName(type));

			string text;
			if (TryFormatSimple(value, out text))
			{
				element.InnerText = text;
			}
			else if (value is Array)
			{
				Type elementType = type.GetElementType();
				foreach (object item in (Array)value)
					WriteValue(Append(element, ItemElement), item, elementType, false);
			}
			else if (value is IDictionary)
			{
				Type[] argTypes = GetGenericArguments(type, typeof(IDictionary<,>));
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					XmlElement entryElement = Append(element, EntryElement);
					WriteValue(Append(entryElement, KeyElement), entry.Key, argTypes == null ? typeof(object) : argTypes[0], false);
					WriteValue(Append(entryElement, ValueElement), entry.Value, argTypes == null ? typeof(object) : argTypes[1], false);
				}
			}
			else if (value is IList)
			{
				Type[] argTypes = GetGenericArguments(type, typeof(IList<>));
				foreach (object item in (IList)value)
					WriteValue(Append(element, ItemElement), item, argTypes == null ? typeof(object) : argTypes[0], false);
			}
			else if (ClassSettingAttribute.IsSettingType(type) || value is SettingsBase)
			{
				WriteSettingFields(element, value, SettingsSerializer.GetSettingFields(type, FieldSetType.Normal));
			}
			else if (value is ISerializable)
			{
				if (!type.IsSerializable)
					throw new SerializationException("Type '" + type.FullName + "' is not serializable");
				SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
				((ISerializable)value).GetObjectData(info, fileContext);
				foreach (SerializationEntry entry in info)
				{
					XmlElement memberElement = Append(element, entry.Name);
					// Serialization data carries no declared types of its own, so every value
					// names its type.
					WriteValue(memberElement, entry.Value, typeof(void), false);
				}
			}
			else
			{
				if (!type.IsSerializable)
					throw new SerializationException("Type '" + type.FullName + "' is not serializable");
				MemberInfo[] members = FormatterServices.GetSerializableMembers(type, fileContext);
				object[] data = FormatterServices.GetObjectData(value, members);
				for (int i = 0; i < members.Length; i++)
					WriteValue(Append(element, members[i].Name), data[i], ((FieldInfo)members[i]).FieldType, false);
			}
		}

		/// <summary>
		/// Writes each of the fields of obj as a child element named after the field.
		/// </summary>
		public static void WriteSettingFields(XmlElement element, object obj, SettingField[] fields)
		{
			object[] values = new object[fields.Length];
			SettingsBase settings = obj as SettingsBase;
			if (settings != null)
			{
				FieldInfo[] fieldMembers = new FieldInfo[fields.Length];
				for (int i = 0; i < fields.Length; i++)
					fieldMembers[i] = fields[i].Field;
				settings.GetObjectData(fieldMembers, out values);
			}
			else
			{
				for (int i = 0; i < fields.Length; i++)
					values[i] = fields[i].Field.GetValue(fields[i].Field.IsStatic ? null : obj);
			}
			for (int i = 0; i < fields.Length; i++)
				WriteValue(Append(element, fields[i].Name), values[i], fields[i].Field.FieldType, fields[i].Encrypted);
		}

		static XmlElement Append(XmlElement parent, string name)
		{
			XmlElement child = parent.OwnerDocument.CreateElement(EncodeName(name));
			parent.AppendChild(child);
			return child;
		}

		static bool TryFormatSimple(object value, out string text)
		{
			text = null;
			if (value is string)
				text = (string)value;
			else if (value is Enum)
				text = value.ToString();
			else if (value is bool)
				text = XmlConvert.ToString((bool)value);
			else if (value is char)
				text = XmlConvert.ToString((char)value);
			else if (value is double)
				text = ((double)value).ToString("R", CultureInfo.InvariantCulture);
			else if (value is float)
				text = ((float)value).ToString("R", CultureInfo.InvariantCulture);
			else if (value is DateTime)
				text = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			else if (value is DateTimeOffset)
				text = XmlConvert.ToString((DateTimeOffset)value);
			else if (value is TimeSpan)
				text = XmlConvert.ToString((TimeSpan)value);
			else if (value is Guid)
				text = value.ToString();
			else if (value is byte[])
				text = Convert.ToBase64String((byte[])value);
			else if (value is Type)
				text = ((Type)value).AssemblyQualifiedName;
			else if (value is Version)
				text = value.ToString();
			else if (value.GetType().IsPrimitive || value is decimal)
				text = Convert.ToString(value, CultureInfo.InvariantCulture);
			return text != null;
		}

		static Type[] GetGenericArguments(Type type, Type genericInterface)
		{
			foreach (Type face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == genericInterface)
					return face.GetGenericArguments();
			}
			return null;
		}
		#endregion

		#region Reading
		/// <summary>
		/// Reads the value element holds. existing is the value the member has now: a settings
		/// object of the same type is filled in place rather than replaced.
		/// </summary>
		public static object ReadValue(XmlElement element, Type declaredType, object existing, bool decrypt)
		{
			if (element.GetAttribute(NullAttribute) == "true")
				return null;

			Type type = Nullable.GetUnderlyingType(declaredType) ?? declaredType;
			string typeName = element.GetAttribute(TypeAttribute);
			if (typeName.Length > 0)
				type = ResolveType(typeName);

			object value;
			if (TryParseSimple(element.InnerText, type, decrypt, out value))
				return value;

			if (type.IsArray)
			{
				List<XmlElement> items = ChildElements(element);
				Type elementType = type.GetElementType();
				Array array = Array.CreateInstance(elementType, items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(ReadValue(items[i], elementType, null, false), i);
				return array;
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				IDictionary dictionary = (IDictionary)Activator.CreateInstance(type, true);
				Type[] argTypes = GetGenericArguments(type, typeof(IDictionary<,>));
				foreach (XmlElement entry in ChildElements(element))
				{
					XmlElement keyElement = entry[KeyElement];
					XmlElement valueElement = entry[ValueElement];
					if (keyElement == null || valueElement == null)
						throw new SerializationException("Dictionary entry without key or value in element '" + element.Name + "'");
					object key = ReadValue(keyElement, argTypes == null ? typeof(object) : argTypes[0], null, false);
					dictionary[key] = ReadValue(valueElement, argTypes == null ? typeof(object) : argTypes[1], null, false);
				}
				return dictionary;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				// A wrapper such as ArrayList.Synchronized's has no constructor of its own: the declared list type is made.
				bool constructible = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
				IList list = (IList)Activator.CreateInstance(constructible ? type : declaredType, true);
				Type[] argTypes = GetGenericArguments(type, typeof(IList<>));
				foreach (XmlElement item in ChildElements(element))
					list.Add(ReadValue(item, argTypes == null ? typeof(object) : argTypes[0], null, false));
				return list;
			}
			if (ClassSettingAttribute.IsSettingType(type) || typeof(SettingsBase).IsAssignableFrom(type))
			{
				SettingField[] fields = SettingsSerializer.GetSettingFields(type, FieldSetType.Normal);
				if (existing != null && existing.GetType() == type)
				{
					ReadSettingFields(element, existing, fields, false);
					SettingsSerializer.CallDeserializationCallback(existing);
					return existing;
				}
				if (typeof(ISerializable).IsAssignableFrom(type))
					return CreateFromInfo(type, ReadSettingInfo(element, type, fields));
				object created = FormatterServices.GetUninitializedObject(type);
				ReadSettingFields(element, created, fields, false);
				SettingsSerializer.CallDeserializationCallback(created);
				return created;
			}
			if (typeof(ISerializable).IsAssignableFrom(type))
			{
				SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
				foreach (XmlElement member in ChildElements(element))
				{
					object memberValue = ReadValue(member, typeof(object), null, false);
					info.AddValue(DecodeName(member.Name), memberValue, memberValue == null ? typeof(object) : memberValue.GetType());
				}
				return CreateFromInfo(type, info);
			}
			if (!type.IsSerializable)
				throw new SerializationException("Type '" + type.FullName + "' is not serializable");
			MemberInfo[] members = FormatterServices.GetSerializableMembers(type, fileContext);
			object result = FormatterServices.GetUninitializedObject(type);
			object[] data = new object[members.Length];
			for (int i = 0; i < members.Length; i++)
			{
				XmlElement memberElement = element[EncodeName(members[i].Name)];
				FieldInfo field = (FieldInfo)members[i];
				data[i] = memberElement == null ? (field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null) : ReadValue(memberElement, field.FieldType, null, false);
			}
			result = FormatterServices.PopulateObjectMembers(result, members, data);
			SettingsSerializer.CallDeserializationCallback(result);
			return result;
		}

		/// <summary>
		/// Sets each of the fields that element holds a child for; fields without a child keep
		/// their value. With keepWhenNull a saved null does not replace a value the field has.
		/// Returns how many fields were read.
		/// </summary>
		public static int ReadSettingFields(XmlElement element, object obj, SettingField[] fields, bool keepWhenNull)
		{
			int count = 0;
			foreach (SettingField field in fields)
			{
				XmlElement child = element[EncodeName(field.Name)];
				if (child == null)
					continue;
				object target = field.Field.IsStatic ? null : obj;
				object current = field.Field.GetValue(target);
				object value = ReadValue(child, field.Field.FieldType, current, field.Encrypted);
				if (value == null && keepWhenNull && current != null)
					continue;
				if (value == null && field.Field.FieldType.IsValueType && Nullable.GetUnderlyingType(field.Field.FieldType) == null)
					continue;
				if (field.Field.IsLiteral)
					continue;
				field.Field.SetValue(target, value);
				count++;
			}
			return count;
		}

		/// <summary>
		/// The serialization data a settings object's deserialization constructor reads, taken from
		/// the element's setting fields.
		/// </summary>
		static SerializationInfo ReadSettingInfo(XmlElement element, Type type, SettingField[] fields)
		{
			SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
			foreach (SettingField field in fields)
			{
				XmlElement child = element[EncodeName(field.Name)];
				if (child == null)
					continue;
				info.AddValue(field.Name, ReadValue(child, field.Field.FieldType, null, field.Encrypted), field.Field.FieldType);
			}
			return info;
		}

		static object CreateFromInfo(Type type, SerializationInfo info)
		{
			ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
				new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
			if (ctor == null)
				throw new SerializationException("Type '" + type.FullName + "' has no deserialization constructor");
			object obj = FormatterServices.GetUninitializedObject(type);
			try
			{
				ctor.Invoke(obj, new object[] { info, fileContext });
			}
			catch (TargetInvocationException e)
			{
				throw new SerializationException("Deserializing '" + type.FullName + "' failed: " + e.InnerException.Message, e.InnerException);
			}
			SettingsSerializer.CallDeserializationCallback(obj);
			return obj;
		}

		static bool TryParseSimple(string text, Type type, bool decrypt, out object value)
		{
			value = null;
			CultureInfo invariant = CultureInfo.InvariantCulture;
			if (type == typeof(string))
				value = text;
			else if (type.IsEnum)
				value = Enum.Parse(type, text);
			else if (type == typeof(bool))
				value = XmlConvert.ToBoolean(text);
			else if (type == typeof(char))
				value = XmlConvert.ToChar(text);
			else if (type == typeof(DateTime))
				value = XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
			else if (type == typeof(DateTimeOffset))
				value = XmlConvert.ToDateTimeOffset(text);
			else if (type == typeof(TimeSpan))
				value = XmlConvert.ToTimeSpan(text);
			else if (type == typeof(Guid))
				value = new Guid(text);
			else if (type == typeof(byte[]))
				value = Convert.FromBase64String(text);
			else if (type == typeof(Type))
				value = ResolveType(text);
			else if (type == typeof(Version))
				value = new Version(text);
			else if (type.IsPrimitive || type == typeof(decimal))
				value = Convert.ChangeType(text, type, invariant);
			else
				return false;
			return true;
		}

		static List<XmlElement> ChildElements(XmlElement element)
		{
			List<XmlElement> children = new List<XmlElement>();
			foreach (XmlNode node in element.ChildNodes)
			{
				if (node is XmlElement)
					children.Add((XmlElement)node);
			}
			return children;
		}
		#endregion
	}
}
