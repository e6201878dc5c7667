namespace WelmeVio.Windows.Forms.Validation.Validators
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;

	/// <summary>
	/// This class collects a set of <b>IValidator</b> instances, allowing callers to simply set IsXxxx properties to construct and refine different IValidator implementations.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class Validators : IValidator
	{
		private bool requireLocal = false;
		private bool requireContent = false;
		[OptionalField]
		private bool requireContentWithoutSpaces = false;
		private bool requireNonVirtualPath = false;
		private bool requireLocalPath = false;
		private bool requireNetworkPath = false;
		private bool requirePath = false;
		private bool requireEmailAddress = false;
		private bool requireNetsendAddress = false;
		private bool requireInteger = false;
		private bool requireLicenceKey = false;
		private bool requireMSPLicenseKey = false;
		private bool requireDriveLetter = false;
		private bool requireValidFileChars = false;
		private bool requireTcpPort = false;
		private bool requireUsername = false;
		private bool requireHostnameOrIP = false;
		private bool requireSmsNumber = false;
		private bool requireUrl = false;

		/// <summary>
		/// Holds the active checks in the order their properties were switched on, which is the
		/// order their messages are added.
		/// </summary>
		private List<IValidator> validators = new List<IValidator>();

		/// <summary>
		/// When <c>true</c>, indicates that content must be a hostname or an IP address; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireHostnameOrIP
		{
			get
			{
				return this.requireHostnameOrIP;
			}
			set
			{
				// Setting true again adds a second instance, so the check runs and reports twice,
				// while setting false removes only one instance.
				this.requireHostnameOrIP = value;
				if (value)
				{
					this.validators.Add(new HostnameOrIPv4Validator());
				}
				else
				{
					this.RemoveByType(typeof(HostnameOrIPv4Validator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be a net send address; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireNetsendAddress
		{
			get
			{
				return this.requireNetsendAddress;
			}
			set
			{
				this.requireNetsendAddress = value;
				if (value)
				{
					this.validators.Add(new NetsendAddressValidator());
				}
				else
				{
					this.RemoveByType(typeof(NetsendAddressValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be valid file chars; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireValidFileChars
		{
			get
			{
				return this.requireValidFileChars;
			}
			set
			{
				this.requireValidFileChars = value;
				if (value)
				{
					this.validators.Add(new FileCharacterValidator());
				}
				else
				{
					this.RemoveByType(typeof(FileCharacterValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be a drive letter; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireDriveLetter
		{
			get
			{
				return this.requireDriveLetter;
			}
			set
			{
				this.requireDriveLetter = value;
				if (value)
				{
					this.validators.Add(new DriveLetterValidator());
				}
				else
				{
					this.RemoveByType(typeof(DriveLetterValidator), this.validators);
				}
			}
		}

		private void SetLicenseKeyValidator()
		{
			// Both licence flags share one validator built from both values, so it is always
			// rebuilt rather than toggled.
			this.RemoveByType(typeof(LicenceKeyValidator), this.validators);

			// One validator covers both flags; for example, with only the MSP flag set it is built
			// as (true, false).
			if (this.requireLicenceKey || this.requireMSPLicenseKey)
			{
				this.validators.Add(new LicenceKeyValidator(this.requireMSPLicenseKey, this.requireLicenceKey));
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be a valid MSP license key; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireMSPLicenseKey
		{
			get
			{
				return this.requireMSPLicenseKey;
			}
			set
			{
				this.requireMSPLicenseKey = value;
				this.SetLicenseKeyValidator();
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be a valid license key; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireLicenceKey
		{
			get
			{
				return this.requireLicenceKey;
			}
			set
			{
				this.requireLicenceKey = value;
				this.SetLicenseKeyValidator();
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must be a non-empty string; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireContent
		{
			get
			{
				return this.requireContent;
			}
			set
			{
				// This flag is kept apart from RequireContentWithoutSpaces, which has its own
				// field.
				this.requireContent = value;
				if (value)
				{
					this.validators.Add(new ContainsTextValidator());
				}
				else
				{
					this.RemoveByType(typeof(ContainsTextValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must be a non-empty string and contain no spaces; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireContentWithoutSpaces
		{
			get
			{
				return this.requireContentWithoutSpaces;
			}
			set
			{
				// Writes its own field, so RequireContent keeps reporting its own check.
				this.requireContentWithoutSpaces = value;
				if (value)
				{
					this.validators.Add(new ContainsNoSpacesValidator());
				}
				else
				{
					this.RemoveByType(typeof(ContainsNoSpacesValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must be a non-empty string specifying a non-virtual path; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireNonVirtualPath
		{ 
			get
			{
				return this.requireNonVirtualPath;
			}
			set
			{
				this.requireNonVirtualPath = value;
				if (value)
				{
					this.validators.Add(new NonVirtualPathValidator());
				}
				else
				{
					this.RemoveByType(typeof(NonVirtualPathValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that content must be an integer; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireInteger
		{ 
			get
			{
				return this.requireInteger;
			}
			set
			{
				this.requireInteger = value;
				if (value)
				{
					this.validators.Add(new IntegerValidator());
				}
				else
				{
					this.RemoveByType(typeof(IntegerValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a local path; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireLocalPath
		{
			get
			{
				return this.requireLocalPath;
			}
			set
			{
				this.requireLocalPath = value;
				if (value)
				{
					this.validators.Add(new LocalPathValidator());
				}
				else
				{
					this.RemoveByType(typeof(LocalPathValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a network path; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireNetworkPath
		{
			get
			{
				return this.requireNetworkPath;
			}
			set
			{
				this.requireNetworkPath = value;
				if (value)
				{
					this.validators.Add(new NetworkPathValidator());
				}
				else
				{
					this.RemoveByType(typeof(NetworkPathValidator), this.validators);
				}
			}
		}
		
		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a valid URL; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireUrl
		{
			get
			{
				return this.requireUrl;
			}
			set
			{
				this.requireUrl = value;
				if (value)
				{
					this.validators.Add(new UrlValidator());
				}
				else
				{
					this.RemoveByType(typeof(UrlValidator), this.validators);
				}
			}
		}
		
		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a valid SMS phone number; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireSmsNumber
		{
			get
			{
				return this.requireSmsNumber;
			}
			set
			{
				this.requireSmsNumber = value;
				if (value)
				{
					this.validators.Add(new SmsNumberValidator());
				}
				else
				{
					this.RemoveByType(typeof(SmsNumberValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a valid email address; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireEmailAddress
		{
			get
			{
				return this.requireEmailAddress;
			}
			set
			{
				this.requireEmailAddress = value;
				if (value)
				{
					this.validators.Add(new EmailAddressValidator());
				}
				else
				{
					this.RemoveByType(typeof(EmailAddressValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a valid path; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireValidPath
		{
			get
			{
				return this.requirePath;
			}
			set
			{
				this.requirePath = value;
				if (value)
				{
					this.validators.Add(new PathValidator());
				}
				else
				{
					this.RemoveByType(typeof(PathValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify the current machine; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireLocal
		{ 
			get
			{
				return this.requireLocal;
			}
			set
			{
				this.requireLocal = value;
				if (value)
				{
					this.validators.Add(new LocalValidator());
				}
				else
				{
					this.RemoveByType(typeof(LocalValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify a valid TCP port number; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireTcpPort
		{
			get
			{
				return this.requireTcpPort;
			}
			set
			{
				this.requireTcpPort = value;
				if (value)
				{
					this.validators.Add(new TcpPortValidator());
				}
				else
				{
					this.RemoveByType(typeof(TcpPortValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// When <c>true</c>, indicates that the input string must specify an active directory username; otherwise, <c>false</c>.
		/// </summary>
		[DefaultValue(false)]
		public bool RequireUsername
		{
			get
			{
				return this.requireUsername;
			}
			set
			{
				this.requireUsername = value;
				if (value)
				{
					this.validators.Add(new UsernameValidator());
				}
				else
				{
					this.RemoveByType(typeof(UsernameValidator), this.validators);
				}
			}
		}

		/// <summary>
		/// Adds a custom validator to the collection.
		/// </summary>
		/// <param name="validator">The custom <see cref="IValidator">validator</see> to use along with any
		/// other configured validators.</param>
		public void AddValidator(IValidator validator)
		{
			// Custom validators join the same list and cannot be removed through the Require
			// properties unless their type matches one of them.
			this.validators.Add(validator);
		}
			
		/// <summary>
		/// Removes the first validator of the given type from the list.
		/// </summary>
		public void RemoveByType(Type type, List<IValidator> list)
		{
			// The loop returns right after Remove, which keeps the enumerator from being advanced
			// over the modified list.
			foreach (IValidator v in list)
			{
				// The comparison uses the exact type, so instances of subclasses are never
				// matched.
				if (v.GetType() == type)
				{
					list.Remove(v);
					return;
				}
			}
		}

		#region IValidator Members
		/// <summary>
		/// Validate input data against all configured validators.
		/// </summary>
		/// <param name="textToValidate">A string to be validated. This method does not change this string, it is ByVal.</param>
		/// <param name="fieldDescription">A descriptive name of the data, similar to a column header or name; for example: if the string represents the data in a textbox being validated, fieldDescription would be &quot;Password&quot;.</param>
		/// <param name="errorMessages">A list that receives descriptions of the validation errors</param>
		/// <returns>Returns <b>true</b> if all validation criteria are met or <b>false</b> if not.</returns>
		public bool Validate(string textToValidate, string fieldDescription, List<string> errorMessages)
		{
			// Every validator runs even after one fails, so the caller gets all messages at once
			// rather than only the first.
			bool result = true;
			foreach (IValidator v in this.validators)
			{
				// With no validators configured the loop does nothing and any input, including
				// empty, is accepted.
				if (v.Validate(textToValidate, fieldDescription, errorMessages) == false)
				{
					result = false;
				}
			}
			return result;
		}
		#endregion IValidator Members
	}
}
