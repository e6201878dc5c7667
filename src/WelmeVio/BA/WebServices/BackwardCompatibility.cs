using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using System;

namespace WelmeVio.BA.WebServices
{
	/// <summary>
	/// Strongly typed type-safe discriminated value wrapping <see cref="Guid"/>.
	/// </summary>
	[Serializable]
	public struct Id<T> : IEquatable<Id<T>>, IComparable<Id<T>>, IComparable
	{
		#region Fields
		/// <summary>
		/// default(Id&lt;T&gt;) wraps Guid.Empty.
		/// </summary>
		private Guid guid;
		#endregion

		#region Constructors
		private Id(Guid guid)
		{
			this.guid = guid;
		}
		#endregion

		#region Static factory methods
		/// <summary>
		/// Generate new random ID.
		/// </summary>
		public static Id<T> NewId()
		{
			return new Id<T>(Guid.NewGuid());
		}

		/// <summary>
		/// Create ID from an existing <see cref="Guid"/>.
		/// </summary>
		/// <param name="guid">Source <see cref="Guid"/>.</param>
		public static Id<T> FromGuid(Guid guid)
		{
			return new Id<T>(guid);
		}
		#endregion

		#region Type conversion
		/// <summary>
		/// Implicit conversion to <see cref="Guid"/>;
		/// </summary>
		public static implicit operator Guid(Id<T> id)
		{
			// Conversion is implicit only toward Guid. Going back requires FromGuid or Parse, so
			// IDs of different entity types cannot be mixed silently.
			return id.guid;
		}
		#endregion
		
		#region String conversion
		/// <summary>
		/// Parse string into <see cref="Id{T}"/>.
		/// </summary>
		public static Id<T> Parse(string s)
		{
			// Throws on null or on a string that is not in a GUID format.
			return Id<T>.FromGuid(new Guid(s));
		}

		/// <summary>
		/// Conversion to <see cref="string"/>.
		/// </summary>
		public override string ToString()
		{
			return this.guid.ToString();
		}

		/// <summary>
		/// Conversion to <see cref="string"/> with a specific format string.
		/// </summary>
		/// <param name="format">Format to use.</param>
		/// <returns>String.</returns>
		public string ToString(string format)
		{
			return this.guid.ToString(format);
		}
		#endregion

		#region IEquatable<Id<T>> implementation
		/// <summary>
		/// Determines whether the specified <see cref="Id{T}"/> is equal to the <see cref="Id{T}"/>.
		/// </summary>
		public bool Equals(Id<T> other)
		{
			return guid == other.guid;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to the <see cref="Id{T}"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			// A boxed Id of a different entity type is rejected even when it wraps the same GUID.
			return obj is Id<T> && Equals((Id<T>)obj);
		}

