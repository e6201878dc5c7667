/*
 * Server-level contract: lists servers, tests and starts them, and hands out ISqlServer objects
 * bound to an ISqlAuth.
 */
using System;

namespace WelmeVio.DB
{
    public interface ISqlDb
    {
        /// <summary>
        /// Credentials are built from a logon value here, then passed to GetServer, TestConnection
        /// and StartServer.
        /// </summary>
        ISqlAuth GetAuth(UserId.LogonUPD logon);
        bool IsLocalServer(string server);
        string[] GetServers();
        string[] GetServers(ServerLocation location);
        ISqlServer GetServer(string server, ISqlAuth auth);
        bool TestConnection(string server, ISqlAuth auth, int timeout, out Exception e);
        bool IsServerRunning(string server, int timeout);
        bool StartServer(string server, ISqlAuth auth, int timeout, out bool wasStarted);
        ISqlServerName GetName(string server);
    }
}
