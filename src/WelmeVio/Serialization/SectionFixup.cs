/*
 * Holds the support types for section-based serialization. SectionFixupRef records a place to
 * patch: an object plus either a member or an array index. SectionFixup names a section, holds the
 * object currently at its source, and keeps the list of refs that must receive the restored value.
 * SectionSerialize pairs a section name with the object to write and an optional list of member
 * names. MyMessage is a Hashtable-backed, serializable copy of a remoting message that can be
 * rebuilt into MethodCall, ConstructionCall or MethodResponse objects.
 */
using System;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Collections;
using System.Security.AccessControl;
using System.Security.Principal;
using System.DirectoryServices;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Activation;


namespace WelmeVio.Serialization
{
	/// <summary>
	/// Only one addressing mode is filled in per instance. The MemberInfo constructor leaves
	/// MemberIndex at 0, and the index constructor leaves MemberInfo null, so check MemberInfo
	/// first.
	/// </summary>
	internal class SectionFixupRef
	{
		public readonly object ObjToFix;
		public readonly MemberInfo MemberInfo;
		public readonly int MemberIndex;

		public SectionFixupRef(object objToFix, MemberInfo memberInfo)
		{
			this.ObjToFix = objToFix;
			this.MemberInfo = memberInfo;
		}

		public SectionFixupRef(object objToFix, int memberIndex)
		{
			this.ObjToFix = objToFix;
			this.MemberIndex = memberIndex;
		}
	}

	[Serializable]
	public class MyMessage : System.Runtime.Remoting.Messaging.IMessage, System.Runtime.Serialization.ISerializable
	{
		private Hashtable _Properties;

		public System.Collections.IDictionary Properties
		{
			get { return (System.Collections.IDictionary)this._Properties; }
		}

		public MyMessage()
		{
			this._Properties = new Hashtable();
		}

		/// <summary>
		/// Turns each name/value pair written by GetObjectData back into a property, so a
		/// serialize/deserialize round trip keeps all entries.
		/// </summary>
		public MyMessage(SerializationInfo info, StreamingContext context)
			: this()
		{
			System.Runtime.Serialization.SerializationInfoEnumerator enumerator = info.GetEnumerator();
			while (enumerator.MoveNext())
				_Properties.Add(enumerator.Name, enumerator.Value);
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException if the source yields the same key twice.
		/// </summary>
		public MyMessage(System.Runtime.Remoting.Messaging.IMessage msg)
			: this()
		{
			//copy through the dictionary enumerator when available, otherwise through the keys
			System.Collections.IDictionaryEnumerator enumerator = msg.Properties.GetEnumerator();
			if (enumerator != null)
			{
				while (enumerator.MoveNext())
					_Properties.Add(enumerator.Key, enumerator.Value);
			}
			else
			{
				foreach (string key in msg.Properties.Keys)
					_Properties.Add(key, msg.Properties[key]);
			}
		}

		/// <summary>
		/// Every key is cast to string, so a non-string key throws InvalidCastException here.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			System.Collections.IDictionaryEnumerator enumerator = _Properties.GetEnumerator();
			while (enumerator.MoveNext())
				info.AddValue((string)enumerator.Key, enumerator.Value);
		}

		/// <summary>
		/// Header order follows Hashtable enumeration order, not the order in which properties were
		/// added.
		/// </summary>
		public Header[] ToHeaders()
		{
			int i = 0;
			Header[] headers = new Header[_Properties.Count];
			System.Collections.IDictionaryEnumerator enumerator = _Properties.GetEnumerator();
			while (enumerator.MoveNext())
				headers[i++] = new Header((string)enumerator.Key, enumerator.Value);
			return headers;
		}

