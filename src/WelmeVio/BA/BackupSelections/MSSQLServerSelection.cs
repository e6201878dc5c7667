/*
 * Describes a Microsoft SQL Server instance to back up, using either Windows integrated
 * authentication or a SQL user name and password. That choice becomes a logon and then a server
 * object through the MSSqlDb helper. ChangeAuth writes the stored credentials, and GetLogon and
 * GetServer read them back. Init must run after construction and again after deserialization so
 * that SqlDb is set.
 */
using System;
using System.Runtime.Serialization;
using WelmeVio.BA.BackupReporting;
using WelmeVio.DB;
using WelmeVio.DB.MSSql;
using WelmeVio.Settings;
using WelmeVio.Preferences;
using WelmeVio.UserId;

namespace WelmeVio.BA.BackupSelections
{
    [Serializable, ClassSetting((ClassSectionType)6)]
    public class MSSQLServerSelection : SQLServerSelection
    {
        public MSSQLServerSelection()
        {
            Init();
        }

        public MSSQLServerSelection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        public override string AuthDescription
        {
            get
            {
                if(!UseIntegratedAuthentication)
                {
                    return UserName;
                }
                else
                {
                    return string.Format("{0}\\{1}", BasicPreferences.GetInstance().UserDomain, BasicPreferences.GetInstance().UserName);
                }
            }
        }

        public override string ToString()
        {
            return "Microsoft SQL Server: " + this.InstanceName;
        }

        public override void ChangeAuth(ISqlAuth auth)
        {
            base.ChangeAuth(auth);
            // Basic authentication copies its user name and password; integrated authentication
            // clears both so no stale credentials stay stored.
            useIntegratedAuthentication = auth is MSSqlIntegratedAuth;
            if (!useIntegratedAuthentication)
            {
                MSSqlBasicAuth a = auth as MSSqlBasicAuth;
                userName = a.UserName;
                password = a.Password;
            }
            else
            {
                userName = null;
                password = null;
            }
        }

        private LogonUPD GetLogon()
        {
            LogonUPD logon;
            if (UseIntegratedAuthentication)
            {
                logon = new LogonUPD(true);
            }
            else
            {
                logon = new LogonUPD(UserName, Password, null);
            }

            return logon;
        }

        public override ISqlServer GetServer()
        {
            return SqlDb.GetServer(InstanceName, SqlDb.GetAuth(GetLogon()));
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // The serialization constructor does not call Init, so SqlDb is set here once the base
            // fields are restored.
            Init();
        }

        private void Init()
        {
            SqlDb = new MSSqlDb();
        }
    }
}
