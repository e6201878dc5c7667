/*
 * Wraps a UserPrincipal so it displays as its lowercased SAM account name, and takes ownership of
 * disposing the principal.
 */
using System;
using System.DirectoryServices.AccountManagement;

namespace WelmeVio.Security.UserManagement
{
    public class UserEntry : IDisposable
    {
        private readonly UserPrincipal userPrincipal;

        public UserEntry(UserPrincipal up)
        {
            userPrincipal = up;
        }

        public UserPrincipal Value
        {
            get { return userPrincipal; }
        }

        public override string ToString()
        {
            // A principal with no SamAccountName renders as an empty string rather than null.
            return userPrincipal.SamAccountName?.ToLower() ?? string.Empty;
        }

        #region IDisposable Members

        public void Dispose()
        {
            userPrincipal?.Dispose();
        }
        #endregion IDisposable Members
    }
}
