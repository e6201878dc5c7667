/*
 * Builds option strings for commands from public properties and fields tagged with a command
 * attribute, and identifies filesystems by id, location or mount point. AttributesContainer
 * reflects over the object's public instance properties, then its fields, and appends one entry
 * per member whose command name matches the context case-insensitively. FsAttributes declares
 * which options belong to which command, and its override adds the password back when it is empty.
 * FsId holds the three identifiers, and a shared invalid instance whose setters throw.
 */
using System;
using System.Text;

namespace WelmeVio.Ralledex {
	public abstract class AttributesContainer {
		/// <summary>
		/// The protected overload always assigns a new builder, so this returns the joined entries,
		/// or an empty string when nothing matches.
		/// </summary>
		public virtual string ToString(string context) {
			System.Text.StringBuilder sb;

			ToString(context, out sb);

			if (sb != null) {
				return sb.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// Properties are visited before fields. .NET does not guarantee declaration order within
		/// GetProperties or GetFields, so entry order within each group may vary.
		/// </summary>
		protected void ToString(string context, out StringBuilder sb) {
			sb = new StringBuilder();

			foreach (var pi in this.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty)) {
				AddAttribute(sb, context, pi);
			}
			foreach (var fi in this.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetField)) {
				AddAttribute(sb, context, fi);
			}
		}

		protected void AddAttribute(StringBuilder sb, string context, System.Reflection.MemberInfo member) {
			AddAttribute(sb, context, member, false);
		}

