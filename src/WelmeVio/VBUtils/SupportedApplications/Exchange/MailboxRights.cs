/*
 * Grants a domain user an access-allowed entry on an Exchange mailbox's security descriptor
 * through late-bound COM calls and reports the outcome as a Result. SetPermissions binds to the
 * directory object by path, reads its MailboxRights descriptor and its DACL, and scans for an
 * entry that already matches the user with the same mask, type and flags. Only if none matches
 * does it add one through AddAce, write the DACL back into the descriptor, assign the descriptor
 * back to the object, and commit with SetInfo. The four private fields carry the COM objects
 * between these steps and are overwritten on every call.
 */
#region Imports...

using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

#endregion

namespace WelmeVio.VBUtils.SupportedApplications.Exchange
{
    [Serializable()]
    public class MailboxRights
    {

        #region Types...

        /// <summary>
        /// Only successfullySet and alreadySet mean the user ends up holding the entry; the other
        /// values name the step that failed.
        /// </summary>
        public enum Result
        {
            successfullySet = 0,
            alreadySet = 1,
            errorBadAdsPath = 2,
            errorNoMailboxRightsInterface = 3,
            errorBadDomainUser = 4,
            errorNoAdminPrivileges = 5,
            errorSettingRights = 6
        }

        #endregion

        #region Constants...

        /// <summary>
        /// ADSI ACE values; SetPermissions combines the inherit flag, the create-child right and
        /// the access-allowed type both to match existing entries and to build the new one.
        /// </summary>
        private const int ADS_ACEFLAG_INHERIT_ACE = 2;
        private const int ADS_RIGHT_DS_CREATE_CHILD = 1;
        private const int ADS_ACETYPE_ACCESS_ALLOWED = 0;
        private const int ADS_ACETYPE_ACCESS_DENIED = 1;
        private const int ADS_ACETYPE_SYSTEM_AUDIT = 2;
        private const int ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 5;
        private const int ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6;
        private const int ADS_ACETYPE_SYSTEM_AUDIT_OBJECT = 7;
        private const int ADS_ACETYPE_SYSTEM_ALARM_OBJECT = 8;

        #endregion

        #region Private Variables...

        private object objUser;
        private object oSecurityDescriptor;
        private object dacl;
        private object ace;

        #endregion

        #region Methods...

        public MailboxRights()
        {

        }
        // Purpose   : provide permissions for a user to receive Send On Behalf Of mail using the Exchange
        //                 System manager's Send On Behalf Of setting.
        // Inputs    : adsPath - The full path returned by the Exchange System Manager UI. (The search function on the toolbar can provide this path.)
        //           : domainUser - The user account to receive permissions, in the format DOMAIN\Username
        // Outputs   : success

