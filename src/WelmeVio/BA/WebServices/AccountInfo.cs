/*
 * Holds one web-service account as a persisted settings object with login details, site
 * permissions, roles and a pending password reset. The update methods return whatever With yields
 * after the change is applied. The id, site list, all-sites flag, roles and reset time live in
 * non-setting fields. BeforeSerialization writes them into id-prefixed string fields, and
 * OnDeserialization rebuilds them, accepting a stored value only when its prefix matches the
 * stored id.
 */
namespace WelmeVio.BA.WebServices
{
    using WelmeVio.BA.WebServices.Api;
    using WelmeVio.Functional;
    using WelmeVio.Settings;
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    [Serializable, ClassSetting(ClassSectionType.NoVersioning)]
    public class AccountInfo : SettingsBase, Functional.ICloneable<AccountInfo>, IHasId<AccountInfo>
    {
        /// <summary>
        /// The copy is shallow: the permittedSites and roles arrays stay shared with the original
        /// until a mutator reassigns the field.
        /// </summary>
        AccountInfo Functional.ICloneable<AccountInfo>.Clone()
        {
            return (AccountInfo)MemberwiseClone();
        }

        // Encrypted fields, mandatory
        [EncryptedSetting]
        private string name;

        [EncryptedSetting]
        private string username;

        [EncryptedHiddenSetting]
        private string password;

        /// <summary>
        /// Persisted text form of id, written in ScrambleSensitiveData and parsed back in
        /// UnscrambleSensitiveData. When it is empty, nothing else is rebuilt.
        /// </summary>
        [EncryptedHiddenSetting]
        private string idStr;

        // Encrypted fields, optional
        [EncryptedSetting]
        private string comment;

        /// <summary>
        /// Persisted form of permittedSites: the id, then each site, joined with separator.
        /// </summary>
        [EncryptedSetting]
        private string sitesStr;

        /// <summary>
        /// Persisted form of allSitesPermitted, made by BoolToJoinedString and read by
        /// JoinedStringToBool.
        /// </summary>
        [EncryptedSetting]
        private string allSitesStr;

        /// <summary>
        /// Persisted form of roles, using the same id-prefixed layout as sitesStr.
        /// </summary>
        [EncryptedSetting]
        private string rolesStr;

        [EncryptedSetting]
        private string email;

        // Password reset identifier
        [EncryptedSetting]
        private string passwordResetId;

        /// <summary>
        /// Text of passwordResetDateTime. It is empty when no reset is pending.
        /// </summary>
        [EncryptedSetting]
        private string passwordResetDateTimeStr;

        /// <summary>
        /// Runtime values not persisted as-is. They are rebuilt from the string fields after
        /// deserialization.
        /// </summary>
        [NonSetting]
        private Id<AccountInfo> id;

        [NonSetting]
        private string[] permittedSites;

        [NonSetting]
        private bool allSitesPermitted;

        [NonSetting]
        private string[] roles;

        [NonSetting]
        private DateTime passwordResetDateTime;

        /// <summary>
        /// Splits the id prefix from the entries. A site or role containing this character would
        /// come back as several entries after the split.
        /// </summary>
        private const char separator = '*';

        /// <summary>
        /// Count of slots after the id in the boolean encoding, so the encoded string has this many
        /// plus one parts.
        /// </summary>
        private const int NBoolJoinedString = 20; // Number of characters in the BoolToJoinedString()

        public AccountInfo(AccountRequest request)
        {
            id = Id<AccountInfo>.NewId();
            name = request.Name;
            password = request.Password;
            username = request.Username;
            comment = request.Comment;
            // Unlike Roles, PermittedSites is not null-checked, so the request must supply it.
            permittedSites = request.PermittedSites.ToArray();
            allSitesPermitted = request.AllSitesPermitted;
            // An empty role list is stored as null. Scrambling then leaves rolesStr unset, and
            // AppHost gives such accounts the "User" role.
            roles = request.Roles == null || request.Roles.IsEmpty() ? null : request.Roles.ToArray();
            email = request.Email;
        }

