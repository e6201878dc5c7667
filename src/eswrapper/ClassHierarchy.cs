/*
 * Defines two plain data holders: FolderTypeIcon pairs a folder-type string with an IconID, and
 * ConnectionParameters carries credentials, mailbox and connection flags. The two
 * ConnectionParameters constructors set different defaults. The parameterless one marks the
 * connection as connected. The credential one leaves IsConnected false and derives impersonation
 * from the smtp argument.
 */
using AsyncClient.DataTypes.Enums;
using eswrapper.ExchangeWebServices;

namespace eswrapper
{
    #region helping classes and definitions
    public class FolderTypeIcon
    {
        public FolderTypeIcon(string type, IconID icon)
        {
            mFolderType = type;
            mIconID = icon;
        }
        public string mFolderType { get; set; }
        public IconID mIconID { get; set; }
    }
    public class ConnectionParameters
    {
        public ConnectionParameters()
        {
            domain = null;
            username = null;
            mbUsername = null;
            password = null;
            smtp = null;

            bUseDefaultCredentials = false;
            bUseImpersonation = false;
            guid = null;
            // Only this constructor sets IsConnected to true; objects built with the credential
            // constructor start with IsConnected false.
            IsConnected = true;
            IsPublicFolder = false;
        }
        public ConnectionParameters(string domain, string username, string password, string smtp, bool bDefaultCredential = false)
        {
            this.domain = domain;
            this.username = username;
            this.password = password;
            // Impersonation is switched on only for a non-null, non-empty smtp; for "" or null,
            // smtp itself stays null.
            if (!string.IsNullOrEmpty(smtp))
            {
                bUseImpersonation = true;
                this.smtp = smtp;
            }
            else
            {
                bUseImpersonation = false;
            }
            // mbUsername, guid and IsPublicFolder are not assigned here, so they keep their null
            // or false defaults.
            bUseDefaultCredentials = bDefaultCredential;
        }
        public bool IsConnected { get; set; }
        public bool IsPublicFolder { get; set; }

        public string guid { get; set; }
        public string domain { get; set; }
        public string username { get; set; }
        public string mbUsername { get; set; }
        public string password { get; set; }
        public string smtp { get; set; }
        public bool bUseDefaultCredentials { get; set; }
        public bool bUseImpersonation { get; set; }
    }
    #endregion
}
