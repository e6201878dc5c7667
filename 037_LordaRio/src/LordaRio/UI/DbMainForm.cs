using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;

using AsyncClient.DataTypes.Full;
using LordaRio.Resources;
using LordaRio.ServiceClasses;
using LordaRio.ServiceClasses.Utils;
using LordaRio.UI.UserControls;
using LordaRio.UI.UserForms;
using LordaRio.UI.Controls;

using UiCommon;
using UiCommon.src;
using UiCommon.Helpers;

using Action = LordaRio.ServiceClasses.Action;
using UGStatusInfo = LordaRio.ServiceClasses.UGStatusInfo;
using LordaRio.UI.Common;

namespace LordaRio.UI
{
    public partial class DbMainForm : Form, IContainer, IMessageFilter, IAutoUpdateMainForm
    {
        /// <summary>
        /// Dispatches a controller command to the form. A command with no case here is ignored. Any
        /// exception thrown by a handler is caught and logged with the command name and stack
        /// trace, so one failing notification never propagates back to the controller.
        /// </summary>
        public void Notification(UGCommand command,
                                 object obj,
                                 string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.ControllerInitialized:
                        InvokeIfRequired(new MethodInvoker(delegate { _controller.UpdateLiveServerMode(); }));
                        break;

                    case UGCommand.SetSplitterInfo:
                        {
                            // An empty target applies to all splitters. A named target other than
                            // "Main" or "Destination" belongs to another form and is ignored here.
                            if (!string.IsNullOrEmpty(toElement) &&
                                (toElement != "Main" && toElement != "Destination"))
                            {
                                break;
                            }

                            SplitterInfo splitterInfo = obj as SplitterInfo;
                            InvokeIfRequired(new MethodInvoker(delegate { SetSplitterInfoNotify(splitterInfo); }));
                        }
                        break;

                    case UGCommand.ReOpenFile:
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
                            bool enable = (bool)obj;
                            EnableFileReload(enable);
                        }
                        break;

                    case UGCommand.SetStatus:
                    case UGCommand.SetStatusProgressDialog:
                        {
                            UGStatusInfo info = (UGStatusInfo)obj;
                            SetStatusNotify(info);
                        }
                        break;

                    case UGCommand.ReInitProgress:
                        {
                            // The progress dialog follows the menu toggle each time progress is
                            // reinitialised.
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
                            InvokeIfRequired(new MethodInvoker(delegate
                            {
                                mShowNotificationPanel.Checked = enable;
                                splitMessages.Panel2Collapsed = !enable;
                            }));
                        }
                        break;

                    case UGCommand.ShowNotificationPanel:
                        {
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
                        _progressDialog.SetInitializingStatus();
                        break;


                    case UGCommand.EnableHotkeys:
                        {
                            bool enable = (bool)obj;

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
                                // The form itself and controls outside this form are never made
                                // active. A hidden or disabled control is skipped as well, because
                                // it cannot take focus.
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
                                LordaRio.ServiceClasses.Logger.Log(LogType.Error, "SetActiveControl failed. " + e.Message);
                            }
                        }
                        break;

                    case UGCommand.PstEncodingChanged:
                        {
                            UGController.PstEncodings encoding = (UGController.PstEncodings)obj;

                            bool bUnicode = encoding == UGController.PstEncodings.Unicode;

                            PSTUnicode.Checked = bUnicode;
                            // The two encoding checks are kept mutually exclusive. Any encoding
                            // other than Unicode shows as ANSI.
                            PSTAnsi.Checked = !PSTUnicode.Checked;
                        }
                        break;

                    case UGCommand.AddSearchTab:
                        {
                            NotifyArgs data = (NotifyArgs)obj;
                            int id = data.WorkspaceId;
                            FindQuery query = (FindQuery)data.Data;

                            AddSearchTab(id, query);
                        }
                        break;

                    case UGCommand.SelectTab:
                        {
                            int num = (int)obj;

                            SelectTab(num);
                        }
                        break;

                    case UGCommand.EnableDestinationTab:
                        {
                            EnableDestinationTab();
                        }
                        break;