		/// <summary>
		/// Copies every property into a new message. A nested MyMessage becomes a ConstructionCall
		/// or MethodCall, and arrays have their MyMessage elements converted recursively in place.
		/// For example, {"__MethodName":"Add","__Args":[MyMessage]} yields a MethodCall whose
		/// __Args element is itself a MethodCall.
		/// </summary>
		public MethodCall ConvertMyMessagePropertiesToMethodCall()
		{
			MyMessage msg = this;

			MyMessage result = new MyMessage(); //this is new MethodCall (attribute types are lost by serialization)
			System.Collections.IDictionaryEnumerator enumerator = msg.Properties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				object val = enumerator.Value;
				if (val == null)
				{
					result.Properties[enumerator.Key] = val;
				}
				else
				{
					Type valType = enumerator.Value.GetType();

					if (valType == typeof(MyMessage)) //this will always be in properties (it's the object to invoke method on)
					{
						MyMessage newEnumVal = (MyMessage)enumerator.Value;
						// A missing __MethodName casts to null, which does not equal ".ctor", so
						// the value becomes a MethodCall.
						if ((string)newEnumVal.Properties["__MethodName"] == ".ctor")
							val = new ConstructionCall((System.Runtime.Remoting.Messaging.IMessage)(MyMessage)enumerator.Value);
						else
							val = new MethodCall((System.Runtime.Remoting.Messaging.IMessage)(MyMessage)enumerator.Value);
					}
					else if (valType.IsArray)
					{
						Array valArray = (Array)enumerator.Value;
						for (int i = 0; i < valArray.Length; i++)
						{
							object subtype = valArray.GetValue(i);
							if (subtype != null && subtype.GetType() == typeof(MyMessage))
								valArray.SetValue(((MyMessage)subtype).ConvertMyMessagePropertiesToMethodCall(), i);
						}
						val = enumerator.Value;
					}
					result.Properties[enumerator.Key] = val;
				}
			}

			if ((string)result.Properties["__MethodName"] == ".ctor")
				return new ConstructionCall((System.Runtime.Remoting.Messaging.IMessage)result);
			else
				return new MethodCall((System.Runtime.Remoting.Messaging.IMessage)result);
		}

