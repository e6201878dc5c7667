using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using AsyncClient.DataTypes.Enums;
using AsyncClient.DataTypes.Full;
using eswrapper;
using LordaRio.DataProvider.ESE;
using LordaRio.UI.Common;
using LordaRio.UI.UserControls;

namespace LordaRio.ServiceClasses
{
    public delegate void NodeGotHandler(NodeInfo node, string toElement);

    public delegate void NodesGotHandler(List<NodeInfo> nodes, string toElement);

    /// <summary>
    /// Passes commands between the program's screens: a screen registers as a container, Notify
    /// hands a command to every container and Request asks them until one answers. The Exchange
    /// connections go through EsWrapper; the trees take the nodes a connection got through the
    /// NodeGot handlers they set. The browsed database file goes through Client; the options,
    /// recent files and saved connections are kept in Settings.
    /// </summary>
    public class UGController
    {
        public enum PstEncodings
        {
            Unicode,
            Ansi
        }

        private readonly List<IContainer> _containers = new List<IContainer>();
        private readonly List<ConnectInfo> _connectedServers = new List<ConnectInfo>();
        private const int MaxRecentFiles = 10;

        /// <summary>
        /// True while the destination (a live server) is attached.
        /// </summary>
        public static bool IsDestinationOpened;

        /// <summary>
        /// True while a database file is open.
        /// </summary>
        public static bool IsEdbOpened;

        public UGSettings Settings = UGSettings.Load();
        public readonly EseClient Client = new EseClient();
        public readonly SqlController SqlController = new SqlController();
        public State CurrentState;
        public bool IsInjection;
        public string FileName;
        public string PstPassword;
        public string LastRequestedPasswordFileName;
        public bool ReopenPasswordProtectionPstAfterClose;
        public readonly List<ulong> FailedIdList = new List<ulong>();

        public ESWrapper EsWrapper;
        public bool UseImpersonationAlways;
        public string StandartInjectionHost;

        public NodeGotHandler ServerNodeGot;
        public NodeGotHandler MailboxNodeGot;
        public NodesGotHandler NodesGot;

        public UGController(ESWrapper esWrapper)
        {
            EsWrapper = esWrapper;
        }

        public void Register(IContainer container)
        {
            lock (_containers)
            {
                _containers.Add(container);
            }
        }

        private IContainer[] Containers
        {
            get
            {
                lock (_containers)
                {
                    return _containers.ToArray();
                }
            }
        }

        public void Notify(UGCommand command, object obj, string toElement = "")
        {
            foreach (IContainer container in Containers)
            {
                container.Notification(command, obj, toElement);
            }

            // Opening a file again, asked by a screen (the notification panel's link), is the
            // controller's own work once the screens know.
            if (command == UGCommand.ReloadFile)
            {
                ReloadFileArgs args = (ReloadFileArgs)obj;
                if (!string.IsNullOrEmpty(args.Password))
                {
                    PstPassword = args.Password;
                }
                OpenFile(args.FileName, args.WithLogs);
            }
        }

        /// <summary>
        /// The control that has the focus inside root: the end of its chain of active controls.
        /// </summary>
        public static Control FocusedControl(Control root)
        {
            Control control = root;
            ContainerControl container = control as ContainerControl;
            while (container != null && container.ActiveControl != null)
            {
                control = container.ActiveControl;
                container = control as ContainerControl;
            }
            return control;
        }

        /// <summary>
        /// Which live servers the product attaches to (Options/LiveServerMode in the product
        /// resources: All, Exchange or Sql; All when none is set).
        /// </summary>
        public LiveServerMode LiveServerMode
        {
            get
            {
                string value;
                LiveServerMode mode;
                if (ProductManager.ReadResource("Options/LiveServerMode", out value) && Enum.TryParse(value, true, out mode))
                {
                    return mode;
                }
                return LiveServerMode.All;
            }
        }

        public void UpdateLiveServerMode()
        {
            Notify(UGCommand.SetLiveServerMode, LiveServerMode);
        }

        public void SetState(State state)
        {
            CurrentState = state;
            Notify(UGCommand.CurrentStateChanged, state);
        }