        /// <summary>
        /// Only CreateSuperuser calls this, with isSuperUser true. The account gets the fixed name,
        /// access to all sites and the single "Admin" role.
        /// </summary>
        private AccountInfo(string username, string password, string comment, string emailAddress, bool isSuperUser)
        {
            id = Id<AccountInfo>.NewId();
            name = "Super user";
            this.password = password;
            this.username = username;
            this.comment = comment;
            permittedSites = new string[] { };
            allSitesPermitted = true;
            email = emailAddress;
            roles = new [] { isSuperUser ? "Admin" : "User" };
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        public AccountInfo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Role matching is exact and case-sensitive against the stored names.
        /// </summary>
        public bool IsUser => Roles != null && Roles.Contains("User");

        public bool IsSuperuser => Roles != null && Roles.Contains("Admin");

        public AccountInfo UpdateAccountInfo(AccountRequest request)
        {
            // A null request field means keep the current value. AllSitesPermitted is a bool, so
            // it is always overwritten.
            return this.With(a =>
            {
                if (request.Name != null) a.name = request.Name;
                if (request.Password != null) a.password = request.Password;
                if (request.Username != null) a.username = request.Username;
                if (request.Comment != null) a.comment = request.Comment;
                if (request.PermittedSites != null) a.permittedSites = request.PermittedSites.ToArray();
                if (request.Roles != null) a.roles = request.Roles.ToArray();
                if (request.Email != null) a.email = request.Email;
                a.allSitesPermitted = request.AllSitesPermitted;
            });
        }

        public AccountInfo UpdatePassword(AccountRequest request)
        {
            return this.With(a =>
            {
                if (request.Password != null) a.password = request.Password;
            });
        }

        public AccountInfo RequestPasswordResetId()
        {
            return this.With(a =>
            {
                // Replaces any earlier pending reset id and stamps the request time.
                a.passwordResetId = Guid.NewGuid().ToString();
                a.passwordResetDateTime = DateTimeEx.Now;
            });
        }

        public AccountInfo RemovePasswordResetRequest()
        {
            return this.With(a =>
            {
                a.passwordResetId = null;
                // MinValue marks "no pending reset". ScrambleSensitiveData stores it as an empty
                // string.
                a.passwordResetDateTime = DateTime.MinValue;
            });
        }

        public AccountInfo UpdateAccountCredentials(Maybe<string> newUsername, Maybe<string> newPassword, Maybe<string> newEmail)
        {
            return this.With(a =>
            {
                // Each Maybe is enumerated, so a field changes only when that Maybe yields a
                // value.
                foreach (var username in newUsername) a.username = username;
                foreach (var password in newPassword) a.password = password;
                foreach (var email in newEmail) a.email = email;
            });
        }

        public static AccountInfo CreateSuperuser(string username, string password, string comment, string emailAddress)
        {
            return new AccountInfo(username, password, comment, emailAddress, true);
        }

        #region Public Properties

        public  string Name => name;

        public  string Username => username;

        public  string Password => password;

        public  Id<AccountInfo> Id => id;

        public  string Comment => comment;

        public  string[] PermittedSites => permittedSites;

        public  bool AllSitesPermitted => allSitesPermitted;

        public  string[] Roles => roles;

        public string Email => email;

        public string PasswordResetId => passwordResetId;

        public DateTime PasswordResetDateTime => passwordResetDateTime;
        #endregion Public Properties

        #region Security

        /// <summary>
        /// Fixes and scrambles the Account object, right before it is
        /// serialized. The Account object must be in a fully known state, and
        /// the sensitive fields must not depend on a later step in the
        /// deserialization process.
        /// </summary>
        protected override void BeforeSerialization()
        {
            // Scrambling runs first so the string fields already hold current values when the base
            // class serializes them.
            ScrambleSensitiveData();
            base.BeforeSerialization();
        }

        public override void OnDeserialization(object sender)
        {
            // The base call runs first so the persisted string fields are loaded before they are
            // decoded.
            base.OnDeserialization(sender);
            UnscrambleSensitiveData();
        }
        #endregion Security

        #region Private
        private string StringArrayToJoinedString(string[] array, string id)
        {
            // For example, id "abc" with sites ["s1","s2"] gives "abc*s1*s2".
            return id + separator + string.Join(separator.ToString(), array);
        }

        private string[] JoinedStringToStringArray(string joinedString, out string id)
        {
            // "abc*s1*s2" yields id "abc" and ["s1","s2"]. A bare "abc" yields id "abc" and an
            // empty array.
            var splitted = joinedString.Split(separator);
            string[] permittedSitesArray = null;
            if (splitted.Length == 0)
            {
                id = string.Empty;
            }
            else if (splitted.Length == 1)
            {
                id = splitted[0];
                permittedSitesArray = new string[] { };
            }
            else
            {
                id = splitted[0];
                permittedSitesArray = splitted.Skip(1).ToArray(); // copy
            }
            return permittedSitesArray;
        }
        /// <summary>
        ///  When deserialization occur, we need to check weather to assume
        /// that incorrect fields are corrupted, or whether the account
        /// is meant to be updated, but the fields were not updated
        /// because of, e.g., the version upgrade
        /// </summary>
        private void UnscrambleSensitiveData()
        {
            // Without a stored id, the runtime fields keep their defaults and nothing is checked.
            if (idStr.IsNullOrEmpty())
            {
                return;
            }

            id = Id<AccountInfo>.Parse(idStr);

            if (!sitesStr.IsNullOrEmpty())
            {
                // The stored permitted sites is incorreponding to `this id` ? (or corrupted)
                permittedSites = GetStringArrayIfCorrectID(sitesStr, id.ToString());
            }


            if (!rolesStr.IsNullOrEmpty())
            {
                // The stored roles are incorreponding to `this id` ? (or corrupted)
                roles = GetStringArrayIfCorrectID(rolesStr, id.ToString());
            }

            if (!allSitesStr.IsNullOrEmpty())
            {

                bool isCorrectID = false;
                // The stored values is incorreponding to `this id` ? (or corrupted)
                var allSitesPermittedTemp = JoinedStringToBool(allSitesStr, id.ToString(), out isCorrectID);
                // Update `allSitesPermitted` only if `sitesPermittedStr` seems not to be corrupted
                if (isCorrectID)
                {
                    // If the id does not match, the flag keeps its default of false.
                    allSitesPermitted = allSitesPermittedTemp;
                }
            }

            // TryParse leaves MinValue when parsing fails, so a bad stored date reads as no
            // pending reset.
            this.passwordResetDateTime = DateTime.MinValue;
            if (!String.IsNullOrWhiteSpace(this.passwordResetDateTimeStr))
                DateTime.TryParse(passwordResetDateTimeStr, out passwordResetDateTime);
        }
        private void ScrambleSensitiveData()
        {
            this.idStr = id.ToString();

            if (permittedSites != null)
            {
                // When permittedSites is null, sitesStr keeps whatever it held before.
                sitesStr = StringArrayToJoinedString(permittedSites, idStr);
            }

            if (roles != null)
            {
                rolesStr = StringArrayToJoinedString(roles, idStr);
            }

            // This is regenerated on every serialization, so the stored text differs each time
            // even when the flag is unchanged.
            this.allSitesStr = BoolToJoinedString(allSitesPermitted, idStr);

            if (this.passwordResetDateTime > DateTime.MinValue)

            {
                // Written with the current culture's format, which TryParse reads back under the
                // same culture.
                this.passwordResetDateTimeStr = this.passwordResetDateTime.ToString();
            }
            else
            {
                this.passwordResetDateTimeStr = string.Empty;
            }
        }

        private string[] GetStringArrayIfCorrectID(string joinedString, string correctId)
        {
            string id;
            var tempStringArray = JoinedStringToStringArray(joinedString, out id);

            // A missing or foreign id prefix grants no sites or roles instead of the stored list.
            if (id.IsNullOrEmpty() || correctId != id)
            {
                return new string[] { };
            }
            else
            {
                return tempStringArray;
            }
        }


        private string BoolToJoinedString(bool val, string id)
        {
            // Slot 0 holds the id and slots 1 to 20 hold random digits 0 to 9.
            string[] randomArray = new string[NBoolJoinedString + 1];
            randomArray[0] = id;
            Random rndm = new Random();
            for (int i = 1; i < NBoolJoinedString + 1; i++)
            {
                randomArray[i] = rndm.Next(10).ToString();
            }
            // Picks an index from 1 to 20, so the id slot is never overwritten. For example,
            // "abc*4*t*9*..." encodes true with the marker in slot 2.
            var indexBool = rndm.Next(NBoolJoinedString) + 1;
            randomArray[indexBool] = val ? "t" : "f";
            return string.Join(separator.ToString(), randomArray);
        }

        private bool JoinedStringToBool(string joinedStr, string id, out bool isCorrectId)
        {
            isCorrectId = false;

            string[] splitted = joinedStr.Split(separator);

            // The text must have exactly 21 parts, or it is treated as unreadable.
            if (splitted.Length != NBoolJoinedString + 1)
            {
                return false;
            }

            // Check ID
            if (id != splitted[0])
            {
                return false;
            }

            // Digits never equal "t" or "f", so the single marker decides the value.
            if (splitted.Skip(1).Any(x => x == "t"))
            {
                isCorrectId = true;
                return true;
            }
            else if (splitted.Skip(1).Any(x => x == "f"))
            {
                isCorrectId = true;
                return false;
            }
            // Without any marker, isCorrectId stays false, and the caller keeps its current flag.
            return false;
        }


        #endregion Private
    }
}