		/// <summary>
		/// Mirrors ConvertMyMessagePropertiesToMethodCall, but nested ".ctor" messages become
		/// ConstructionResponse objects tied to the given call mc.
		/// </summary>
		public MethodResponse ConvertMyMessagePropertiesToMethodResponse(MethodCall mc)
		{
			MyMessage msg = this;

			MyMessage result = new MyMessage(); //this is new MethodCall (attribute types are lost by serialization)
			System.Collections.IDictionaryEnumerator enumerator = msg.Properties.GetEnumerator();
			while (enumerator.MoveNext())
			{
				object val = enumerator.Value;
				if (val == null)
				{
					result.Properties[enumerator.Key] = val;
				}
				else
				{
					Type valType = enumerator.Value.GetType();

					if (valType == typeof(MyMessage)) //this will always be in properties (it's the object to invoke method on)
					{
						MyMessage newEnumVal = (MyMessage)enumerator.Value;
						if ((string)newEnumVal.Properties["__MethodName"] == ".ctor")
							val = new ConstructionResponse(newEnumVal.ToHeaders(), mc);
						else
							val = new MethodCall(newEnumVal.ToHeaders());
					}
					else if (valType.IsArray)
					{
						Array valArray = (Array)enumerator.Value;
						for (int i = 0; i < valArray.Length; i++)
						{
							object subtype = valArray.GetValue(i);
							if (subtype != null && subtype.GetType() == typeof(MyMessage))
								valArray.SetValue(((MyMessage)subtype).ConvertMyMessagePropertiesToMethodResponse(mc), i);
						}
						val = enumerator.Value;
					}
					result.Properties[enumerator.Key] = val;
				}
			}

			// Builds the response from the rebuilt properties as headers, tied to mc.
			return new MethodResponse(result.ToHeaders(), mc);
		}
	}

	internal class SectionFixup
	{
		public readonly bool IsInitial;
		public readonly object ExistingObject;
		public readonly string SectionName;
		private SectionFixupRef[] fixupRefs;
		private ArrayList members;
		public object memberObj;
		public DateTime SaveDateTime;

		public SectionFixupRef[] FixupRefs
		{
			get { return fixupRefs; }
		}

		/// <summary>
		/// Returns a copy so callers cannot change the stored names. It is null when the
		/// constructor got no member list.
		/// </summary>
		public ArrayList Members
		{
			get
			{
				if (this.members != null)
					return (ArrayList)this.members.Clone();
				return null;
			}
		}

		public object MemberObj
		{
			get { return memberObj; }
			// Only the property rejects null. The public memberObj field can still be set
			// directly.
			set
			{
				if (value == null)
					throw new ArgumentException("Cannot reset MemberObj to null");
				memberObj = value;
			}
		}

		public SectionFixup(bool isInitial, string sectionName)
		{
			this.IsInitial = isInitial;
			this.SectionName = sectionName;
			// None of the constructors here change this MinValue starting value.
			this.SaveDateTime = DateTime.MinValue;
		}

		/// <summary>
		/// ExistingObject is kept only for an initial section. This constructor and the basic one
		/// leave fixupRefs null.
		/// </summary>
		public SectionFixup(bool isInitial, string sectionName,
			object objToFix, string[] membersToFix)
			: this(isInitial, sectionName)
		{
			if (isInitial)
				this.ExistingObject = objToFix;

			SetupMembers(membersToFix);
		}

		/// <summary>
		/// Captures the member's current value as ExistingObject, and registers (objToFix,
		/// memberInfo) as the first ref. Any MemberInfo other than a field or property throws
		/// SerializationException.
		/// </summary>
		public SectionFixup(object objToFix, string sectionName, MemberInfo memberInfo)
			: this(false, sectionName)
		{
			object member = null;

			if (memberInfo is FieldInfo)
				member = ((FieldInfo)memberInfo).GetValue(objToFix);
			else if (memberInfo is PropertyInfo)
				member = ((PropertyInfo)memberInfo).GetValue(objToFix, null);
			else
				throw new SerializationException("Invalid member info");

			if (member != null)
				this.ExistingObject = member;

			this.fixupRefs = new SectionFixupRef[] { new SectionFixupRef(objToFix, memberInfo) };
		}

		/// <summary>
		/// If objToFix is not an object[] or the index is out of range, the exception goes to
		/// Logging.EventLog.UnsavedLog. ExistingObject then stays null, but the ref is still
		/// recorded.
		/// </summary>
		public SectionFixup(object objToFix, string sectionName, int memberIndex)
			: this(false, sectionName)
		{
			object member = null;
			try
			{
				member = ((object[])objToFix)[memberIndex];
			}
			catch (Exception ex)
			{
				Logging.EventLog.UnsavedLog(ex.ToString());
			}

			if (member != null)
				this.ExistingObject = member;

			this.fixupRefs = new SectionFixupRef[] { new SectionFixupRef(objToFix, memberIndex) };
		}

		/// <summary>
		/// Grows the array by one slot per call, copying every earlier ref. It requires fixupRefs
		/// to exist, which holds only after the member or index constructors.
		/// </summary>
		public void AddFixupRef(SectionFixupRef fixupRef)
		{
			SectionFixupRef[] grown = new SectionFixupRef[fixupRefs.Length + 1];
			fixupRefs.CopyTo(grown, 0);
			grown[grown.GetUpperBound(0)] = fixupRef;
			fixupRefs = grown;
		}

		/// <summary>
		/// A null list leaves members null, while an empty array gives an empty list. GetMembers
		/// then returns null or an empty array, so callers can tell the two apart.
		/// </summary>
		private void SetupMembers(string[] members)
		{
			if (members == null)
				return;

			this.members = new ArrayList();

			foreach (string member in members)
				this.members.Add(member);
		}

		/// <summary>
		/// Returns a new string[] on each call, so changes to it do not reach the stored list.
		/// </summary>
		internal string[] GetMembers()
		{
			string[] members = null;
			if (null != this.members)
				members = (string[])this.members.ToArray(typeof(string));
			return members;
		}
	}


	/// <summary>
	/// Holds the same name-list handling as SectionFixup, plus RawSectionData, a public Hashtable
	/// that this type neither fills nor reads.
	/// </summary>
	internal class SectionSerialize
	{
		public readonly string SectionName;
		public readonly object ObjToDo;
		private ArrayList members;
		public Hashtable RawSectionData;

		public ArrayList Members
		{
			get
			{
				if (this.members != null)
					return (ArrayList)this.members.Clone();
				return null;
			}
		}

		public SectionSerialize(string sectionName, object objToDo)
		{
			this.SectionName = sectionName;
			this.ObjToDo = objToDo;
		}

		public SectionSerialize(string sectionName, object objToDo, string[] members)
			: this(sectionName, objToDo)
		{
			SetupMembers(members);
		}

		private void SetupMembers(string[] members)
		{
			if (members == null)
				return;

			this.members = new ArrayList();

			foreach (string member in members)
				this.members.Add(member);
		}

		internal string[] GetMembers()
		{
			string[] members = null;
			if (null != this.members)
				members = (string[])this.members.ToArray(typeof(string));
			return members;
		}
	}
}