		/// <summary>
		/// Emits at most one entry per member, because it returns after appending. For example,
		/// BlockSize under "--create" gives " blocksize=value", and Password "abc" under "--attach"
		/// gives " password=abc". A member with no matching attribute, or with an empty
		/// description, adds nothing.
		/// </summary>
		protected void AddAttribute(StringBuilder sb, string context, System.Reflection.MemberInfo member, bool allowEmptyValue) {
			if (member == null || sb == null) {
				return;
			}

			foreach (var ca in member.GetCustomAttributes(typeof(Api.RalledexCommandAttribute), true)) {
				if (((Api.RalledexCommandAttribute)ca).CommandName.Equals(context, StringComparison.InvariantCultureIgnoreCase)) {
						var memberDescription = member.GetMemberDescription();

					if (!string.IsNullOrEmpty(memberDescription)) {
						var memberValue = RalledexHelper.GetMemberValue(this, member) ?? string.Empty;

						// The break leaves the whole attribute loop, so an empty value drops the
						// member even if it has other attributes.
						if (!allowEmptyValue && string.IsNullOrWhiteSpace(memberValue)) {
							break;
						}

						// A boolean acts as a flag: true appends the bare description, and false
						// appends nothing.
						if (member.Is<Boolean>()) {
							object val;

							RalledexHelper.GetMemberValue(this, member, out val);

							if (!((bool)val)) {
								break;
							}

							sb.Append(" ");
							sb.Append(memberDescription);
							return;
						} else {
							sb.AppendFormat(" {0}={1}", memberDescription, memberValue);
							return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Members with no command attribute, such as PhysicalSize or the check-operation values, are
	/// never written by the base formatter. Password is the only member tagged for both "--create"
	/// and "--attach".
	/// </summary>
	public class FsAttributes : AttributesContainer, Api.IFsAttributes {
		#region fs context
		[System.ComponentModel.Description("blocksize")]
		[Api.RalledexCommand("--create")]
		public Api.BlockSize? BlockSize { get; set; }

		[System.ComponentModel.Description("compression")]
		[Api.RalledexCommand("--create")]
		public Api.Compression? Compression { get; set; }

		[System.ComponentModel.Description("encryption")]
		[Api.RalledexCommand("--create")]
		public Api.Encryption? Encryption { get; set; }

		[System.ComponentModel.Description("fingerprint")]
		[Api.RalledexCommand("--create")]
		public Api.FingerprintingMode? FingerpringMode { get; set; }

		[System.ComponentModel.Description("logicalquota")]
		[Api.RalledexCommand("--create")]
		public uint? LogicalQuota { get; set; }

		[System.ComponentModel.Description("accessmode")]
		[Api.RalledexCommand("--attach")]
		public Api.AccessMode? AccessMode { get; set; }

		[System.ComponentModel.Description("lowmemory")]
		[Api.RalledexCommand("--create")]
		public Api.LowMemoryMode? LowMemoryMode { get; set; }

		[System.ComponentModel.Description("maxidxsize")]
		[Api.RalledexCommand("--create")]
		public UInt32? MaxIdxSize { get; set; }

		[System.ComponentModel.Description("password")]
		[Api.RalledexCommand("--create")]
		[Api.RalledexCommand("--attach")]
		public string Password { get; set; }

		[System.ComponentModel.Description("physicalsize")]
		public ulong PhysicalSize { get; set; }

		[System.ComponentModel.Description("revid")]
		public uint RevisionId { get; set; }

		[System.ComponentModel.Description("checkoperation")]
		public uint CheckOperationId { get; set; }

		[System.ComponentModel.Description("checkoperationstage")]
		public uint CheckOpearionStage { get; set; }

		[System.ComponentModel.Description("totalcheckoperationstages")]
		public uint TotalCheckOpearionStages { get; set; }

		[System.ComponentModel.Description("checkoperationstageprogress")]
		public ulong CheckOpearionStageProgress { get; set; }

		[System.ComponentModel.Description("checkoperationstageprogressispercentage")]
		public bool CheckOpearionStageProgressIsPercentage { get; set; }
		#endregion

		/// <summary>
		/// The base pass skips a null or whitespace password. Adding it again with allowEmptyValue
		/// set to true writes " password=" plus that value, so the option still appears under
		/// "--create" or "--attach".
		/// </summary>
		public override string ToString(string context) {
			StringBuilder sb;

			ToString(context, out sb);

			if (sb == null) {
				sb = new StringBuilder();
			}

			if (string.IsNullOrWhiteSpace(this.Password)) {
				var member = ReflectionExtensions.GetMember<FsAttributes, string>(this, fsa => fsa.Password);
				AddAttribute(sb, context, member, true);
			}

			return sb.ToString();
		}
	}

	public sealed class FsId : Api.IFsId {
		public static readonly int InvalidId;
		public static Api.IFsId InvalidFsID;

		/// <summary>
		/// InvalidId is set first, so the instance sees -1. Read-only is set only after
		/// construction, because the constructor goes through the Id setter, which would throw on a
		/// read-only instance.
		/// </summary>
		static FsId() {
			InvalidId = -1;

			if (InvalidFsID == null) {
				InvalidFsID = new FsId(InvalidId);
				((FsId)InvalidFsID)._isReadonly = true;
			}
		}

		/// <summary>
		/// Starts at -1, because InvalidId is assigned before any instance exists.
		/// </summary>
		private int _id = InvalidId;
		private string _location = string.Empty;
		private string _mountPoint = string.Empty;
		private Boolean _isReadonly = false;

		public Int32 Id {
			get { return this._id; }
			set {
				if (!this._isReadonly) {
					this._id = value;
				} else {
					throw new InvalidOperationException();
				}
			}
		}

		public String Location {
			get { return this._location ?? string.Empty; }
			set {
				if (!this._isReadonly) {
					// Location is stored lowercased, so values set here compare case-insensitively
					// in SameId. MountPoint is stored as given.
					this._location = (value?.ToLower()) ?? string.Empty;
				} else {
					throw new InvalidOperationException();
				}
			}
		}

		public String MountPoint {
			get { return this._mountPoint ?? string.Empty; }
			set {
				if (!this._isReadonly) {
					this._mountPoint = value ?? string.Empty;
				} else {
					throw new InvalidOperationException();
				}
			}
		}

		/// <summary>
		/// Any one identifier is enough. For example, new FsId("vol") keeps Id -1 but is valid.
		/// </summary>
		public Boolean IsValid {
			get {
				return this.Id != InvalidId ||
					!string.IsNullOrWhiteSpace(this.Location) ||
					!string.IsNullOrWhiteSpace(this.MountPoint);
			}
		}

		/// <summary>
		/// Checks id, then location, then mount point, and one match suffices. Two ids that are
		/// both -1 never match on id.
		/// </summary>
		public bool SameId(Api.IFsId other) {
			// assume false
			Boolean rc = false;

			if (this.Id == other.Id &&
				this.Id != InvalidId) {
				rc = true;
			} else if (!string.IsNullOrWhiteSpace(this.Location) &&
				this.Location == other.Location) {
				rc = true;
			} else if (!string.IsNullOrWhiteSpace(this.MountPoint) &&
				this.MountPoint == other.MountPoint) {
				rc = true;
			}

			return rc;
		}

		public FsId()  { }

		public FsId(int id) : this() {
			this.Id = id;
		}

		public FsId(string location): this() {
			this.Location = location;
		}

		/// <summary>
		/// Returns null when there is no location and the id is invalid. Location "vol" with id 3
		/// gives "'vol' 3", location alone gives "'vol' -1", and id 5 alone gives "5".
		/// </summary>
		public override string ToString() {
			var rc = (String)null;

			if (!string.IsNullOrEmpty(this.Location)) {
				rc = "'" + this.Location + "'";
			}

			if (this.IsValid) {
				if (!string.IsNullOrEmpty(rc)) {
					rc = rc + " " + this.Id.ToString();
				} else {
					rc = rc + this.Id.ToString();
				}
			}

			return rc;
		}
	}
}
