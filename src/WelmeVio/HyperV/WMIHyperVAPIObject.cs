/*
 * Base for Hyper-V WMI wrappers: picks the WMI namespace from the detected API version, reads
 * common string properties from the dynamic WMI object, and turns error XML into a one-line
 * message. The namespace lives in the static scope of WMIDynamicObject<T>, so each T has one,
 * shared by all its instances.
 */
using System;
using System.Management;
using System.Xml;

namespace WelmeVio.HyperV
{
	public class WMIHyperVAPIObject<T> : WelmeVio.WMI.WMIDynamicObject<T>
		where T : WelmeVio.WMI.WMIDynamicObject<T>, new()
	{
		// Return values of the virtualization methods.
		protected const uint WMI_OK = 0;
		protected const uint WMI_ERROR_ASYNC_JOB_STARTED = 4096;
		protected const uint WMI_FAILED = 32768;
		protected const uint WMI_ERROR_TIMEOUT = 32772;
		protected const uint WMI_ERROR_UNKNOWN = 32771;

		// The namespaces of the two API versions, the newer first.
		protected const string Msvm_VirtualSystemManagementService_Scope_Max = @"root\virtualization\v2";
		protected const string Msvm_VirtualSystemManagementService_Scope_Min = @"root\virtualization";

		static WMIHyperVAPIObject()
		{
			// Runs here and in each instance constructor, so the scope follows
			// WMIHelper.HyperVAPIVersion as of the latest construction.
			UpdateScope();
		}

		public WMIHyperVAPIObject() : base()
		{
			UpdateScope();
		}

		public WMIHyperVAPIObject(ManagementObject wmiObject) : base(wmiObject)
		{
			UpdateScope();
		}

		protected static void UpdateScope()
		{
			if ((IO.WMIHelper.HyperVAPIVersion & IO.HyperVAPIVersion.V2) == IO.HyperVAPIVersion.V2)
				WMIHyperVAPIObject<T>.WMIClassScope = @"root\virtualization\v2";
			else
				WMIHyperVAPIObject<T>.WMIClassScope = @"root\virtualization";
		}

		public static string WMIClassScope
		{
			get
			{
				return WelmeVio.WMI.WMIDynamicObject<T>._wmiScope;
			}
			protected set
			{
				WelmeVio.WMI.WMIDynamicObject<T>._wmiScope = value;
			}
		}

		public string Caption
		{
			get
			{
				return Dynamic.WMI_Caption as string;
			}
		}

		public string Description
		{
			get
			{
				return Dynamic.WMI_Description as string;
			}
		}

		public string ElementName
		{
			get
			{
				return Dynamic.WMI_ElementName as string;
			}
			internal set
			{
				Dynamic.WMI_ElementName = value;
			}
		}

		public string InstanceID
		{
			get
			{
				// Unlike the other properties, a missing value gives an empty string, not null.
				return Dynamic.WMI_InstanceID as string ?? string.Empty;
			}
		}

		protected string ErrorXmlToDescription(string error)
		{
			string errorSource = string.Empty;
			string errorDescription = string.Empty;

			// State 1 means the last PROPERTY named ErrorSource, 2 that it named Message; the next
			// VALUE element is read into the matching field, and any other node resets the state
			// to 0.
			int xmlParseState = 0;
			System.IO.StringReader sr = new System.IO.StringReader(error);
			XmlReader xr = XmlReader.Create(sr);

			while (xr.Read())
			{
				if (xr.Name.Equals(@"PROPERTY", StringComparison.OrdinalIgnoreCase))
				{
					xmlParseState = 0;
					if (xr.HasAttributes)
					{
						// Only the first attribute is checked, whatever its name.
						string attrib = xr.GetAttribute(0);
						if (attrib.Equals(@"ErrorSource", StringComparison.OrdinalIgnoreCase))
							xmlParseState = 1;
						else if (attrib.Equals(@"Message", StringComparison.OrdinalIgnoreCase))
							xmlParseState = 2;
					}
				}
				else if (xr.Name.Equals(@"VALUE", StringComparison.OrdinalIgnoreCase))
				{
					if (xmlParseState == 1)
					{
						// ReadElementContentAsString moves the reader past the element; a later
						// match overwrites an earlier one.
						errorSource = xr.ReadElementContentAsString();
					}
					else if (xmlParseState == 2)
					{
						errorDescription = xr.ReadElementContentAsString();
					}
					xmlParseState = 0;
				}
				else
					xmlParseState = 0;
			}

			// With only a Message value of "Access denied", this returns "Error Source: , Error
			// Message: Access denied".
			return $"Error Source: {errorSource}, Error Message: {errorDescription}";
		}
	}
}