		/// <summary>
		/// Check the value of <see cref="Id{T}"/>s for equality.
		/// </summary>
		public static bool operator ==(Id<T> a, Id<T> b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Check the value of <see cref="Id{T}"/>s for inequality.
		/// </summary>
		public static bool operator !=(Id<T> a, Id<T> b)
		{
			return !a.Equals(b);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode() 
		{
			return guid.GetHashCode();
		}
		#endregion

		#region IComparable<Id<T>> implementation
		/// <summary>
		/// 整理順を比較します。
		/// </summary>
		/// <param name="other">比較オブジェクト。</param>
		/// <returns>整理順を比較した結果。</returns>
		public int CompareTo(Id<T> other)
		{
			return this.guid.CompareTo(other.guid);
		}

		int IComparable.CompareTo(object other) 
		{
			// Null also fails this test and throws.
			if (!(other is Id<T>)) {
				throw new ArgumentException("Id<T>.CompareTo: object is not Id<T>");
			}
			return this.CompareTo((Id<T>)other);
		}
		#endregion

	}

	/// <summary>
	/// Strongly typed type-safe discriminated value wrapping <see cref="String"/>.
	/// </summary>
	public struct MachineId : IEquatable<MachineId>, IComparable<MachineId>, IComparable
	{
		#region Well-known MachineIDs
		/// <summary>
		/// Special MachineId representing the local machine.
		/// </summary>
		public static readonly MachineId Localhost = new MachineId("localhost");
		#endregion
		#region Fields
		private string value;
		#endregion

		#region Constructors
		private MachineId(string val)
		{
			// Null from a DTO becomes empty, and IsLocalhost treats empty as the local machine, so
			// a DTO without a machine ID targets this machine.
			value = (val ?? string.Empty);
		}
		#endregion
		#region Type conversion
		/// <summary>
		/// Conversion into string.
		/// </summary>
		/// <returns>Resulting string.</returns>
		public override String ToString()
		{
			return value;
		}

		/// <summary>
		/// Implicit conversion into string.
		/// </summary>
		public static implicit operator String(MachineId machineId)
		{
			return machineId.ToString();
		}
		#endregion

		/// <summary>
		/// Generate a MachineId from a DTO containing a machine ID.
		/// </summary>
		public static MachineId FromDto(Api.IHasMachineId dto)
		{
			return new MachineId(dto.MachineId);
		}

		/// <summary>
		/// Generate a MachineId from a DTO representing a machine.
		/// </summary>
		public static MachineId FromMachine(Api.MachineBase dto)
		{
			return new MachineId(dto.MachineId);
		}

		/// <summary>
		/// Generate a MachineId from a DTO representing a remote console.
		/// </summary>
		public static MachineId FromRemoteConsoleInfo(RemoteConsoleInfo info)
		{
			return new MachineId(info.MachineId);
		}

		/// <summary>
		/// Unsafe cast from a string into a MachineID.
		/// 
		/// This method does not verify that the string is a valid machine ID, that is your job.
		/// 
		/// This method is intended for the model code, because the model cannot make use of the
		/// HasMachineId interface all the time.  Don't call it from new code without good reason.
		/// </summary>
		internal static MachineId UnsafeFromString(string s)
		{
			return new MachineId(s);
		}

		public bool IsLocalhost()
		{
			// Null covers default(MachineId), which bypasses the constructor. The check is ordinal
			// and case-sensitive, so "LOCALHOST" is not local.
			return string.IsNullOrEmpty(value) || value == Localhost.value;
		}

		/// <summary>
		/// Built once on first access and cached for the process, with thread-safe initialization
		/// by default. Later changes to the installation GUID or the multi-site flag are not picked
		/// up.
		/// </summary>
		internal static readonly Lazy<MachineId> _thisMachineId =
			new Lazy<MachineId>(() =>
			{
				var status = WelmeVio.Preferences.BasicPreferences.GetInstance().InstallationGuid;
				if (RuntimeInfo.IsMultiSite)
				{
					// In multi-site setups the alias is "bamm-" followed by the installation GUID.
					// Because equality is exact, the bare GUID does not match there.
					status = "bamm-" + status;
				}
				return new MachineId(status);
			});

		/// <summary>
		/// Return the MachineId for the local machine, i.e. the allowed alias of Localhost.
		/// </summary>
		public static MachineId ThisMachineId { get { return _thisMachineId.Value; } }

		/// <summary>
		/// Return whether this target is the local machine, i.e. whether this machines is among the allowed aliases of Localhost.
		/// </summary>
		public bool IsThisMachine()
		{
			// Three forms count as local: null or empty, "localhost", and this installation's
			// alias.
			return IsLocalhost() || this == MachineId.ThisMachineId;
		}
		#region IEquatable<MachineId> implementation
		/// <summary>
		/// Determines whether the specified <see cref="MachineId"/> is equal to the <see cref="MachineId"/>.
		/// </summary>
		public bool Equals(MachineId other)
		{
			return this.value == other.value;
		}

		/// <summary>
		/// Determines whether the specified <see cref="Object"/> is equal to the <see cref="MachineId"/>.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj != null) && obj is MachineId && this.Equals((MachineId)obj);
		}

		/// <summary>
		/// Check the value of <see cref="MachineId"/>s for equality.
		/// </summary>
		public static bool operator ==(MachineId a, MachineId b)
		{
			return a.Equals(b);
		}

		/// <summary>
		/// Check the value of <see cref="MachineId"/>s for inequality.
		/// </summary>
		public static bool operator !=(MachineId a, MachineId b)
		{
			return !a.Equals(b);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode() 
		{
			return value.GetHashCode();
		}
		#endregion

		#region IComparable<MachineId> implementation
		/// <summary>
		/// 整理順を比較します。
		/// </summary>
		/// <param name="other">比較オブジェクト。</param>
		/// <returns>整理順を比較した結果。</returns>
		public int CompareTo(MachineId other)
		{
			// Ordering uses the current culture's string comparison, while Equals is ordinal.
			return this.value.CompareTo(other.value);
		}

		int IComparable.CompareTo(object other) 
		{
			if (!(other is MachineId)) {
				throw new ArgumentException("MachineId.CompareTo: object is not MachineId");
			}
			return this.CompareTo((MachineId)other);
		}
		#endregion
	}
}