        /// <summary>
        /// Opens a database file for browsing. On success the screens get OpenFile and the reader's
        /// success; when the reader can't open it, they get its error (Err2000) and an error line.
        /// The status shows the file being opened, then the file or the error.
        /// </summary>
        public bool OpenFile(string path, bool withLogs)
        {
            SetState(State.ST_OPENING);
            Notify(UGCommand.SetStatusEx, new UGStatusInfoEx("Opening", path));
            try
            {
                if (Client.IsConnected)
                {
                    CloseFile(false);
                }
                // The file tried stays named, so it can be opened again (with its logs) after a failure.
                FileName = path;
                Client.Open(path, withLogs);
                IsEdbOpened = true;
                AddRecentFile(path);
                Notify(UGCommand.SetStatus, new UGStatusInfo(path));
                Notify(UGCommand.OpenFile, path);
                Notify(UGCommand.DspchNotifyGot, new Notify(NotifyCode.EseSuccess, path));
                return true;
            }
            catch (Exception e)
            {
                Logger.Log(LogType.Error, "OpenFile " + path + ": " + e.Message);
                Notify(UGCommand.SetStatus, new UGStatusInfo(e.Message));
                Notify(UGCommand.DspchNotifyGot, new Notify(NotifyCode.Err2000, e.Message));
                Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, e.Message, ""));
                return false;
            }
            finally
            {
                SetState(State.ST_NONE);
            }
        }

        /// <summary>
        /// Closes the open database file. A password-protected file is opened again at once when
        /// ReopenPasswordProtectionPstAfterClose was set (with the password just given); a file
        /// closed by the user is forgotten.
        /// </summary>
        public void CloseFile(bool byUser)
        {
            Client.Close();
            IsEdbOpened = false;
            Notify(UGCommand.ClearCtrl, string.Empty);
            if (ReopenPasswordProtectionPstAfterClose)
            {
                ReopenPasswordProtectionPstAfterClose = false;
                LastRequestedPasswordFileName = FileName;
                OpenFile(FileName, false);
            }
            else if (byUser)
            {
                FileName = null;
            }
        }

        /// <summary>
        /// The newest first, at most MaxRecentFiles; the screens rebuild their recent lists, with
        /// the open database ticked (a file only found, by Search for EDBs, is not open).
        /// </summary>
        public void AddRecentFile(string path)
        {
            Settings.RecentFiles.RemoveAll(f => string.Equals(f, path, StringComparison.OrdinalIgnoreCase));
            Settings.RecentFiles.Insert(0, path);
            if (Settings.RecentFiles.Count > MaxRecentFiles)
            {
                Settings.RecentFiles.RemoveRange(MaxRecentFiles, Settings.RecentFiles.Count - MaxRecentFiles);
            }
            Notify(UGCommand.ReloadRecentFiles, IsEdbOpened ? FileName : null);
        }

        public bool IsServerConnected(ConnectInfo info)
        {
            lock (_connectedServers)
            {
                return _connectedServers.Exists(c => SameServer(c, info));
            }
        }

        private static bool SameServer(ConnectInfo a, ConnectInfo b)
        {
            return a.InjectionType == b.InjectionType
                && string.Equals(a.Host, b.Host, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.Mailbox ?? string.Empty, b.Mailbox ?? string.Empty, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.Username ?? string.Empty, b.Username ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A connection made: it is live until disconnected, and saved (its password only when the
        /// user asked, encrypted for the current user) for the recent connections.
        /// </summary>
        public void AddConnection(ConnectInfo info, bool savePassword)
        {
            lock (_connectedServers)
            {
                _connectedServers.Add(info);
            }
            IsDestinationOpened = true;
            Settings.Connections.RemoveAll(c => SameServer(c, info));
            info.EncryptedPassword = savePassword && !string.IsNullOrEmpty(info.Password)
                ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(info.Password), null, DataProtectionScope.CurrentUser))
                : null;
            Settings.Connections.Insert(0, info);
        }

        public void Disconnect(ConnectInfo info)
        {
            lock (_connectedServers)
            {
                _connectedServers.RemoveAll(c => SameServer(c, info));
                IsDestinationOpened = _connectedServers.Count > 0;
            }
        }

        public void RemoveSavedConnection(ConnectInfo info)
        {
            Settings.Connections.RemoveAll(c => SameServer(c, info));
        }

        /// <summary>
        /// The first answer other than null; null when no container answers.
        /// </summary>
        public object Request(UGCommand command, object obj, string toElement = "")
        {
            foreach (IContainer container in Containers)
            {
                object answer = container.Request(command, obj, toElement);
                if (answer != null)
                {
                    return answer;
                }
            }
            return null;
        }
    }
}