                    case UGCommand.ShowTreeDialog:
                        {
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
                            ConnectInfo cinfo = (ConnectInfo)obj;

                            // A saved connection of any type other than Exchange or Sql opens no
                            // dialog.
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
                            AddMailboxInfo(mbServerInfoXml.Mailbox, mbServerInfoXml.XmlText);
                        }
                        break;

                    case UGCommand.EnableExportMode:
                        {
                            bool state = (bool)obj;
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
                            MethodInvoker mi = new MethodInvoker(delegate
                            {
                                State state = (State)obj;
                                // Disconnect items stay enabled except while saving during an
                                // injection.
                                EnableMenuItems(_disconnectItemsList, state != State.ST_SAVING ||
                                    !_controller.IsInjection);
                                // Closing is allowed only when idle and the client is still
                                // connected.
                                if (state == State.ST_NONE && _controller.Client.IsConnected)
                                {
                                    mCloseFile.Enabled = true;
                                }
                                else
                                {
                                    mCloseFile.Enabled = false;
                                }
                                mHelpLM.Enabled = state == State.ST_NONE;
                                mRemoveLogAndTempDatabase.Enabled = state == State.ST_NONE;
                            });

                            InvokeIfRequired(mi);
                        }
                        break;

                    case UGCommand.CurrentDllChanged:
                        {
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
                            // toElement carries the numeric tab id as a string. A non-numeric
                            // value throws, and the outer catch logs it.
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
                            // Updates the found-count caption only when a workspace with this id
                            // still exists. A closed search tab is skipped.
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

                            List<ConnectInfo> connectionsToRemove = new List<ConnectInfo>();
                            // Every ConnectInfo-tagged item in the new-connection menu is checked
                            // against both the main source node and the server node. The matches
                            // are collected first and disconnected afterwards, because
                            // DisconnectConnection may remove menu items and would shift the
                            // indexes while iterating.
                            for (int i = 0; i < mNewConnection.DropDownItems.Count; i++)
                            {
                                if (mNewConnection.DropDownItems[i] is ToolStripMenuItem)
                                {
                                    ToolStripMenuItem menu = (ToolStripMenuItem)mNewConnection.DropDownItems[i];
                                    if (menu != null && menu.Tag != null && menu.Tag is ConnectInfo)
                                    {
                                        ConnectInfo info = (ConnectInfo)menu.Tag;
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
                        menuRecent.Enabled = (bool)obj;
                        break;

                    case UGCommand.SetLastShownYesNoForm:
                        LastShownYesNoForm = (UGYesNoForm)obj;
                        break;

                    case UGCommand.FocusTree:
                        {
                            // toElement must be the name of a ControlOwned member. Otherwise
                            // Enum.Parse throws, and the outer catch only logs it.
                            UGWorkspace workspace = GetWorkspace((int)Enum.Parse(typeof(ControlOwned), toElement));
                            // Focus is not moved to the tree while a search inside the tree is
                            // active.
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
                                    // The whole prompt is built inside the delegate, so the modal
                                    // form is created and shown on the UI thread whichever thread
                                    // raised the request.
                                    RequestPasswordForm form = new RequestPasswordForm(_controller, Icon) { StartPosition = FormStartPosition.CenterParent };

                                    // The "incorrect password" message shows only on a repeat
                                    // request for the same file, after a password was already
                                    // supplied. A first prompt for a file, or a prompt after the
                                    // password was cleared, shows the plain form.
                                    if (!string.IsNullOrEmpty(_controller.LastRequestedPasswordFileName) && _controller.LastRequestedPasswordFileName == _controller.FileName && !string.IsNullOrEmpty(_controller.PstPassword))
                                    {
                                        form.ShowIncorrectPasswordMsg();
                                    }

                                    DialogResult result = form.ShowDialog(this);
                                    if (result == DialogResult.OK)
                                    {
                                        _controller.PstPassword = form.Password;
                                        _controller.ReopenPasswordProtectionPstAfterClose = true;
                                        // Both branches close the file. The reopen flag decides
                                        // what follows: true reopens the PST with the new
                                        // password, false leaves it closed with the password
                                        // cleared.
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
                        _focusedControlBeforeShowSearchForm = UGController.FocusedControl(this);
                        break;

                    case UGCommand.SearchFormClosed:
                        {
                            if (_focusedControlBeforeShowSearchForm != null)
                            {
                                // The flag is raised only around the Focus call. Restoring focus
                                // to the saved control would otherwise be treated as a trigger to
                                // show the search form again. It is lowered right after.
                                _controller.Notify(UGCommand.SetPreventShowSearchFlag, true);

                                _focusedControlBeforeShowSearchForm.Focus();

                                _controller.Notify(UGCommand.SetPreventShowSearchFlag, false);


                                // Cleared so that a second SearchFormClosed does nothing until the
                                // focused control is saved again.
                                _focusedControlBeforeShowSearchForm = null;
                            }
                        }
                        break;

                    case UGCommand.SearchQueryChanged:
                        {
                            FindQuery query = (FindQuery)obj;

                            UGWorkspace workspace = GetActivePageWorkspace();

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
        /// Disables the item and hides every child of its drop-down. This is used for connections
        /// that are already live, so they cannot be reconnected from the recent list.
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
        /// Rebuilds the connection menus for the mode. Exchange and Sql mode each show only their
        /// own attach command and recent list, flattened into the Recent Connections menu. That
        /// menu is hidden when there is no saved connection of that type. All mode restores the
        /// nested Exchange and Sql submenus and reloads them.
        /// </summary>
        private void SetLiveServerMode(LiveServerMode mode)
        {
            switch (mode)
            {
                case LiveServerMode.All:
                    {
                        ClearConnectionMenu(mRecentEs, false);
                        ClearConnectionMenu(mRecentSql, false);
                        mAttachToEs.Available = true;
                        mAttachToSqlServer.Available = true;
                        mRecentEs.Available = true;
                        mRecentSql.Available = true;
                        mRecentConnections.Available = true;
                        // The shared submenus and the separator and clear items are put back in
                        // this fixed order. LoadConnections then fills them, and the separator
                        // visibility is checked last against the filled menus.
                        mRecentConnections.DropDownItems.Clear();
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

                    if (!HasSavedConnections(InjectionTypes.Exchange))
                    {
                        mRecentConnections.Available = false;
                    }
                    else
                    {
                        mRecentConnections.Available = true;
                    }

                    // The items are copied rather than moved. Adding an existing ToolStripItem to
                    // another collection removes it from mRecentEs, so mRecentEs keeps its own
                    // items for when All mode is restored. The array has one slot per source item,
                    // and every branch fills its slot.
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
                            // The clear entry is recognised by its string tag. Every other
                            // non-separator item is expected to carry a ConnectInfo tag, and any
                            // other tag fails the cast.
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
                                ConnectInfo info = (ConnectInfo)item.Tag;
                                ToolStripMenuItem connectionMenuItem = CreateConnectionMenuItem(info);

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

                    // These are copies, like the Exchange branch above, so mRecentSql keeps its
                    // own items.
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

        private void RemoveConnectionMenuItem(BaseId id)
        {
            // The search starts at index 2, so the first two drop-down entries are never removed.
            // Only a connection not loaded from file and matching the main source node is removed.
            // Only the first match goes; the loop returns straight after it, because removing
            // shifts the later indexes.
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
        /// Puts the destination pane back into its closed layout. The info panel goes to the front
        /// and the tree's second panel is collapsed. The splitter moves so the right side is 240
        /// pixels wide, for example 1000 − 240 = 760 on a 1000-pixel-wide form. The service buttons
        /// are told the new distance so they line up with it.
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
            splitDBs.SplitterDistance = Size.Width - 240;
            // Sent after the splitter distance is set, so the buttons receive the updated value.
            serviceButtons1.Notification(UGCommand.SplitterMoving, SplitDBsSplitterDistance);
            workspaceDestination.TreeSplitter.Panel2Collapsed = true;
            ChangeShowConnectionButtonLocation(0);
            cbShowConnectionItemList.Visible = false;
            UGController.IsDestinationOpened = false;
            DestinationTabControl.Invalidate();
            CheckSeparatorVisibility();
        }
    }
}
