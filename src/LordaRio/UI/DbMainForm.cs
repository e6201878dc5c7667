/*
 * The main window of the program, a switchboard between the controller and the menus, tabs,
 * splitters and progress dialog. The controller drives it through Notification, which casts each
 * command's payload and hands it to a handler; handlers that touch controls marshal onto the UI
 * thread with InvokeIfRequired. Menu clicks go the other way, calling the controller directly or
 * sending it commands with Notify, and most option toggles end in SaveAndFlushSettings so the
 * settings follow the menu checks. Live server connections are mirrored in three places that must
 * agree: the controller's saved list, the two recent lists rebuilt by LoadConnections, and the New
 * connection menu with _disconnectItemsList for servers now connected. The destination pane opens
 * and closes through EnableDestinationTab and DisableDestinationTab, keyed on the static
 * UGController.IsDestinationOpened flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;

using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using LordaRio.UI.Controls;

using UiCommon.src;

using UGStatusInfo = LordaRio.ServiceClasses.UGStatusInfo;
using LordaRio.UI.Common;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm
    {
        /// <summary>
        /// Entry point for every controller command. The type of obj depends on the command and is
        /// cast directly, so a payload of the wrong type throws and is logged by the outer catch
        /// together with the command. toElement names the target: a workspace name for splitter and
        /// tree-dialog commands, a ControlOwned enum name for the focus commands, and a
        /// ControlOwned number for the caption and count commands. Some cases set control
        /// properties directly without InvokeIfRequired, so they assume the call arrives on the UI
        /// thread.
        /// </summary>
        public void Notification(UGCommand command,
                                 object obj,
                                 string toElement = "")
        {
            // Any exception from a case ends here and is logged with its stack trace, so one
            // failing command never reaches the sender and the other cases are unaffected.
            try
            {
                switch (command)
                {
                    case UGCommand.ControllerInitialized:
                        // MainFrame_Shown sends this command, so the live server mode is worked
                        // out only once the window is on screen and its menus exist.
                        InvokeIfRequired(new MethodInvoker(delegate { _controller.UpdateLiveServerMode(); }));
                        break;

                    case UGCommand.SetSplitterInfo:
                        {
                            // Splitter info is taken only when it has no target or targets "Main"
                            // or "Destination"; for example toElement "Main" passes, while the
                            // name of a search workspace leaves the layout untouched.
                            if (!string.IsNullOrEmpty(toElement) &&
                                (toElement != "Main" && toElement != "Destination"))
                            {
                                break;
                            }

                            // The as-cast yields null for any other payload, and
                            // SetSplitterInfoNotify returns at once on null.
                            SplitterInfo splitterInfo = obj as SplitterInfo;
                            InvokeIfRequired(new MethodInvoker(delegate { SetSplitterInfoNotify(splitterInfo); }));
                        }
                        break;

                    case UGCommand.ReOpenFile:
                    // Opening and reopening share one path: new caption and file menus, a fresh
                    // search counter, and the reopen-with-logs item hidden again; DspchNotifyGot
                    // shows that item only when the reader reports a failure.
                    case UGCommand.OpenFile:
                        {
                            string path = obj as string;
                            OpenFileNotify(path);

                            _controller.SqlController.RefreshSearchCounter();

                            mReopenDatabaseLogs.Available = false;
                        }
                        break;

                    case UGCommand.EnableReloadFile:
                        {
                            // An unboxing cast: obj must be a boxed bool, and null or another type
                            // throws into the outer catch.
                            bool enable = (bool)obj;
                            EnableFileReload(enable);
                        }
                        break;

                    case UGCommand.SetStatus:
                    // Both status commands go to the same progress dialog setter; only the payload
                    // type differs between this and SetStatusEx.
                    case UGCommand.SetStatusProgressDialog:
                        {
                            UGStatusInfo info = (UGStatusInfo)obj;
                            SetStatusNotify(info);
                        }
                        break;

                    case UGCommand.ReInitProgress:
                        {
                            // Reapplies the user's Show progress dialog choice to the dialog,
                            // which may have been recreated or reset by the controller's new
                            // progress.
                            _progressDialog.IsHidden = !mShowProgressDialog.Checked;
                        }
                        break;

                    case UGCommand.SetStatusEx:
                        {
                            UGStatusInfoEx info = (UGStatusInfoEx)obj;
                            SetStatusExNotify(info);
                        }
                        break;

                    case UGCommand.SendTimerTime:
                        {
                            TimeSpan t = (TimeSpan)obj;

                            // The dialog is created in the constructor; the null check keeps timer
                            // ticks harmless if that ever fails to hold.
                            if (_progressDialog != null)
                            {
                                _progressDialog.UpdateTime(t);
                            }
                        }
                        break;

                    case UGCommand.EnableProgressDialog:
                        {
                            bool enable = (bool)obj;
                            EnableProgressDialogNotify(enable);
                        }
                        break;

                    case UGCommand.EnableNotificationPanel:
                        {
                            bool enable = (bool)obj;
                            // The menu check and the panel collapse are changed together because
                            // SaveAndFlushSettings saves the check, not the panel state.
                            InvokeIfRequired(new MethodInvoker(delegate
                            {
                                mShowNotificationPanel.Checked = enable;
                                splitMessages.Panel2Collapsed = !enable;
                            }));
                        }
                        break;

                    case UGCommand.ShowNotificationPanel:
                        {
                            // Only expands the panel for a message; the menu check is left as it
                            // was, so the saved preference does not change.
                            InvokeIfRequired(new MethodInvoker(delegate { splitMessages.Panel2Collapsed = false; }));
                        }
                        break;

                    case UGCommand.DspchNotifyGot:
                        {
                            Notify notify = (Notify)obj;
                            DspchNotifyGot(notify);
                        }
                        break;

                    case UGCommand.HideForm:
                        {
                            // The progress dialog is a window of its own and has to be hidden
                            // separately from the main window.
                            if (Visible)
                            {
                                Hide();
                            }

                            if (_progressDialog.Visible)
                            {
                                _progressDialog.Hide();
                            }
                        }
                        break;

                    case UGCommand.SetInitializingStatus:
                        // Called without InvokeIfRequired, so the command must come from the UI
                        // thread.
                        _progressDialog.SetInitializingStatus();
                        break;


                    case UGCommand.EnableHotkeys:
                        {
                            bool enable = (bool)obj;

                            // Hotkeys follow window activation: MainFrame_Activated sends true and
                            // MainFrame_Deactivate sends false.
                            if (enable)
                            {
                                _hotKeys.EnableHotkeys();
                            }
                            else
                            {
                                _hotKeys.DisableHotkeys();
                            }
                        }
                        break;

                    case UGCommand.SaveAndFlushSettings:
                        {
                            SaveAndFlushSettings();
                        }
                        break;

                    case UGCommand.SetActiveControl:
                        {
                            Control control = (Control)obj;
                            try
                            {
                                // The control becomes active only if it is a descendant of this
                                // window, not the window itself, and is both visible and enabled;
                                // anything else is silently skipped.
                                if (control != this && this.Contains(control))
                                {
                                    if (control.Visible && control.Enabled)
                                    {
                                        this.ActiveControl = control;

                                        control.Select();
                                    }
                                }
                            }
                            catch (System.Exception e)
                            {
                                // This inner catch gives a failure here its own log entry instead
                                // of aborting through the generic Notification error.
                                LordaRio.ServiceClasses.Logger.Log(LogType.Error, "SetActiveControl failed. " + e.Message);
                            }
                        }
                        break;

                    case UGCommand.PstEncodingChanged:
                        {
                            UGController.PstEncodings encoding = (UGController.PstEncodings)obj;

                            // Anything other than Unicode checks PSTAnsi, and PSTAnsi is always
                            // set to the opposite of PSTUnicode, so exactly one of the two is
                            // checked.
                            bool bUnicode = encoding == UGController.PstEncodings.Unicode;

                            PSTUnicode.Checked = bUnicode;
                            PSTAnsi.Checked = !PSTUnicode.Checked;
                        }
                        break;

                    case UGCommand.AddSearchTab:
                        {
                            // NotifyArgs carries the workspace id to give the new tab and, in
                            // Data, the FindQuery it will show.
                            NotifyArgs data = (NotifyArgs)obj;
                            int id = data.WorkspaceId;
                            FindQuery query = (FindQuery)data.Data;

                            AddSearchTab(id, query);
                        }
                        break;

                    case UGCommand.SelectTab:
                        {
                            int tabIndex = (int)obj;

                            SelectTab(tabIndex);
                        }
                        break;

                    case UGCommand.EnableDestinationTab:
                        {
                            EnableDestinationTab();
                        }
                        break;

                    case UGCommand.ShowTreeDialog:
                        {
                            // Only the destination has a tree dialog; the same command for any
                            // other element does nothing.
                            if (toElement == ControlOwned.Destination.ToString())
                            {
                                ShowDestinationDialog();
                            }
                        }
                        break;

                    case UGCommand.OnConnected:
                        {
                            ConnectInfo cinfo = (ConnectInfo)obj;
                            OnConnectedNotify(cinfo);
                        }
                        break;

                    case UGCommand.LoadConnectionInfo:
                        {
                            ConnectInfo cinfo = (ConnectInfo)obj;
                            LoadConnectionInfo(cinfo);
                        }
                        break;

                    case UGCommand.ConnectToSavedConnection:
                        {
                            // Reconnecting to a saved connection opens a modal connect form
                            // prefilled from cinfo; an injection type that is neither Exchange nor
                            // Sql opens nothing.
                            ConnectInfo cinfo = (ConnectInfo)obj;

                            if (cinfo.InjectionType == InjectionTypes.Exchange)
                            {
                                // 'outlook.office365.com' (case insensitive) opens the O365 form, any other host the Exchange form
                                if (string.Equals(cinfo.Host, "outlook.office365.com", StringComparison.OrdinalIgnoreCase))
                                {
                                    ConnectO365Form form = new ConnectO365Form(_controller, this.Icon, cinfo);
                                    form.ShowDialog(this);
                                }
                                else
                                {
                                    ConnectEsForm form = new ConnectEsForm(_controller, this.Icon, cinfo);
                                    form.ShowDialog(this);
                                }
                            }
                            else if (cinfo.InjectionType == InjectionTypes.Sql)
                            {
                                ConnectSqlForm form = new ConnectSqlForm(_controller, cinfo);
                                form.ShowDialog(this);
                            }

                        }
                        break;

                    case UGCommand.RemoveSavedConnection:
                        {
                            ConnectInfo cinfo = (ConnectInfo)obj;
                            RemoveSavedConnections(cinfo);
                        }
                        break;

                    case UGCommand.SetShowMailboxMismatch:
                        {
                            bool showWarning = (bool)obj;
                            // Only the menu check is updated; the controller flag that
                            // LoadSettings and the menu click also set is not touched here.
                            mShowMailboxMismatchWarning.Checked = showWarning;
                        }
                        break;

                    case UGCommand.SetShowRemoveFolderWarning:
                        {
                            bool showWarning = (bool)obj;
                            mShowRemoveFolderWarning.Checked = showWarning;
                        }
                        break;

                    case UGCommand.ShowStandardInjectionForm:
                        ShowStandardInjectionForm();
                        break;

                    case UGCommand.AddMailboxInfo:
                        {
                            MailboxXmlStruct mbServerInfoXml = (MailboxXmlStruct)obj;
                            // The payload pairs a mailbox name with the server's XML about it;
                            // AddMailboxInfo stores the XML under that name.
                            AddMailboxInfo(mbServerInfoXml.Mailbox, mbServerInfoXml.XmlText);
                        }
                        break;

                    case UGCommand.EnableExportMode:
                        {
                            bool state = (bool)obj;
                            // While export mode is on the Allow connections item cannot be
                            // toggled; leaving export mode enables it again.
                            InvokeIfRequired(new MethodInvoker(delegate { mAllowConnections.Enabled = !state; }));
                        }
                        break;

                    case UGCommand.ShowHelp:
                        {
                            string helpName = (string)obj;
                            ShowHelp(helpName);
                        }
                        break;

                    case UGCommand.ReloadRecentFiles:
                        {
                            string fileName = (string)obj;
                            ReloadRecentFiles(fileName);
                        }
                        break;

                    case UGCommand.AddSqlSearchTab:
                        {
                            AddSqlSearchTab(obj);
                        }
                        break;

                    case UGCommand.SetLiveServerMode:
                        {
                            LiveServerMode mode = (LiveServerMode)obj;
                            SetLiveServerMode(mode);

                        }
                        break;

                    case UGCommand.DisconnectServers:
                        {
                            List<ConnectInfo> servers = (List<ConnectInfo>)obj;

                            // Each server goes through DisconnectConnection, which also removes
                            // its menu item and closes the destination pane after the last one.
                            foreach (ConnectInfo info in servers)
                            {
                                DisconnectConnection(info);
                            }
                        }
                        break;

                    case UGCommand.RequestMailboxes:
                        {
                            RequestMailboxes();
                        }
                        break;

                    case UGCommand.CurrentStateChanged:
                        {
                            // obj is captured by the delegate, so the cast happens on the UI
                            // thread when the delegate runs.
                            MethodInvoker mi = new MethodInvoker(delegate
                            {
                                State state = (State)obj;
                                // Disconnect items are disabled only while saving during an
                                // injection: state ST_SAVING with IsInjection true gives false;
                                // ST_SAVING without injection, or any other state, gives true.
                                EnableMenuItems(_disconnectItemsList, state != State.ST_SAVING ||
                                    !_controller.IsInjection);
                                // Close file needs both an idle controller and a connected client;
                                // any running operation disables it.
                                if (state == State.ST_NONE && _controller.Client.IsConnected)
                                {
                                    mCloseFile.Enabled = true;
                                }
                                else
                                {
                                    mCloseFile.Enabled = false;
                                }
                                // The licence manager and the log and index removal are offered
                                // only while no operation runs, since the removal deletes files an
                                // operation may be using.
                                mHelpLM.Enabled = state == State.ST_NONE;
                                mRemoveLogAndTempDatabase.Enabled = state == State.ST_NONE;
                            });

                            InvokeIfRequired(mi);
                        }
                        break;

                    case UGCommand.CurrentDllChanged:
                        {
                            // The product (DLL) changed, so menu items the new edition does not
                            // offer are hidden.
                            SetMenuItemsByProduct();
                        }
                        break;


                    case UGCommand.CancelCurrentOperation:
                        {
                            CancelCurrentOperation();
                        }
                        break;

                    case UGCommand.StartDialogCloseAnimation:
                        {
                            _progressDialog.StartCloseAnimation();
                        }
                        break;

                    case UGCommand.SaveCurrentPageQuery:
                        {
                            FindQuery query = (FindQuery)obj;

                            // Stores the query on the workspace of the selected tab in the main
                            // tab control.
                            UGWorkspace workspace = GetActivePageWorkspace();
                            workspace.SearchQuery = query;
                        }
                        break;

                    case UGCommand.CloseDemoBanner:
                        demoBanner.Visible = false;
                        break;

                    case UGCommand.SetTabCaption:
                        {
                            MethodInvoker mi = null;
                            string caption = (string)obj;
                            // Here toElement holds a ControlOwned number, converted with
                            // Convert.ToInt32; a non-numeric string throws FormatException into
                            // the outer catch, and an id with no tab leaves every caption as it
                            // was.
                            TabPage page = GetTabPageByControlOwned(Convert.ToInt32(toElement));
                            if (page == null)
                            {
                                break;
                            }

                            if (mi == null)
                            {
                                mi = new MethodInvoker(delegate { page.Text = caption; });
                            }

                            InvokeIfRequired(mi);
                        }
                        break;

                    case UGCommand.UpdateSearchTabFoundCount:
                        {
                            int value = (int)obj;
                            // toElement is a ControlOwned number as for SetTabCaption; the count
                            // is appended to the tab's saved query text, not to its current
                            // caption.
                            UGWorkspace workspace = GetWorkspace(Convert.ToInt32(toElement));
                            if (workspace == null)
                            {
                                break;
                            }
                            SetSearchTabCaption(workspace, value);
                        }
                        break;

                    case UGCommand.DisconnectEsTreeControlClick:
                        {
                            ObjId mainSourceNode = (ObjId)obj;

                            // Matching servers are collected first and disconnected afterwards,
                            // because DisconnectConnection removes items from mNewConnection and
                            // would shift the indexes of this loop.
                            List<ConnectInfo> connectionsToRemove = new List<ConnectInfo>();
                            for (int i = 0; i < mNewConnection.DropDownItems.Count; i++)
                            {
                                if (mNewConnection.DropDownItems[i] is ToolStripMenuItem)
                                {
                                    ToolStripMenuItem menu = (ToolStripMenuItem)mNewConnection.DropDownItems[i];
                                    if (menu != null && menu.Tag != null && menu.Tag is ConnectInfo)
                                    {
                                        ConnectInfo info = (ConnectInfo)menu.Tag;
                                        // A live server is removed when the clicked node is either
                                        // its main source node or its server node.
                                        if (info.MainSourceNode == mainSourceNode || info.ServerNode == mainSourceNode)
                                        {
                                            connectionsToRemove.Add(info);
                                        }
                                    }
                                }
                            }

                            foreach (ConnectInfo info in connectionsToRemove)
                            {
                                DisconnectConnection(info);
                            }
                        }
                        break;

                    case UGCommand.DisableRecentMenu:
                        // The payload is the new enabled state, so despite the command name true
                        // enables the Recent menu and false disables it.
                        menuRecent.Enabled = (bool)obj;
                        break;

                    case UGCommand.SetLastShownYesNoForm:
                        // Remembered so MainFrame_FormClosing can close this question if it is
                        // still open.
                        LastShownYesNoForm = (UGYesNoForm)obj;
                        break;

                    case UGCommand.FocusTree:
                        {
                            // The focus commands carry the ControlOwned enum name; Enum.Parse
                            // turns it back into the value, and a name that is not a member throws
                            // into the outer catch.
                            UGWorkspace workspace = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                            // While a search runs inside the tree the tree is not focused, so the
                            // search keeps the focus.
                            if (workspace == null || workspace.TreeControl.IsSearchInTree)
                            {
                                break;
                            }
                            workspace.TreeControl.NodeTree.Select();
                        }
                        break;

                    case UGCommand.FocusItemList:
                        {
                            UGWorkspace workspace = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                            if (workspace == null)
                            {
                                break;
                            }
                            workspace.ListControl.ItemList.Focus();
                        }
                        break;

                    case UGCommand.FocusPreviewTab:
                        {
                            UGWorkspace workspace = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                            if (workspace == null)
                            {
                                break;
                            }
                            workspace.PreviewTab.Focus();
                        }
                        break;

                    case UGCommand.RequestPassword:
                        {
                            MethodInvoker mi = null;

                            if (mi == null)
                            {
                                mi = new MethodInvoker(delegate
                                {
                                    RequestPasswordForm form = new RequestPasswordForm(_controller, Icon) { StartPosition = FormStartPosition.CenterParent };

                                    // The form warns of a wrong password only when the last
                                    // request was for this same file and a password had already
                                    // been given, so the first request for a file shows no
                                    // warning.
                                    if (!string.IsNullOrEmpty(_controller.LastRequestedPasswordFileName) && _controller.LastRequestedPasswordFileName == _controller.FileName && !string.IsNullOrEmpty(_controller.PstPassword))
                                    {
                                        form.ShowIncorrectPasswordMsg();
                                    }

                                    // Either way the file is closed. With OK the new password is
                                    // kept and the reopen flag set for the controller to act on
                                    // after the close; with Cancel the password is cleared and no
                                    // reopen is asked for.
                                    if (form.ShowDialog(this) == DialogResult.OK)
                                    {
                                        _controller.PstPassword = form.Password;
                                        _controller.ReopenPasswordProtectionPstAfterClose = true;
                                        _controller.CloseFile(false);
                                    }
                                    else
                                    {
                                        _controller.PstPassword = String.Empty;
                                        _controller.ReopenPasswordProtectionPstAfterClose = false;
                                        _controller.CloseFile(false);
                                    }
                                });
                            }

                            InvokeIfRequired(mi);
                        }
                        break;

                    case UGCommand.SaveFocusedControlBeforeShowSearch:
                        // The focused control is remembered before the search form opens so
                        // SearchFormClosed can give it back.
                        _focusedControlBeforeShowSearchForm = UGController.FocusedControl(this);
                        break;

                    case UGCommand.SearchFormClosed:
                        {
                            if (_focusedControlBeforeShowSearchForm != null)
                            {
                                // The prevent flag is raised only for the duration of the Focus
                                // call and lowered straight after, then the saved control is
                                // forgotten so a second close restores nothing.
                                _controller.Notify(UGCommand.SetPreventShowSearchFlag, true);

                                _focusedControlBeforeShowSearchForm.Focus();

                                _controller.Notify(UGCommand.SetPreventShowSearchFlag, false);


                                _focusedControlBeforeShowSearchForm = null;
                            }
                        }
                        break;

                    case UGCommand.SearchQueryChanged:
                        {
                            FindQuery query = (FindQuery)obj;

                            UGWorkspace workspace = GetActivePageWorkspace();

                            // Unlike SaveCurrentPageQuery this case checks for a tab without a
                            // workspace and then does nothing.
                            if (workspace != null)
                            {
                                workspace.SearchQuery = query;
                            }
                        }
                        break;
                    case UGCommand.SetUpdateFormOwner:
                        {
                            SetUpdateFormOwner();
                        }
                        break;
                    case UGCommand.BringToFrontUpdateForm:
                        {
                            BringToFrontUpdateForm();
                        }
                        break;

                    default:
                        break;
                }
            }
            catch (System.Exception e)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Makes a saved connection's menu item inert: the item is disabled and each child (Connect
        /// and Remove from CreateConnectionMenuItem) hidden. Used for saved connections whose
        /// server is connected now.
        /// </summary>
        private void DisableMenuItem(ToolStripMenuItem item)
        {
            item.Enabled = false;
            if (item.DropDown != null)
            {
                foreach (var child in item.DropDown.Items)
                {
                    ToolStripMenuItem childItem = child as ToolStripMenuItem;
                    childItem.Available = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the Recent connections menu for the mode. In All it holds the Exchange and SQL
        /// sub-lists as submenus; in Exchange or Sql mode it holds a flat copy of that one list,
        /// and the attach items for the other kind are hidden. Copies are built because a
        /// ToolStripItem belongs to one collection at a time, and adding the originals would take
        /// them out of mRecentEs or mRecentSql.
        /// </summary>
        private void SetLiveServerMode(LiveServerMode mode)
        {
            switch (mode)
            {
                case LiveServerMode.All:
                    {
                        // The sub-lists are emptied of connection items, then LoadConnections
                        // refills them from the settings.
                        ClearConnectionMenu(mRecentEs, false);
                        ClearConnectionMenu(mRecentSql, false);
                        mAttachToEs.Available = true;
                        mAttachToSqlServer.Available = true;
                        mRecentEs.Available = true;
                        mRecentSql.Available = true;
                        mRecentConnections.Available = true;
                        mRecentConnections.DropDownItems.Clear();
                        // The fixed items are put back in this order: Exchange list, SQL list,
                        // separator, Clear.
                        mRecentConnections.DropDownItems.AddRange(new ToolStripItem[]
                                                    { mRecentEs, mRecentSql,
                                                      mRecentConnectionsSeparator, mRecentConnectionsClear });

                        LoadConnections();

                        CheckSeparatorVisibility();
                    }
                    break;
                case LiveServerMode.Exchange:
                    mAttachToEs.Available = true;
                    mAttachToSqlServer.Available = false;
                    mRecentEs.Available = true;
                    mRecentSql.Available = false;

                    mRecentConnections.DropDownItems.Clear();

                    // The recent menu is shown only when at least one saved connection of this
                    // kind exists.
                    if (!HasSavedConnections(InjectionTypes.Exchange))
                    {
                        mRecentConnections.Available = false;
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                    }

                    // The copy array has one slot per item of mRecentEs and the loop fills every
                    // slot, so positions and separators are kept.
                    ToolStripItem[] recentEsItems = new ToolStripItem[mRecentEs.DropDownItems.Count];

                    for (int i = 0; i < mRecentEs.DropDownItems.Count; i++)
                    {
                        ToolStripItem item = mRecentEs.DropDownItems[i];
                        if (item is ToolStripSeparator)
                        {
                            recentEsItems[i] = new ToolStripSeparator();
                        }
                        else
                        {
                            string tagStr = item.Tag as string;
                            // The Clear item is recognised by its tag; its copy gets the same text
                            // and the shared Clear handler, where the sender matches neither
                            // original Clear item and so the current mode decides what is cleared.
                            if (tagStr != null && tagStr == ClearTagString)
                            {
                                ToolStripMenuItemEx clearEs = new ToolStripMenuItemEx();
                                clearEs.Tag = ClearTagString;
                                clearEs.Text = item.Text;
                                clearEs.Click += new EventHandler(mRecentConnectionsClear_Click);

                                recentEsItems[i] = clearEs;
                            }
                            else
                            {
                                // Every other item must carry a ConnectInfo tag, as
                                // LoadConnectionInfo puts there; a fresh item with Connect and
                                // Remove children is made from it.
                                ConnectInfo info = (ConnectInfo)item.Tag;
                                ToolStripMenuItem connectionMenuItem = CreateConnectionMenuItem(info);

                                // A saved connection whose server is connected now is shown
                                // disabled, as in LoadConnectionInfo.
                                if (_controller.IsServerConnected(info))
                                {
                                    DisableMenuItem(connectionMenuItem);
                                }

                                recentEsItems[i] = connectionMenuItem;
                            }
                        }
                    }

                    mRecentConnections.DropDownItems.AddRange(recentEsItems);
                    break;

                case LiveServerMode.Sql:
                    mAttachToEs.Available = false;
                    mAttachToSqlServer.Available = true;
                    mRecentEs.Available = false;
                    mRecentSql.Available = true;

                    mRecentConnections.DropDownItems.Clear();

                    if (!HasSavedConnections(InjectionTypes.Sql))
                    {
                        mRecentConnections.Available = false;
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                    }

                    // Same as the Exchange copy, over the SQL list.
                    ToolStripItem[] recentSqlItems = new ToolStripItem[mRecentSql.DropDownItems.Count];

                    for (int i = 0; i < mRecentSql.DropDownItems.Count; i++)
                    {
                        ToolStripItem item = mRecentSql.DropDownItems[i];
                        if (item is ToolStripSeparator)
                        {
                            recentSqlItems[i] = new ToolStripSeparator();
                        }
                        else
                        {
                            string tagStr = item.Tag as string;
                            if (tagStr != null && tagStr == ClearTagString)
                            {
                                ToolStripMenuItemEx clearSql = new ToolStripMenuItemEx();
                                clearSql.Tag = ClearTagString;
                                clearSql.Text = item.Text;
                                clearSql.Click += new EventHandler(mRecentConnectionsClear_Click);

                                recentSqlItems[i] = clearSql;
                            }
                            else
                            {
                                ConnectInfo info = (ConnectInfo)item.Tag;
                                ToolStripMenuItem connectionMenuItem = CreateConnectionMenuItem(info);

                                if (_controller.IsServerConnected(info))
                                {
                                    DisableMenuItem(connectionMenuItem);
                                }

                                recentSqlItems[i] = connectionMenuItem;
                            }
                        }
                    }

                    mRecentConnections.DropDownItems.AddRange(recentSqlItems);
                    break;
            }
        }

        /// <summary>
        /// Removes the New connection item of the live server with this main source node. The scan
        /// starts at index 2, so the first two items are never examined; items for connections from
        /// a file are passed over, and only the first match is removed.
        /// </summary>
        private void RemoveConnectionMenuItem(BaseId id)
        {
            for (int i = 2; i < mNewConnection.DropDownItems.Count; i++)
            {
                ToolStripMenuItem item = mNewConnection.DropDownItems[i] as ToolStripMenuItem;
                if (item != null && item.Tag != null && item.Tag is ConnectInfo)
                {
                    ConnectInfo info = (ConnectInfo)item.Tag;
                    if (!info.FromFile && info.MainSourceNode == id)
                    {
                        mNewConnection.DropDownItems.Remove(item);

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the destination pane: the item list is hidden, the info panel put in front, and
        /// the splitter set so the pane keeps ClosedDestinationWidth pixels at the right. For a
        /// window 1000 pixels wide the splitter distance becomes 760. IsDestinationOpened is
        /// cleared here, which MainFrame_Resize and SaveAndFlushSettings check.
        /// </summary>
        private void DisableDestinationTab()
        {
            cbShowConnectionItemList.Checked = false;
            openESSeparator.Available = false;
            Color color = Colors.FormBackColor;
            DestinationTabControl.DisplayDisabled = true;
            tabPageDestination.BackColor = color;
            workspaceDestination.InfoPanel.BringToFront();
            workspaceDestination.PreviewSplitter.SendToBack();
            splitPanel.Invalidate();
            // Size.Width is the form's outer width, not splitDBs' width, so the closed pane's
            // width is measured from the whole window.
            splitDBs.SplitterDistance = Size.Width - ClosedDestinationWidth;
            // The service buttons are told the new splitter position each time it changes so they
            // stay lined up with it.
            serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            workspaceDestination.TreeSplitter.Panel2Collapsed = true;
            ChangeShowConnectionButtonLocation(0);
            cbShowConnectionItemList.Visible = false;
            UGController.IsDestinationOpened = false;
            DestinationTabControl.Invalidate();
            CheckSeparatorVisibility();
        }

        /// <summary>
        /// Tag of the Clear items in the recent lists; SetLiveServerMode tells the Clear item from
        /// connection items by it.
        /// </summary>
        private const string ClearTagString = "Clear";
        /// <summary>
        /// The Windows message number for a key press, matched in PreFilterMessage.
        /// </summary>
        private const int WM_KEYDOWN = 0x0100;
        // The width the destination pane keeps while no live server is attached.
        private const int ClosedDestinationWidth = 240;

        private readonly UGController _controller;
        private readonly UGProgressDialog _progressDialog;
        private readonly UGHotKeys _hotKeys;
        /// <summary>
        /// Items enabled and disabled together when the controller's state changes: DisconnectAll,
        /// plus one item per live server added by OnConnectedNotify and removed by
        /// DisconnectConnection.
        /// </summary>
        private readonly List<ToolStripItem> _disconnectItemsList = new List<ToolStripItem>();
        /// <summary>
        /// Mailbox name to the server's XML about it; every access locks the dictionary, since
        /// AddMailboxInfo and ShowStandardInjectionForm may run on different threads.
        /// </summary>
        private readonly Dictionary<string, string> _mailboxInfos = new Dictionary<string, string>();
        private Control _focusedControlBeforeShowSearchForm;
        /// <summary>
        /// The control focused when a splitter drag began, restored on mouse up.
        /// </summary>
        private Control _focusedControlBeforeSplitterMove;
        /// <summary>
        /// Horizontal position in splitPanel where the mouse was pressed; MouseMove measures the
        /// drag from it.
        /// </summary>
        private int _splitPanelMouseX;

        /// <summary>
        /// The yes/no question last shown; it is closed with the window.
        /// </summary>
        public UGYesNoForm LastShownYesNoForm { get; set; }

        /// <summary>
        /// Where the browse/destination splitter stands in the window, which the service buttons
        /// line up with.
        /// </summary>
        private int SplitDBsSplitterDistance
        {
            // splitDBs sits inside Panel1 of splitMessages, so its left padding is added to give
            // the splitter's x in the window; a padding of 4 and a distance of 500 give 504.
            get { return splitMessages.Panel1.Padding.Left + splitDBs.SplitterDistance; }
        }

        public DbMainForm(UGController controller)
        {
            // InitializeComponent has to come first: everything below uses the controls it
            // creates.
            InitializeComponent();

            _controller = controller;
            // The progress dialog shares the main window's icon and lives as long as the window.
            _progressDialog = new UGProgressDialog(_controller, Icon);
            _hotKeys = new UGHotKeys(mainMenu1);
            // DisconnectAll is always in the list; live server items are added to it as they
            // connect.
            _disconnectItemsList.Add(DisconnectAll);

            InitializeStrings();

            // The screens of the window take their commands from the controller.
            foreach (IContainer container in new IContainer[] { workspaceMain, workspaceDestination, ugMessageControl1, serviceButtons1, demoBanner, ugStatusBar1 })
            {
                _controller.Register(container);
            }
            // SetPublisher is sent after every container is registered, carrying the controller
            // itself.
            _controller.Notify(UGCommand.SetPublisher, _controller);
        }

        private void Log(LogType type, string text)
        {
            LordaRio.ServiceClasses.Logger.Log(type, string.Format("[DbMainForm]{0}", text));
        }

        /// <summary>
        /// Runs the delegate on the UI thread. Invoke is synchronous, so a worker thread blocks
        /// until the UI thread has run it; on the UI thread the delegate runs inline.
        /// </summary>
        private void InvokeIfRequired(MethodInvoker mi)
        {
            if (InvokeRequired)
            {
                Invoke(mi);
            }
            else
            {
                mi();
            }
        }

        /// <summary>
        /// Each menu item's text is the resource App/Strings/MainForm/NAME (its name); an item
        /// without one keeps the text of the layout.
        /// </summary>
        private void InitializeStrings()
        {
            string value;
            if (ProductManager.ReadResource("App/Strings/MainForm/Caption", out value))
            {
                Text = value;
            }
            foreach (ToolStripMenuItem item in AllMenuItems(mainMenu1.Items))
            {
                if (ProductManager.ReadResource("App/Strings/MainForm/" + item.Name, out value))
                {
                    item.Text = value;
                }
            }
        }

        /// <summary>
        /// Walks the menu tree depth first, each item before its submenu: File, then File's
        /// children, then the next top-level item. Separators and other non-menu items are skipped,
        /// along with anything beneath them.
        /// </summary>
        private static IEnumerable<ToolStripMenuItem> AllMenuItems(ToolStripItemCollection items)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                {
                    continue;
                }
                yield return menuItem;
                foreach (ToolStripMenuItem child in AllMenuItems(menuItem.DropDownItems))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The window answers no request: what the screens ask for (tree roots, nodes) their
        /// workspaces hold.
        /// </summary>
        public object Request(UGCommand command, object obj, string toElement = "")
        {
            return null;
        }

        /// <summary>
        /// Escape in the window cancels the operation under way.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN && (Keys)(int)m.WParam == Keys.Escape && ContainsFocus && _controller.CurrentState != State.ST_NONE)
            {
                CancelCurrentOperation();
                return true;
            }
            return false;
        }

        #region Notifications

        /// <summary>
        /// Zero or negative distances count as not set and are skipped. The database splitter moves
        /// only while the destination is open, since a closed pane's width is fixed by
        /// DisableDestinationTab and MainFrame_Resize.
        /// </summary>
        private void SetSplitterInfoNotify(SplitterInfo splitterInfo)
        {
            if (splitterInfo == null)
            {
                return;
            }
            if (splitterInfo.DbSplitterDistance > 0 && UGController.IsDestinationOpened)
            {
                splitDBs.SplitterDistance = splitterInfo.DbSplitterDistance;
            }
            if (splitterInfo.MessagesSplitterDistance > 0)
            {
                splitMessages.SplitterDistance = splitterInfo.MessagesSplitterDistance;
            }
        }

        /// <summary>
        /// A database was opened: its name goes into the caption; it can be closed and reloaded.
        /// </summary>
        private void OpenFileNotify(string path)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                string caption;
                if (!ProductManager.ReadResource("App/Strings/MainForm/Caption", out caption))
                {
                    caption = Text.Split(new[] { " - " }, StringSplitOptions.None)[0];
                }
                Text = caption + " - " + System.IO.Path.GetFileName(path);
                mCloseFile.Enabled = true;
                EnableFileReload(true);
                standardSaveToES.Enabled = true;
            }));
        }

        private void EnableFileReload(bool enable)
        {
            InvokeIfRequired(new MethodInvoker(delegate { mReloadFile.Enabled = enable; }));
        }

        private void SetStatusNotify(UGStatusInfo info)
        {
            InvokeIfRequired(new MethodInvoker(delegate { _progressDialog.SetStatus(info); }));
        }

        private void SetStatusExNotify(UGStatusInfoEx info)
        {
            InvokeIfRequired(new MethodInvoker(delegate { _progressDialog.SetStatus(info); }));
        }

        /// <summary>
        /// The progress dialog shows while an operation runs, unless the user turned it off.
        /// </summary>
        private void EnableProgressDialogNotify(bool enable)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                if (enable && mShowProgressDialog.Checked && Visible)
                {
                    if (!_progressDialog.Visible)
                    {
                        _progressDialog.Show(this);
                    }
                }
                else if (_progressDialog.Visible)
                {
                    _progressDialog.Hide();
                }
            }));
        }

        /// <summary>
        /// The database reader's reports: a database that opened can be browsed and saved; one
        /// that failed or whose reader broke off can only be opened again.
        /// </summary>
        private void DspchNotifyGot(Notify notify)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                bool opened = notify.Code == AsyncClient.DataTypes.Enums.NotifyCode.EseSuccess;
                mCloseFile.Enabled = opened;
                mSaveFile.Enabled = opened;
                if (!opened)
                {
                    Log(LogType.Error, "Database reader: " + notify.Code + " " + notify.Text);
                    splitMessages.Panel2Collapsed = false;
                    // A database that didn't open can be tried again, or with its logs replayed.
                    EnableFileReload(!string.IsNullOrEmpty(_controller.FileName));
                    mReopenDatabaseLogs.Available = !string.IsNullOrEmpty(_controller.FileName);
                }
            }));
        }

        /// <summary>
        /// The values are copied from the menus on the UI thread, then written to disk on the
        /// calling thread. The radio groups are stored as indexes: DeletedItemsMode 0 non-deleted,
        /// 1 deleted only, 2 both; RestorePrefix 0 none, 1 injection, 2 PST, 3 both. LoadSettings
        /// indexes arrays in the same order, so the two must change together.
        /// </summary>
        private void SaveAndFlushSettings()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                UGSettings settings = _controller.Settings;
                settings.ShowMailboxMismatchWarning = mShowMailboxMismatchWarning.Checked;
                settings.ShowRemoveFolderWarning = mShowRemoveFolderWarning.Checked;
                settings.ShowNotificationPanel = mShowNotificationPanel.Checked;
                settings.ShowProgressDialog = mShowProgressDialog.Checked;
                settings.ShowFilterPanel = mShowFilterPanel.Checked;
                settings.TimeGmt = mTimeGmt.Checked;
                settings.PstEncoding = PSTAnsi.Checked ? UGController.PstEncodings.Ansi : UGController.PstEncodings.Unicode;
                settings.DeletedItemsMode = mShowOnlyDeleted.Checked ? 1 : mShowBoth.Checked ? 2 : 0;
                settings.RestorePrefix = mRestorePrefixInjection.Checked ? 1 : mRestorePrefixPst.Checked ? 2 : mRestorePrefixBoth.Checked ? 3 : 0;
                settings.DisableAutoUpdates = mDisableAutoUpdates.Checked;
                settings.UpdateAutomatically = mUpdateAutomatically.Checked;
                // The database splitter is saved only while the destination is open; a closed
                // pane's distance comes from the window width and would overwrite the user's
                // split.
                if (UGController.IsDestinationOpened)
                {
                    settings.DbSplitterDistance = splitDBs.SplitterDistance;
                }
                settings.MessagesSplitterDistance = splitMessages.SplitterDistance;
            }));
            try
            {
                _controller.Settings.Save();
            }
            catch (Exception e)
            {
                // A failed save is only logged; the in-memory settings keep the new values.
                Log(LogType.Error, "SaveAndFlushSettings: " + e.Message);
            }
        }

        /// <summary>
        /// The options as they were left; the controller and the reader follow them.
        /// </summary>
        private void LoadSettings()
        {
            UGSettings settings = _controller.Settings;
            mShowMailboxMismatchWarning.Checked = settings.ShowMailboxMismatchWarning;
            _controller.EsWrapper.SetIsThrowMailboxMismatchExceptionFlag(settings.ShowMailboxMismatchWarning);
            mShowRemoveFolderWarning.Checked = settings.ShowRemoveFolderWarning;
            mShowNotificationPanel.Checked = settings.ShowNotificationPanel;
            splitMessages.Panel2Collapsed = !settings.ShowNotificationPanel;
            mShowProgressDialog.Checked = settings.ShowProgressDialog;
            _progressDialog.IsHidden = !settings.ShowProgressDialog;
            mShowFilterPanel.Checked = settings.ShowFilterPanel;
            CheckOne(settings.TimeGmt ? mTimeGmt : mTimeLocal, mTimeLocal, mTimeGmt);
            _controller.EsWrapper.SetLocalTimeZone(!settings.TimeGmt);
            _controller.Notify(UGCommand.PstEncodingChanged, settings.PstEncoding);
            CheckOne(new[] { mShowOnlyNonDeleted, mShowOnlyDeleted, mShowBoth }[settings.DeletedItemsMode], mShowOnlyNonDeleted, mShowOnlyDeleted, mShowBoth);
            CheckOne(new[] { mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth }[settings.RestorePrefix], mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth);
            mDisableAutoUpdates.Checked = settings.DisableAutoUpdates;
            mUpdateAutomatically.Checked = settings.UpdateAutomatically;
            SetSplitterInfoNotify(new SplitterInfo { DbSplitterDistance = settings.DbSplitterDistance, MessagesSplitterDistance = settings.MessagesSplitterDistance });
        }

        /// <summary>
        /// Checks the one item of a group of choices and unchecks the others.
        /// </summary>
        private static void CheckOne(ToolStripMenuItem selected, params ToolStripMenuItem[] group)
        {
            foreach (ToolStripMenuItem item in group)
            {
                item.Checked = item == selected;
            }
        }

        /// <summary>
        /// A search opens a tab of its own with a workspace showing what it finds.
        /// </summary>
        private void AddSearchTab(int id, FindQuery query)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                UGWorkspace workspace = new UGWorkspace();
                workspace.ControlOwned = (ControlOwned)id;
                workspace.SearchQuery = query;
                workspace.Dock = DockStyle.Fill;
                TabPage page = new TabPage(query.Query);
                page.Tag = query.Query;
                page.Controls.Add(workspace);
                MainTabControl.TabPages.Add(page);

                // The workspace is registered with the controller before it gets its publisher,
                // the same order the constructor uses for the fixed containers.
                _controller.Register(workspace);
                workspace.Notification(UGCommand.SetPublisher, _controller);

                MainTabControl.SelectedTab = page;
            }));
        }

        private void AddSqlSearchTab(object obj)
        {
            // SQL searches draw their id from the SQL controller, so their tabs are numbered apart
            // from other searches.
            AddSearchTab(_controller.SqlController.NextSearchId(), (FindQuery)obj);
        }

        private void SelectTab(int num)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                // An index outside the tab pages is ignored.
                if (num >= 0 && num < MainTabControl.TabPages.Count)
                {
                    MainTabControl.SelectedIndex = num;
                }
            }));
        }

        private UGWorkspace GetActivePageWorkspace()
        {
            TabPage page = MainTabControl.SelectedTab;
            return page == null ? null : WorkspaceOf(page);
        }

        /// <summary>
        /// Only direct children of the page are searched; the first UGWorkspace found is returned,
        /// or null.
        /// </summary>
        private static UGWorkspace WorkspaceOf(TabPage page)
        {
            foreach (Control control in page.Controls)
            {
                UGWorkspace workspace = control as UGWorkspace;
                if (workspace != null)
                {
                    return workspace;
                }
            }
            return null;
        }

        /// <summary>
        /// The tab page whose workspace has this id (ControlOwned): the browse page, the
        /// destination or a search tab; null when none has.
        /// </summary>
        private TabPage GetTabPageByControlOwned(int id)
        {
            List<TabPage> pages = new List<TabPage>();
            foreach (TabPage page in MainTabControl.TabPages)
            {
                pages.Add(page);
            }
            pages.Add(tabPageDestination);
            foreach (TabPage page in pages)
            {
                UGWorkspace workspace = WorkspaceOf(page);
                if (workspace != null && (int)workspace.ControlOwned == id)
                {
                    return page;
                }
            }
            return null;
        }

        private UGWorkspace GetWorkspace(int id)
        {
            TabPage page = GetTabPageByControlOwned(id);
            return page == null ? null : WorkspaceOf(page);
        }

        /// <summary>
        /// A search tab shows its query and how many items it found, e.g. "from:anna (12)".
        /// </summary>
        private void SetSearchTabCaption(UGWorkspace workspace, int value)
        {
            TabPage page = workspace.Parent as TabPage;
            if (page == null)
            {
                return;
            }
            InvokeIfRequired(new MethodInvoker(delegate { page.Text = string.Format("{0} ({1})", page.Tag, value); }));
        }

        /// <summary>
        /// Opens the destination pane (a live server was attached): the reverse of
        /// DisableDestinationTab, the splitter in the middle of the window.
        /// </summary>
        private void EnableDestinationTab()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                openESSeparator.Available = true;
                DestinationTabControl.DisplayDisabled = false;
                tabPageDestination.BackColor = SystemColors.Window;
                workspaceDestination.PreviewSplitter.BringToFront();
                workspaceDestination.InfoPanel.SendToBack();
                splitPanel.Invalidate();
                splitDBs.SplitterDistance = _controller.Settings.DbSplitterDistance > 0 ? _controller.Settings.DbSplitterDistance : splitDBs.Width / 2;
                serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
                cbShowConnectionItemList.Visible = true;
                cbShowConnectionItemList.Checked = true;
                ChangeShowConnectionButtonLocation(0);
                UGController.IsDestinationOpened = true;
                saveToES.Enabled = mAllowConnections.Checked;
                DestinationTabControl.Invalidate();
                CheckSeparatorVisibility();
            }));
        }

        /// <summary>
        /// With no live server attached the destination offers its connect dialog; with one, it
        /// shows its item list.
        /// </summary>
        private void ShowDestinationDialog()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                if (!UGController.IsDestinationOpened)
                {
                    mAttachToEs_Click(this, EventArgs.Empty);
                }
                else
                {
                    cbShowConnectionItemList.Checked = true;
                }
            }));
        }

        /// <summary>
        /// The list-button sits at the right end of the destination's tab strip, offset pixels
        /// further left.
        /// </summary>
        private void ChangeShowConnectionButtonLocation(int offset)
        {
            cbShowConnectionItemList.Left = DestinationTabControl.Right - cbShowConnectionItemList.Width - offset;
        }

        /// <summary>
        /// A live server was attached: it is kept (and saved for the recent connections), and the
        /// New connection menu gets an item that disconnects it.
        /// </summary>
        private void OnConnectedNotify(ConnectInfo cinfo)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                _controller.AddConnection(cinfo, ConnectForm.SavePassword);

                ToolStripMenuItemEx item = new ToolStripMenuItemEx();
                item.Text = cinfo.MenuItemText ?? cinfo.Host;
                item.Tag = cinfo;
                item.Click += delegate { DisconnectConnection(cinfo); };
                mNewConnection.DropDownItems.Insert(mNewConnection.DropDownItems.IndexOf(DisconnectAll), item);
                _disconnectItemsList.Add(item);

                LoadConnections();
                SaveAndFlushSettings();
            }));
        }

        /// <summary>
        /// Disconnects a live server: its menu item goes, and with the last one the destination
        /// pane closes.
        /// </summary>
        private void DisconnectConnection(ConnectInfo info)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                _controller.Disconnect(info);
                foreach (ToolStripItem item in new List<ToolStripItem>(_disconnectItemsList))
                {
                    if (item.Tag == info)
                    {
                        _disconnectItemsList.Remove(item);
                    }
                }
                RemoveConnectionMenuItem(info.MainSourceNode);
                _controller.Notify(UGCommand.ClearCtrl, workspaceDestination.Name);
                if (!UGController.IsDestinationOpened)
                {
                    DisableDestinationTab();
                }
                LoadConnections();
            }));
        }

        /// <summary>
        /// A saved connection in the recent list of its kind (Exchange or SQL Server), before the
        /// list's separator.
        /// </summary>
        private void LoadConnectionInfo(ConnectInfo cinfo)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                ToolStripMenuItemEx menu = cinfo.InjectionType == InjectionTypes.Sql ? mRecentSql : mRecentEs;
                ToolStripItem separator = cinfo.InjectionType == InjectionTypes.Sql ? mRecentSqlSeparator : mRecentEsSeparator;
                ToolStripMenuItem item = CreateConnectionMenuItem(cinfo);
                if (_controller.IsServerConnected(cinfo))
                {
                    DisableMenuItem(item);
                }
                menu.DropDownItems.Insert(menu.DropDownItems.IndexOf(separator), item);
            }));
        }

        /// <summary>
        /// A recent connection's item: its Connect item connects to it again, its Remove item
        /// forgets it.
        /// </summary>
        private ToolStripMenuItem CreateConnectionMenuItem(ConnectInfo info)
        {
            ToolStripMenuItemEx item = new ToolStripMenuItemEx();
            item.Text = string.IsNullOrEmpty(info.MenuItemText) ? info.Host : info.MenuItemText;
            item.Tag = info;

            ToolStripMenuItemEx connect = new ToolStripMenuItemEx();
            connect.Text = "Connect";
            connect.Click += delegate { _controller.Notify(UGCommand.ConnectToSavedConnection, info); };
            ToolStripMenuItemEx remove = new ToolStripMenuItemEx();
            remove.Text = "Remove";
            remove.Click += delegate { _controller.Notify(UGCommand.RemoveSavedConnection, info); };
            item.DropDownItems.AddRange(new ToolStripItem[] { connect, remove });
            return item;
        }

        /// <summary>
        /// Takes the saved connections out of a recent list; removeSaved forgets them as well.
        /// </summary>
        private void ClearConnectionMenu(ToolStripMenuItem menu, bool removeSaved)
        {
            ToolStripItem[] items = new ToolStripItem[menu.DropDownItems.Count];
            menu.DropDownItems.CopyTo(items, 0);
            foreach (ToolStripItem item in items)
            {
                ConnectInfo info = item.Tag as ConnectInfo;
                if (info == null)
                {
                    continue;
                }
                menu.DropDownItems.Remove(item);
                if (removeSaved)
                {
                    _controller.RemoveSavedConnection(info);
                }
            }
        }

        /// <summary>
        /// Fills the recent lists from the saved connections, the newest first.
        /// </summary>
        private void LoadConnections()
        {
            ClearConnectionMenu(mRecentEs, false);
            ClearConnectionMenu(mRecentSql, false);
            foreach (ConnectInfo info in _controller.Settings.Connections)
            {
                LoadConnectionInfo(info);
            }
            CheckSeparatorVisibility();
        }

        /// <summary>
        /// True when at least one saved connection has this injection type.
        /// </summary>
        private bool HasSavedConnections(InjectionTypes type)
        {
            return _controller.Settings.Connections.Exists(c => c.InjectionType == type);
        }

        /// <summary>
        /// After the entry is forgotten the controller recomputes the live server mode, which can
        /// hide the recent menu once the last entry of a kind is gone.
        /// </summary>
        private void RemoveSavedConnections(ConnectInfo cinfo)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                _controller.RemoveSavedConnection(cinfo);
                _controller.UpdateLiveServerMode();
                SaveAndFlushSettings();
            }));
        }

        /// <summary>
        /// A separator shows only between items: a recent list's before its Clear item when it
        /// has saved connections, the New connection menu's when a server is live.
        /// </summary>
        private void CheckSeparatorVisibility()
        {
            bool esSaved = HasSavedConnections(InjectionTypes.Exchange);
            bool sqlSaved = HasSavedConnections(InjectionTypes.Sql);
            mRecentEsSeparator.Available = esSaved;
            mRecentEsClear.Available = esSaved;
            mRecentSqlSeparator.Available = sqlSaved;
            mRecentSqlClear.Available = sqlSaved;
            mRecentConnectionsSeparator.Available = esSaved || sqlSaved;
            mRecentConnectionsClear.Available = esSaved || sqlSaved;

            bool live = false;
            foreach (ToolStripItem item in mNewConnection.DropDownItems)
            {
                live |= item.Tag is ConnectInfo;
            }
            openESSeparator.Available = live;
            DisconnectAll.Available = live;
        }

        /// <summary>
        /// Connected to the original mailbox's server for the standard injection: it can start
        /// when the open database has mailboxes.
        /// </summary>
        private void RequestMailboxes()
        {
            List<ulong> roots = _controller.Request(UGCommand.GetTreeRootIdList, null, ControlOwned.Main.ToString()) as List<ulong>;
            InvokeIfRequired(new MethodInvoker(delegate { standardSaveToES.Enabled = roots != null && roots.Count > 0; }));
        }

        /// <summary>
        /// What the server told about a mailbox; the standard injection offers the first one
        /// known as the original mailbox.
        /// </summary>
        private void AddMailboxInfo(string mailbox, string xmlText)
        {
            lock (_mailboxInfos)
            {
                _mailboxInfos[mailbox] = xmlText;
            }
            Log(LogType.Info, "Mailbox info: " + mailbox + " " + eswrapper.ESWrapper.GetGuidFromXml(xmlText));
        }

        /// <summary>
        /// The standard injection: items go back into their original mailbox, on the server
        /// last used for it.
        /// </summary>
        private void ShowStandardInjectionForm()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                string originalMailbox = string.Empty;
                lock (_mailboxInfos)
                {
                    foreach (string mailbox in _mailboxInfos.Keys)
                    {
                        originalMailbox = mailbox;
                        break;
                    }
                }
                ConnectEsForm form = new ConnectEsForm(_controller, Icon, originalMailbox, _controller.StandartInjectionHost ?? string.Empty);
                form.ShowDialog(this);
            }));
        }

        /// <summary>
        /// A help page: a link opens in the browser, a name of the product's help (App/Help/NAME)
        /// its page.
        /// </summary>
        private void ShowHelp(string helpName)
        {
            string url = helpName;
            string page;
            if (!helpName.Contains("://") && ProductManager.ReadResource("App/Help/" + helpName, out page))
            {
                url = page;
            }
            OpenLink(url);
        }

        /// <summary>
        /// The shell opens the URL, or a folder path as mOpenLogFolder_Click passes, with its
        /// default program. A failure is logged and also shown in the messages panel.
        /// </summary>
        private void OpenLink(string url)
        {
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception e)
            {
                Log(LogType.Error, "OpenLink " + url + ": " + e.Message);
                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, url + ": " + e.Message, ""));
            }
        }

        /// <summary>
        /// A link name with no resource only writes a warning to the log; the user sees nothing.
        /// </summary>
        private void OpenResourceLink(string name)
        {
            string url;
            if (ProductManager.ReadResource("App/Links/" + name, out url))
            {
                OpenLink(url);
            }
            else
            {
                Log(LogType.Warning, "No link App/Links/" + name);
            }
        }

        /// <summary>
        /// The Recent menu lists the recent database files, the one just opened checked; each
        /// opens its file again.
        /// </summary>
        private void ReloadRecentFiles(string fileName)
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                menuRecent.DropDownItems.Clear();
                foreach (string path in _controller.Settings.RecentFiles)
                {
                    string file = path;
                    ToolStripMenuItemEx item = new ToolStripMenuItemEx();
                    item.Text = file;
                    item.Checked = string.Equals(file, fileName, StringComparison.OrdinalIgnoreCase);
                    item.Click += delegate { _controller.OpenFile(file, false); };
                    menuRecent.DropDownItems.Add(item);
                }
                if (menuRecent.DropDownItems.Count == 0)
                {
                    menuRecent.DropDownItems.Add(menuRecentEmpty);
                }
            }));
        }

        private void EnableMenuItems(List<ToolStripItem> items, bool enable)
        {
            foreach (ToolStripItem item in items)
            {
                item.Enabled = enable;
            }
        }

        /// <summary>
        /// The product's edition hides what it doesn't offer: a menu item whose resource
        /// Options/Menu/NAME is "false".
        /// </summary>
        private void SetMenuItemsByProduct()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                string value;
                foreach (ToolStripMenuItem item in AllMenuItems(mainMenu1.Items))
                {
                    if (ProductManager.ReadResource("Options/Menu/" + item.Name, out value) && value == "false")
                    {
                        item.Available = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Stops what is under way: the processing lines go, the progress dialog closes and the
        /// controller is idle again.
        /// </summary>
        private void CancelCurrentOperation()
        {
            if (_controller.CurrentState == State.ST_NONE)
            {
                return;
            }
            _controller.Notify(UGCommand.DeleteProcessing, string.Empty);
            EnableProgressDialogNotify(false);
            _controller.SetState(State.ST_NONE);
        }

        /// <summary>
        /// The update form (a window of the updater) belongs to this window.
        /// </summary>
        public void SetUpdateFormOwner()
        {
            // Owned by the main window, the update form stays above it and is minimised with it.
            InvokeIfRequired(new MethodInvoker(delegate
            {
                Form form = UpdateForm();
                if (form != null)
                {
                    form.Owner = this;
                }
            }));
        }

        public void BringToFrontUpdateForm()
        {
            InvokeIfRequired(new MethodInvoker(delegate
            {
                Form form = UpdateForm();
                if (form != null)
                {
                    form.BringToFront();
                }
            }));
        }

        /// <summary>
        /// The update form is found among the application's open forms by its Name "UpdateForm";
        /// null when it is not open.
        /// </summary>
        private Form UpdateForm()
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form != this && form.Name == "UpdateForm")
                {
                    return form;
                }
            }
            return null;
        }

        #endregion

        #region Event handlers

        private void MainFrame_Load(object sender, EventArgs e)
        {
            // The Escape filter is installed first and taken out again in MainFrame_FormClosing.
            Application.AddMessageFilter(this);
            LoadSettings();
            ReloadRecentFiles(null);
            LoadConnections();
            // The window always starts with the destination pane closed; it opens when a live
            // server connects.
            DisableDestinationTab();
            // The file commands stay disabled until OpenFileNotify or a successful reader report
            // enables them.
            mCloseFile.Enabled = false;
            mReloadFile.Enabled = false;
            mReopenDatabaseLogs.Available = false;
            mSaveFile.Enabled = false;
            // Runs after the other menu setup so an item the edition does not offer is hidden even
            // if an earlier step made it available.
            SetMenuItemsByProduct();
            // No licence key can be entered here (the licensing library isn't in the tree): the
            // program runs unregistered, with the demo banner.
            demoBanner.Visible = true;
        }

        private void MainFrame_Shown(object sender, EventArgs e)
        {
            // The controller is told it is initialized only once the window is on screen.
            _controller.Notify(UGCommand.ControllerInitialized, null);
        }

        private void MainFrame_Activated(object sender, EventArgs e)
        {
            // Hotkeys work only while this window is the active one.
            _controller.Notify(UGCommand.EnableHotkeys, true);
        }

        private void MainFrame_Deactivate(object sender, EventArgs e)
        {
            _controller.Notify(UGCommand.EnableHotkeys, false);
        }

        /// <summary>
        /// While an operation runs the user confirms closing; the options are saved.
        /// </summary>
        private void MainFrame_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is confirmed; a close for any other reason, such as Windows
            // shutting down, goes ahead without asking even during an operation.
            if (_controller.CurrentState != State.ST_NONE && e.CloseReason == CloseReason.UserClosing
                && MessageBox.Show(this, "An operation is under way. Close anyway?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            // The filter is removed and the settings saved before the file is closed, so the
            // options are written even if closing the file fails.
            Application.RemoveMessageFilter(this);
            SaveAndFlushSettings();
            if (LastShownYesNoForm != null && !LastShownYesNoForm.IsDisposed)
            {
                LastShownYesNoForm.Close();
            }
            if (_controller.Client.IsConnected)
            {
                _controller.CloseFile(true);
            }
        }

        /// <summary>
        /// A closed destination pane keeps its width at the right; minimised, the progress dialog
        /// hides.
        /// </summary>
        private void MainFrame_Resize(object sender, EventArgs e)
        {
            // While minimised the progress dialog is hidden; it is not shown again here when the
            // window is restored.
            if (WindowState == FormWindowState.Minimized)
            {
                EnableProgressDialogNotify(false);
                return;
            }
            // A closed pane keeps its width at the right edge. The distance is changed only while
            // it stays above Panel1MinSize, which SplitContainer would reject: a 1000 pixel window
            // gives 760, while a 250 pixel one gives 10 and leaves the splitter where it was.
            if (!UGController.IsDestinationOpened && Size.Width - ClosedDestinationWidth > splitDBs.Panel1MinSize)
            {
                splitDBs.SplitterDistance = Size.Width - ClosedDestinationWidth;
                serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            }
        }

        private void MainTab_SelectedIndexChanged(object sender, EventArgs e)
        {
            UGWorkspace workspace = GetActivePageWorkspace();
            if (workspace != null)
            {
                // The workspace's ControlOwned value travels as its enum name, the form the
                // FocusTree case parses.
                _controller.Notify(UGCommand.FocusTree, null, workspace.ControlOwned.ToString());
            }
        }

        private void workspaceMain_SizeChanged(object sender, EventArgs e)
        {
            splitPanel.Invalidate();
        }

        private void splitDBs_SplitterMoving(object sender, SplitterCancelEventArgs e)
        {
            // e.SplitX is where the splitter would stand; the padding is added as in
            // SplitDBsSplitterDistance, so the service buttons follow the drag live.
            serviceButtons1.Notification(UGCommand.SplitterMoving, splitMessages.Panel1.Padding.Left + e.SplitX);
        }

        private void splitDBs_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // The final position is sent again after the drop, since it can differ from the last
            // value seen while moving.
            serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            ChangeShowConnectionButtonLocation(0);
        }

        private void splitDBs_SizeChanged(object sender, EventArgs e)
        {
            ChangeShowConnectionButtonLocation(0);
        }

        /// <summary>
        /// The splitter itself takes no focus: entering it hands the focus to the browse tree.
        /// </summary>
        private void splitDBs_Enter(object sender, EventArgs e)
        {
            UGWorkspace workspace = GetActivePageWorkspace();
            if (workspace != null && !workspace.TreeControl.IsSearchInTree)
            {
                workspace.TreeControl.NodeTree.Select();
            }
        }

        /// <summary>
        /// Dragging the splitter moves the focus to it; the control that had it gets it back on
        /// release.
        /// </summary>
        private void splitDBs_MouseDown(object sender, MouseEventArgs e)
        {
            // The control focused when the drag starts, looked up through the controller.
            _focusedControlBeforeSplitterMove = UGController.FocusedControl(this);
        }

        private void splitDBs_MouseUp(object sender, MouseEventArgs e)
        {
            // The focus is handed back only to a control other than the splitter itself; the field
            // is cleared in every case so a later release restores nothing stale.
            if (_focusedControlBeforeSplitterMove != null && _focusedControlBeforeSplitterMove != splitDBs)
            {
                _focusedControlBeforeSplitterMove.Focus();
            }
            _focusedControlBeforeSplitterMove = null;
        }

        private void splitPanel_LocationChanged(object sender, EventArgs e)
        {
            ChangeShowConnectionButtonLocation(0);
        }

        /// <summary>
        /// The strip between the panes shows a grip, three dots half way down.
        /// </summary>
        private void splitPanel_Paint(object sender, PaintEventArgs e)
        {
            // The three dots sit on the vertical middle: for a strip 9 by 60 pixels x is 3 and the
            // dots start at y 24, 29 and 34, each 3 by 3, a grip 13 pixels tall.
            int x = splitPanel.Width / 2 - 1;
            int y = splitPanel.Height / 2 - 6;
            for (int i = 0; i < 3; i++)
            {
                e.Graphics.FillRectangle(SystemBrushes.ControlDark, x, y + i * 5, 3, 3);
            }
        }

        /// <summary>
        /// A double click on the strip opens the destination (its connect dialog when none is
        /// attached) or closes it.
        /// </summary>
        private void splitPanel_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // With the destination open and its item list showing, a double click hides the list;
            // in every other case it goes through ShowDestinationDialog.
            if (UGController.IsDestinationOpened && cbShowConnectionItemList.Checked)
            {
                cbShowConnectionItemList.Checked = false;
            }
            else
            {
                ShowDestinationDialog();
            }
        }

        private void splitPanel_MouseDown(object sender, MouseEventArgs e)
        {
            _splitPanelMouseX = e.X;
        }

        /// <summary>
        /// Dragging the strip moves the splitter, while the destination is open.
        /// </summary>
        private void splitPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !UGController.IsDestinationOpened)
            {
                return;
            }
            // The new distance is the old one plus how far the mouse has moved from where it was
            // pressed: distance 500, pressed at 4, now at 10 gives 506.
            int distance = splitDBs.SplitterDistance + e.X - _splitPanelMouseX;
            // Both bounds are strict, so the splitter never reaches either panel's minimum size,
            // which SplitContainer would reject.
            if (distance > splitDBs.Panel1MinSize && distance < splitDBs.Width - splitDBs.Panel2MinSize)
            {
                splitDBs.SplitterDistance = distance;
                serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            }
        }

        /// <summary>
        /// The destination's item list shows beside its tree while the button is down.
        /// </summary>
        private void cbShowConnectionItemList_CheckedChanged(object sender, EventArgs e)
        {
            workspaceDestination.TreeSplitter.Panel2Collapsed = !cbShowConnectionItemList.Checked;
        }

        /// <summary>
        /// Opens an Exchange database file (.edb) for browsing.
        /// </summary>
        private void mOpenFile_Click(object sender, EventArgs e)
        {
            OpenFile.Filter = "Exchange databases (*.edb)|*.edb|All files (*.*)|*.*";
            OpenFile.CheckFileExists = true;
            // The file is opened with the flag false, the plain open; mReopenDatabaseLogs_Click
            // passes true for the same file.
            if (OpenFile.ShowDialog(this) == DialogResult.OK)
            {
                _controller.OpenFile(OpenFile.FileName, false);
            }
        }

        private void mReloadFile_Click(object sender, EventArgs e)
        {
            // Reloading does nothing until a file name is known.
            if (!string.IsNullOrEmpty(_controller.FileName))
            {
                _controller.OpenFile(_controller.FileName, false);
            }
        }

        /// <summary>
        /// Opens the database again with its transaction logs replayed.
        /// </summary>
        private void mReopenDatabaseLogs_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_controller.FileName))
            {
                _controller.OpenFile(_controller.FileName, true);
            }
        }

        private void mCloseFile_Click(object sender, EventArgs e)
        {
            // Closing also disables saving, reloading and the standard injection, and
            // InitializeStrings takes the file name out of the caption.
            _controller.CloseFile(true);
            mCloseFile.Enabled = false;
            mSaveFile.Enabled = false;
            EnableFileReload(false);
            standardSaveToES.Enabled = false;
            InitializeStrings();
        }

        private void mAttachToEs_Click(object sender, EventArgs e)
        {
            // A plain attach: the connect form starts with no mailbox.
            ConnectEsForm form = new ConnectEsForm(_controller, Icon, string.Empty);
            form.ShowDialog(this);
        }

        private void mAttachToO365_Click(object sender, EventArgs e)
        {
            ConnectO365Form form = new ConnectO365Form(_controller, Icon);
            form.ShowDialog(this);
        }

        private void mAttachToSqlServer_Click(object sender, EventArgs e)
        {
            ConnectSqlForm form = new ConnectSqlForm(_controller);
            form.ShowDialog(this);
        }

        /// <summary>
        /// Clears the saved connections of the list the Clear item belongs to (both kinds from
        /// the shared list while both are offered).
        /// </summary>
        private void mRecentConnectionsClear_Click(object sender, EventArgs e)
        {
            LiveServerMode mode = _controller.LiveServerMode;
            // The sender picks the kind: the Exchange Clear item clears Exchange, the SQL one SQL.
            // A copy of the Clear item (from a flat recent menu) or the shared one falls to the
            // mode: Exchange mode clears Exchange, Sql mode SQL, and All clears every saved
            // connection.
            if (sender == mRecentEsClear || (sender != mRecentSqlClear && mode == LiveServerMode.Exchange))
            {
                _controller.Settings.Connections.RemoveAll(c => c.InjectionType == InjectionTypes.Exchange);
            }
            else if (sender == mRecentSqlClear || mode == LiveServerMode.Sql)
            {
                _controller.Settings.Connections.RemoveAll(c => c.InjectionType == InjectionTypes.Sql);
            }
            else
            {
                _controller.Settings.Connections.Clear();
            }
            // The recent menus are rebuilt through the controller's live server mode, and the
            // settings saved without the removed connections.
            _controller.UpdateLiveServerMode();
            SaveAndFlushSettings();
        }

        private void DisconnectAll_Click(object sender, EventArgs e)
        {
            // Live servers are collected before any is disconnected, because DisconnectConnection
            // removes items from this same menu.
            List<ConnectInfo> connections = new List<ConnectInfo>();
            foreach (ToolStripItem item in mNewConnection.DropDownItems)
            {
                ConnectInfo info = item.Tag as ConnectInfo;
                if (info != null)
                {
                    connections.Add(info);
                }
            }
            foreach (ConnectInfo info in connections)
            {
                DisconnectConnection(info);
            }
        }

        /// <summary>
        /// Looks for Exchange databases under a folder; they are listed in the Recent menu.
        /// </summary>
        private void mSearchEDBs_Click(object sender, EventArgs e)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                int found = 0;
                Stack<string> folders = new Stack<string>();
                folders.Push(dialog.SelectedPath);
                // Folders are walked with an explicit stack, depth first, and every .edb file
                // found is added to the recent files. Directory.GetFiles with a three-letter
                // extension pattern also matches longer extensions that begin with it.
                while (folders.Count > 0)
                {
                    string folder = folders.Pop();
                    try
                    {
                        // An error reading a folder skips the rest of that folder, files and
                        // subfolders alike, and the walk goes on with the next one on the stack.
                        foreach (string file in System.IO.Directory.GetFiles(folder, "*.edb"))
                        {
                            _controller.AddRecentFile(file);
                            found++;
                        }
                        foreach (string sub in System.IO.Directory.GetDirectories(folder))
                        {
                            folders.Push(sub);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A folder that can't be read is passed over.
                        Log(LogType.Warning, "Search for EDBs: " + folder + " " + ex.Message);
                    }
                }
                // The count covers every file handed to AddRecentFile, and the message goes to the
                // messages panel.
                _controller.Notify(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Notify, string.Format("{0} Exchange database(s) found under {1}; they are in File > Recent.", found, dialog.SelectedPath), ""));
            }
        }

        /// <summary>
        /// Saves the items selected in the active workspace.
        /// </summary>
        private void mSaveFile_Click(object sender, EventArgs e)
        {
            UGWorkspace workspace = GetActivePageWorkspace();
            if (workspace != null)
            {
                // The active workspace is named by its enum name; with no workspace on the
                // selected tab nothing is sent.
                _controller.Notify(UGCommand.SaveItems, null, workspace.ControlOwned.ToString());
            }
        }

        private void standardSaveToES_Click(object sender, EventArgs e)
        {
            ShowStandardInjectionForm();
        }

        /// <summary>
        /// The items selected in the active workspace go into the attached live server.
        /// </summary>
        private void saveToES_Click(object sender, EventArgs e)
        {
            _controller.Notify(UGCommand.SaveItems, null, ControlOwned.Destination.ToString());
        }

        private void mCancelOperation_Click(object sender, EventArgs e)
        {
            CancelCurrentOperation();
        }

        private void mOpenLogFolder_Click(object sender, EventArgs e)
        {
            // CreateDirectory does nothing when the folder exists, so the folder opens even before
            // anything has been logged.
            System.IO.Directory.CreateDirectory(LordaRio.ServiceClasses.Logger.LogFolder);
            OpenLink(LordaRio.ServiceClasses.Logger.LogFolder);
        }

        /// <summary>
        /// Deletes the saved search indexes and the logs in the log folder, after the user
        /// confirms; a file in use stays.
        /// </summary>
        private void mRemoveLogAndTempDatabase_Click(object sender, EventArgs e)
        {
            string folder = LordaRio.ServiceClasses.Logger.LogFolder;
            // Nothing happens when the folder does not exist or the user does not answer Yes.
            if (!System.IO.Directory.Exists(folder)
                || MessageBox.Show(this, "Delete the saved search indexes and logs in " + folder + "?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }
            // Only the files directly in the log folder are deleted; subfolders and their contents
            // stay.
            foreach (string file in System.IO.Directory.GetFiles(folder))
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch (Exception ex)
                {
                    Log(LogType.Warning, "Not deleted: " + file + " " + ex.Message);
                }
            }
        }

        private void mExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void mShowMailboxMismatchWarning_Click(object sender, EventArgs e)
        {
            // The option is toggled by hand, passed on to the wrapper at once and saved, the
            // pattern the other option handlers below follow.
            mShowMailboxMismatchWarning.Checked = !mShowMailboxMismatchWarning.Checked;
            _controller.EsWrapper.SetIsThrowMailboxMismatchExceptionFlag(mShowMailboxMismatchWarning.Checked);
            SaveAndFlushSettings();
        }

        private void mShowRemoveFolderWarning_Click(object sender, EventArgs e)
        {
            mShowRemoveFolderWarning.Checked = !mShowRemoveFolderWarning.Checked;
            SaveAndFlushSettings();
        }

        private void mShowNotificationPanel_Click(object sender, EventArgs e)
        {
            mShowNotificationPanel.Checked = !mShowNotificationPanel.Checked;
            splitMessages.Panel2Collapsed = !mShowNotificationPanel.Checked;
            SaveAndFlushSettings();
        }

        private void mShowProgressDialog_Click(object sender, EventArgs e)
        {
            mShowProgressDialog.Checked = !mShowProgressDialog.Checked;
            // The dialog's hidden flag follows the option at once; EnableProgressDialogNotify also
            // checks the option before showing it.
            _progressDialog.IsHidden = !mShowProgressDialog.Checked;
            SaveAndFlushSettings();
        }

        /// <summary>
        /// Export into live Exchange: selected items can be saved into the attached server.
        /// </summary>
        private void mAllowConnections_Click(object sender, EventArgs e)
        {
            // This toggle is not saved: the option starts from the menu's designer state at each
            // start-up. Save to server also needs the destination to be open.
            mAllowConnections.Checked = !mAllowConnections.Checked;
            saveToES.Enabled = mAllowConnections.Checked && UGController.IsDestinationOpened;
        }

        private void mShowFilterPanel_Click(object sender, EventArgs e)
        {
            mShowFilterPanel.Checked = !mShowFilterPanel.Checked;
            SaveAndFlushSettings();
        }

        private void PSTUnicode_Click(object sender, EventArgs e)
        {
            // The handler sets no check itself; PSTUnicode and PSTAnsi are set in Notification's
            // PstEncodingChanged case. SaveAndFlushSettings reads PSTAnsi, so it saves whatever is
            // checked when it runs.
            _controller.Notify(UGCommand.PstEncodingChanged, UGController.PstEncodings.Unicode);
            SaveAndFlushSettings();
        }

        private void PSTAnsi_Click(object sender, EventArgs e)
        {
            _controller.Notify(UGCommand.PstEncodingChanged, UGController.PstEncodings.Ansi);
            SaveAndFlushSettings();
        }

        private void mShowOnlyNonDeleted_Click(object sender, EventArgs e)
        {
            // One of three choices; SaveAndFlushSettings stores the checked one as index 0, 1 or
            // 2.
            CheckOne(mShowOnlyNonDeleted, mShowOnlyNonDeleted, mShowOnlyDeleted, mShowBoth);
            SaveAndFlushSettings();
        }

        private void mShowOnlyDeleted_Click(object sender, EventArgs e)
        {
            CheckOne(mShowOnlyDeleted, mShowOnlyNonDeleted, mShowOnlyDeleted, mShowBoth);
            SaveAndFlushSettings();
        }

        private void mShowBoth_Click(object sender, EventArgs e)
        {
            CheckOne(mShowBoth, mShowOnlyNonDeleted, mShowOnlyDeleted, mShowBoth);
            SaveAndFlushSettings();
        }

        /// <summary>
        /// Times of the browsed items are shown in local time or GMT.
        /// </summary>
        private void mTimeLocal_Click(object sender, EventArgs e)
        {
            // The wrapper is told at once, with true meaning local time; LoadSettings does the
            // same with the saved value.
            CheckOne(mTimeLocal, mTimeLocal, mTimeGmt);
            _controller.EsWrapper.SetLocalTimeZone(true);
            SaveAndFlushSettings();
        }

        private void mTimeGmt_Click(object sender, EventArgs e)
        {
            CheckOne(mTimeGmt, mTimeLocal, mTimeGmt);
            _controller.EsWrapper.SetLocalTimeZone(false);
            SaveAndFlushSettings();
        }

        private void mRestorePrefixNo_Click(object sender, EventArgs e)
        {
            // One of four choices; SaveAndFlushSettings stores the checked one as index 0 to 3 in
            // this order.
            CheckOne(mRestorePrefixNo, mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth);
            SaveAndFlushSettings();
        }

        private void mRestorePrefixInjection_Click(object sender, EventArgs e)
        {
            CheckOne(mRestorePrefixInjection, mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth);
            SaveAndFlushSettings();
        }

        private void mRestorePrefixPst_Click(object sender, EventArgs e)
        {
            CheckOne(mRestorePrefixPst, mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth);
            SaveAndFlushSettings();
        }

        private void mRestorePrefixBoth_Click(object sender, EventArgs e)
        {
            CheckOne(mRestorePrefixBoth, mRestorePrefixNo, mRestorePrefixInjection, mRestorePrefixPst, mRestorePrefixBoth);
            SaveAndFlushSettings();
        }

        /// <summary>
        /// Automatic updates off, or updates installed without asking: one excludes the other.
        /// </summary>
        private void mDisableAutoUpdates_Click(object sender, EventArgs e)
        {
            mDisableAutoUpdates.Checked = !mDisableAutoUpdates.Checked;
            // Checking Disable automatic updates clears Update automatically; unchecking it leaves
            // the other option as it is.
            if (mDisableAutoUpdates.Checked)
            {
                mUpdateAutomatically.Checked = false;
            }
            SaveAndFlushSettings();
        }

        private void mUpdateAutomatically_Click(object sender, EventArgs e)
        {
            mUpdateAutomatically.Checked = !mUpdateAutomatically.Checked;
            // The mirror of the previous handler: checking Update automatically clears Disable
            // automatic updates.
            if (mUpdateAutomatically.Checked)
            {
                mDisableAutoUpdates.Checked = false;
            }
            SaveAndFlushSettings();
        }

        private void mCheckForUpdates_Click(object sender, EventArgs e)
        {
            // Opens the App/Links/Update resource; with no such resource only a warning is logged.
            OpenResourceLink("Update");
        }

        private void mHelpContents_Click(object sender, EventArgs e)
        {
            // StartPage has no "://", so it is looked up as App/Help/StartPage.
            ShowHelp("StartPage");
        }

        private void mHelpOrder_Click(object sender, EventArgs e)
        {
            OpenResourceLink("Order");
        }

        private void mHelpSupport_Click(object sender, EventArgs e)
        {
            OpenResourceLink("Support");
        }

        private void mHelpWebsite_Click(object sender, EventArgs e)
        {
            OpenResourceLink("Website");
        }

        /// <summary>
        /// The licence manager: no licence key can be had here, so it says the copy is
        /// unregistered and offers the order page.
        /// </summary>
        private void mHelpLM_Click(object sender, EventArgs e)
        {
            // Only Yes opens the order link; any other answer does nothing.
            if (MessageBox.Show(this, "This copy is not registered: no licence key is installed. Open the order page?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
            {
                OpenResourceLink("Order");
            }
        }

        private void mHelpAbout_Click(object sender, EventArgs e)
        {
            // The product name is the caption up to its first " - ", so the open file's name is
            // left out.
            MessageBox.Show(this, Text.Split(new[] { " - " }, StringSplitOptions.None)[0] + Environment.NewLine + "Version " + Application.ProductVersion, mHelpAbout.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion
    }
}