        public Result SetPermissions(string adsPath, string domainUser)
        {

            try
            {
                // Any failure to bind, whether from a malformed path or a missing object, is
                // reported as errorBadAdsPath.
                objUser = Interaction.GetObject(adsPath);
            }
            catch (Exception)
            {
                return Result.errorBadAdsPath;
            }
            try
            {
                // Reading this property fails on objects that expose no mailbox security
                // descriptor.
                oSecurityDescriptor = Interaction.CallByName(objUser, "MailboxRights", CallType.Get);
            }
            catch (Exception)
            {
                return Result.errorNoMailboxRightsInterface;
            }
            // These two calls sit outside any try, so a failure here propagates to the caller
            // instead of becoming a Result.
            dacl = Interaction.CallByName(oSecurityDescriptor, "DiscretionaryAcl", CallType.Get);
            ace = Interaction.CreateObject("AccessControlEntry");

            // CHECK IF THE CURRENT DOMAINUSER ALREADY HAS IT SET
            bool bUpdateRights = true;
            foreach (object entry in (IEnumerable)dacl)
            {
                ace = entry;
                // The trustee is compared case-insensitively. The four property checks are joined
                // with non-short-circuit &, so all four are read once the trustee matches.
                // AceFlags must equal 2 | 1 = 3 for a match.
                if ((Strings.LCase(Conversions.ToString(Interaction.CallByName(ace, "Trustee", CallType.Get))) == Strings.LCase(domainUser)) && (Operators.ConditionalCompareObjectEqual(Interaction.CallByName(ace, "AccessMask", CallType.Get), ADS_RIGHT_DS_CREATE_CHILD, false) & Operators.ConditionalCompareObjectEqual(Interaction.CallByName(ace, "AceType", CallType.Get), ADS_ACETYPE_ACCESS_ALLOWED, false) & Operators.ConditionalCompareObjectEqual(Interaction.CallByName(ace, "AceFlags", CallType.Get), ADS_ACEFLAG_INHERIT_ACE | ADS_RIGHT_DS_CREATE_CHILD, false) & Operators.ConditionalCompareObjectEqual(Interaction.CallByName(ace, "Flags", CallType.Get), 0, false)))
                {
                    // The loop does not stop at the first match. The flag only ever goes from true
                    // to false.
                    bUpdateRights = false;
                }
            }

            if (bUpdateRights == true)
            {
                try
                {
                    // ObjectType and InheritedObjectType are passed as 0, so AddAce leaves both
                    // unset.
                    AddAce(dacl, domainUser, ADS_RIGHT_DS_CREATE_CHILD, ADS_ACETYPE_ACCESS_ALLOWED, ADS_ACEFLAG_INHERIT_ACE | ADS_RIGHT_DS_CREATE_CHILD, 0, 0, 0);
                    // The ACE was added to the DACL object in memory; it must be assigned back to
                    // the descriptor, and the descriptor to the user, before SetInfo can persist
                    // it.
                    Interaction.CallByName(oSecurityDescriptor, "DiscretionaryAcl", CallType.Let, dacl);

                    try
                    {
                        // Other failures of this assignment are reported as errorSettingRights.
                        Interaction.CallByName(objUser, "MailboxRights", CallType.Let, oSecurityDescriptor);
                    }
                    catch (COMException e)
                    {
                        // These two HRESULTs are mapped to their own results; any other COM error
                        // code falls to errorSettingRights.
                        switch (e.ErrorCode)
                        {
                            case unchecked((int)0x8000FFFF):
                                return Result.errorNoAdminPrivileges;
                            case unchecked((int)0x80070539):
                                return Result.errorBadDomainUser;
                            default:
                                return Result.errorSettingRights;
                        }
                    }
                    // Reached only when the descriptor assignment succeeded. A failure here is
                    // caught below as errorSettingRights.
                    Interaction.CallByName(objUser, "SetInfo", CallType.Method);
                }
                catch (Exception)
                {
                    return Result.errorSettingRights;
                }
            }

            // bUpdateRights is still true only when the new entry was written and committed,
            // because every failure on that path has already returned.
            if (bUpdateRights == true)
            {
                return Result.successfullySet;
            }
            else
            {
                return Result.alreadySet;
            }

        }

        /// <summary>
        /// Builds a new AccessControlEntry from the given values and appends it to the DACL passed
        /// in. Nothing is saved until the caller writes the DACL back.
        /// </summary>
        private void AddAce(object dacl, object TrusteeName, object gAccessMask, object gAceType, object gAceFlags, object gFlags, object gObjectType, object gInheritedObjectType)
        {

            object nace = Interaction.CreateObject("AccessControlEntry");
            Interaction.CallByName(nace, ("AccessMask"), CallType.Set, gAccessMask);
            Interaction.CallByName(nace, ("AceType"), CallType.Set, gAceType);
            Interaction.CallByName(nace, ("AceFlags"), CallType.Set, gAceFlags);
            Interaction.CallByName(nace, ("Flags"), CallType.Set, gFlags);
            Interaction.CallByName(nace, ("Trustee"), CallType.Set, TrusteeName);
            // A value whose string form is "0" means "not set", so these optional GUID properties
            // are assigned only when something other than 0 is passed.
            if (Conversions.ToString(gObjectType) != "0") Interaction.CallByName(nace, ("ObjectType"), CallType.Set, gObjectType);
            if (Conversions.ToString(gInheritedObjectType) != "0") Interaction.CallByName(nace, ("InheritedObjectType"), CallType.Set, gInheritedObjectType);

            Interaction.CallByName(dacl, "AddAce", CallType.Method, nace);
            nace = null;

        }
        #endregion

    }

}
