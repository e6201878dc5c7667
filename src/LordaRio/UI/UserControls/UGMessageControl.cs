/*
 * Keeps a list of notification messages and renders it newest-first into an embedded view. The
 * view is either an HTML page built from an embedded template or a list of coloured entries.
 * Commands arrive through Notification. Adding routes through AddInjectionErrorMessage or
 * AddMessage, which timestamp the text, skip duplicates and call DrawMessages. Disabling commands
 * turn message types into Option in place and redraw. Links clicked inside the rendered messages
 * come back through the two navigating handlers into ExecuteCommand, which maps link text to
 * publisher commands.
 */
namespace LordaRio.UI.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;

    /// <summary>
    /// Messages output control.
    /// </summary>
    public class UGMessageControl : UGContainer
    {
        #region Fields
        /// <summary>
        /// Age limit in seconds for a shadowUpdList message to survive a clear request; a message
        /// added 3 seconds earlier is kept, one added 6 seconds earlier is cleared with the rest.
        /// </summary>
        private const int UpdateMessageShowTime = 5;
        /// <summary>
        /// HTML head read once in the constructor; DrawMessages prepends it to every page it
        /// writes.
        /// </summary>
        private readonly string _template;
        /// <summary>
        /// Messages in insertion order; rendering walks it backwards so the newest shows first, and
        /// disabled entries stay in the list with their type changed to Option rather than being
        /// removed.
        /// </summary>
        private readonly List<NotificationMessage> _messages = new List<NotificationMessage>();
        /// <summary>
        /// Gates the reopen-file tip shown on Err2000; ReOpenFile clears it and EnableReloadFile
        /// sets it from the command argument.
        /// </summary>
        private bool _showReopenTip = true;

        private System.ComponentModel.IContainer components;
        private MainMessageControl _mainMessageControl;
        private ContextMenuStrip ctxMenuBrowser;
        private ToolStripMenuItem mCopy;
        private PictureBox bCloseControl;
        private ToolTip closeToolTip;
        #endregion Fields

        /// <summary>
        /// Format mask with {0} for the error count and {1} for the error text; this default stays
        /// in use only until InitializeStrings replaces it from resources.
        /// </summary>
        private string _injectionErrorMask = "Count: {0}. {1}";

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="UGMessageControl"/> class.
        /// </summary>
        public UGMessageControl()
        {
            InitializeComponent();
            _mainMessageControl.VerticalPosition = 0;
            _mainMessageControl.ContextMenuStrip = ctxMenuBrowser;
            // The close button starts grey; the mouse enter and leave handlers swap it between the
            // black and grey crosses.
            bCloseControl.Image = Images.CrossGrey.ToBitmap();
            // The menu's Opening handler enables Copy only while text is selected in the view.
            ctxMenuBrowser.Opening += CtxMenuBrowserOnOpening;
            ContainerName = "UGMessageControl";
            ControlFiller();
            // Loading about:blank gives the view a document, which DrawMessages needs because it
            // returns early while Document is null; wbBrowser_Navigating lets this address through
            // without running a command.
            _mainMessageControl.Navigate("about:blank");

            _template = CommonUtils.ReadEmbedded("UiCommon.src.Template.htm");

            bCloseControl.Size = new Size(10, 10);
            // Pins the close button to the top right, leaving room for the vertical scroll bar
            // plus 4 pixels; for width 869, button width 10 and a scroll bar width of 17 it lands
            // at x = 838.
            bCloseControl.Location = new Point(Width - bCloseControl.Width - SystemInformation.VerticalScrollBarWidth - 4, 4);
            // Runs after the controls exist because it sets the close tooltip and replaces the
            // injection error mask.
            InitializeStrings();
        }
        #endregion Constructors

        #region Component Designer

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the context menu and tooltip created with it in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UGMessageControl));
            this._mainMessageControl = new MainMessageControl();
            this.ctxMenuBrowser = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.bCloseControl = new System.Windows.Forms.PictureBox();
            this.closeToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ctxMenuBrowser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bCloseControl)).BeginInit();
            this.SuspendLayout();
            // 
            // _mainMessageControl
            // 
            this._mainMessageControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._mainMessageControl.IsWebBrowserContextMenuEnabled = false;
            this._mainMessageControl.Location = new System.Drawing.Point(3, 0);
            this._mainMessageControl.MinimumSize = new System.Drawing.Size(20, 20);
            this._mainMessageControl.Name = "wbBrowser";
            this._mainMessageControl.Size = new System.Drawing.Size(866, 67);
            this._mainMessageControl.TabIndex = 0;
            this._mainMessageControl.NavigatingWb += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.wbBrowser_Navigating);
            this._mainMessageControl.NavigatingRtb += new NavigatingEventHandler(this.rtbBrowser_Navigating);
            // 
            // ctxMenuBrowser
            // 
            this.ctxMenuBrowser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mCopy});
            this.ctxMenuBrowser.Name = "contextMenuStrip1";
            this.ctxMenuBrowser.Size = new System.Drawing.Size(103, 26);
            // 
            // mCopy
            // 
            this.mCopy.Name = "mCopy";
            this.mCopy.Size = new System.Drawing.Size(102, 22);
            this.mCopy.Text = "Copy";
            this.mCopy.Click += new System.EventHandler(this.mCopy_Click);
            // 
            // bCloseControl
            // 
            this.bCloseControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.bCloseControl.Image = ((System.Drawing.Image)(resources.GetObject("bCloseControl.Image")));
            this.bCloseControl.Location = new System.Drawing.Point(841, 0);
            this.bCloseControl.Name = "bCloseControl";
            this.bCloseControl.Size = new System.Drawing.Size(10, 10);
            this.bCloseControl.TabIndex = 1;
            this.bCloseControl.TabStop = false;
            this.bCloseControl.Click += new System.EventHandler(this.bCloseControl_Click);
            this.bCloseControl.MouseEnter += new System.EventHandler(this.bCloseControl_MouseEnter);
            this.bCloseControl.MouseLeave += new System.EventHandler(this.bCloseControl_MouseLeave);
            // 
            // UGMessageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.bCloseControl);
            this.Controls.Add(this._mainMessageControl);
            this.DoubleBuffered = true;
            this.Name = "UGMessageControl";
            this.Padding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.Size = new System.Drawing.Size(869, 67);
            this.ctxMenuBrowser.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.bCloseControl)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Component Designer

        #region Methods

        /// <summary>
        /// Prefixes every entry with the control tag so its log lines can be told apart.
        /// </summary>
        private void Log(LogType type, string text)
        {
            Logger.Log(type, string.Format("[UGMessageControl]{0}", text));
        }

        private void InitializeStrings()
        {
            closeToolTip.SetToolTip(bCloseControl, ProductManager.ReadResource("App/Strings/UGMessageControl/CloseToolTip"));
            _injectionErrorMask = ProductManager.ReadResource("App/Strings/UGMessageControl/ErrorsCountMask");
        }

        /// <summary>
        /// On size changed.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            try
            {
                // Repeats the constructor's placement after each resize; if this throws, the
                // exception is logged and base.OnSizeChanged is skipped.
                bCloseControl.Location = new Point(Width - bCloseControl.Width - SystemInformation.VerticalScrollBarWidth - 4, 4);
                base.OnSizeChanged(e);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "OnSizeChanged Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CtxMenuBrowserOnOpening(object sender, CancelEventArgs e)
        {
            try
            {
                var menu = (ContextMenuStrip)sender;
                // One selection check sets every item in the menu enabled or disabled together.
                var enabled = HasSelectedText(menu.SourceControl);
                foreach (ToolStripMenuItem item in menu.Items)
                {
                    item.Enabled = enabled;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "CtxMenuBrowserOnOpening Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private bool HasSelectedText(Control sourceControl)
        {
            string selectedText = string.Empty;
            // Only a UGWebBrowser source can report a selection; any other control or null gives
            // false, which greys out Copy.
            var browser = sourceControl as UGWebBrowser;
            if (browser != null)
            {
                selectedText = browser.GetSelectedBrowserText();
            }

            return !string.IsNullOrEmpty(selectedText);
        }

        private void ClearCtrl()
        {
            // Empties only the rendered view; callers clear _messages separately.
            _mainMessageControl.DocumentText = "";
        }

        /// <summary>
        /// Notification signal.
        /// </summary>
        /// <param name="command">The UGCommand.</param>
        /// <param name="obj">The command parameter.</param>
        /// <param name="toElement">The control name for search the notified control.</param>
        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // Commands not handled here go to the base container, and an exception in any
                // branch is logged with the command name and swallowed.
                switch (command)
                {
                    case UGCommand.SetPublisher:
                        // The publisher is handed to the base only once; later SetPublisher
                        // commands are ignored.
                        if (mPublisher == null)
                        {
                            base.Notification(command, obj, "");
                        }
                        break;
                    case UGCommand.ClearCtrl:
                    case UGCommand.DeleteProcessing:
                        // obj must be the target container name as a string; null or empty targets
                        // every container, otherwise only "UGMessageControl" matches.
                        string control = (string)obj;
                        if (string.IsNullOrEmpty(control) || string.Equals(control, ContainerName))
                        {
                            if (!_mainMessageControl.IsDisposed)
                            {
                                var clearInvoker = new EmptyDel(() =>
                                {
                                    // A shadowUpdList message younger than UpdateMessageShowTime
                                    // survives: the list is cut down to that one message and
                                    // redrawn instead of emptied.
                                    var updateMessage = CheckUpdateMessage();
                                    if (updateMessage != null)
                                    {
                                        _messages.Clear();
                                        ReAddMessage(updateMessage);
                                        return;
                                    }

                                    ClearCtrl();
                                    _messages.Clear();
                                });

                                // BeginInvoke queues the clear without waiting, whereas AddMessage
                                // and DrawMessages block the caller with Invoke.
                                if (InvokeRequired)
                                {
                                    BeginInvoke(clearInvoker);
                                }
                                else
                                {
                                    clearInvoker.Invoke();
                                }
                            }
                        }

                        break;
                    case UGCommand.AddMessage:
                        var msg = (NotificationMessage)obj;
                        // Messages carrying an InjectionError get the count mask and may update an
                        // existing entry instead of adding a new one.
                        if (msg.InjectionError != null)
                        {
                            AddInjectionErrorMessage(msg);
                        }
                        else
                        {
                            AddMessage(msg);
                        }

                        break;
                    case UGCommand.DspchNotifyGot:
                        var notify = (AsyncClient.DataTypes.Full.Notify)obj;
                        if (notify.Code == AsyncClient.DataTypes.Enums.NotifyCode.Err2003)
                        {
                            // Literal backslash-n sequences in resource texts are stripped before
                            // display.
                            Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Error, Messages.NoMoreMemoryText.Replace("\\n", ""), ""), "");
                        }
                        else
                        {
                            if (notify.Code == AsyncClient.DataTypes.Enums.NotifyCode.Err2005)
                            {
                                // The connection-break text depends on UGController.IsEdbOpened.
                                string text = UGController.IsEdbOpened ?
                                                    Messages.ConnectionBreakText :
                                                    ProductManager.ReadResource("App/Strings/CommandLine/Testing/ConnectionBreakFile");
                                Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ConnectionBreak, NotificationMessage.MessageTypes.Error, text.Replace("\\n", ""), "", true, true), "");
                            }

                            // The reopen tip appears only when the product can reload the file and
                            // the user has not already reopened it.
                            if (notify.Code == AsyncClient.DataTypes.Enums.NotifyCode.Err2000 && ProductManager.CanReloadFile && _showReopenTip)
                            {
                                Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageId.ReopenTip, NotificationMessage.MessageTypes.Notify, Messages.ReloadFileTip, "", true, true), "");
                            }

                            if (notify.Code == AsyncClient.DataTypes.Enums.NotifyCode.EseSuccess)
                            {
                                // A success notification greys out every message whose id is
                                // Error, so it renders as an Option entry.
                                DisableMessage(NotificationMessage.MessageId.Error);
                            }
                        }

                        break;
                    case UGCommand.ReOpenFile:
                        // After a reopen, the tip is suppressed and the publisher is told to
                        // disable file reloading.
                        _showReopenTip = false;
                        mPublisher.Notify(UGCommand.EnableReloadFile, false);
                        break;
                    case UGCommand.EnableReloadFile:
                        // obj must be a boxed bool; any other type throws here, and the exception
                        // is caught and logged.
                        var isShow = (bool)obj;
                        _showReopenTip = isShow;
                        break;
                    case UGCommand.DisableErrorMessages:
                        // Only Error-typed messages are demoted; Notify and Warning entries keep
                        // their colours.
                        foreach (var message in _messages)
                        {
                            if (message.Type == NotificationMessage.MessageTypes.Error)
                            {
                                message.Type = NotificationMessage.MessageTypes.Option;
                            }
                        }

                        DrawMessages();
                        break;
                    case UGCommand.DisableMessage:
                        var messageId = (NotificationMessage.MessageId)obj;
                        DisableMessage(messageId);
                        break;
                    case UGCommand.DisableAllMessages:
                        DisableAllMessages();
                        break;
                    default:
                        base.Notification(command, obj, "");
                        break;
                }
           }
            catch (Exception ex)
            {
                Log(LogType.Error, "Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Query the command.
        /// </summary>
        /// <param name="command">The UGCommand.</param>
        /// <param name="obj">The command parameter.</param>
        /// <param name="toElement">The control name for search the notified control.</param>
        /// <returns>Returns command parameter or null.</returns>
        public override object Query(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                // A non-empty toElement that names a different owner gets null; the switch has
                // only a default branch, so every query returns null.
                if (!string.IsNullOrEmpty(toElement))
                {
                    if (ControlOwned.ToString() != toElement)
                    {
                        return null;
                    }
                }

                switch (command)
                {
                    default:
                        return null;
                }
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "Query Error: " + command + " " + ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        private void DisableAllMessages()
        {
            // Demotes every message to Option, whatever its type, then redraws once.
            foreach (var message in _messages)
            {
                message.Type = NotificationMessage.MessageTypes.Option;
            }

            DrawMessages();
        }

        /// <summary>
        /// Add injection error message.
        /// </summary>
        /// <param name="msg">The message.</param>
        public void AddInjectionErrorMessage(NotificationMessage msg)
        {
            var injectionError = msg.InjectionError;
            // Refresh updates the newest entry with the same injection id in place, so it keeps
            // its list position and AddTime.
            if (msg.InjectionError.Refresh)
            {
                var message = GetInjectionErrorMessage(injectionError.Id);
                // Combines the new count with the stored entry's text; with count 3 and text "X"
                // the default mask gives "Count: 3. X", which is then prefixed and re-stamped with
                // the current time.
                message.Message = msg.AddPrefix(string.Format(_injectionErrorMask, injectionError.Count, message.InjectionError.Message));
                message.Message = FormMessage(message.Message);
                DrawMessages();
            }
            else
            {
                // For a new entry, only the mask and prefix are applied here; AddMessage adds the
                // timestamp.
                msg.Message = string.Format(_injectionErrorMask, injectionError.Count, injectionError.Message);
                msg.Message = msg.AddPrefix(msg.Message);
                AddMessage(msg);
            }
        }

        /// <summary>
        /// Add message.
        /// </summary>
        /// <param name="msg">The message.</param>
        public void AddMessage(NotificationMessage msg)
        {
            // Re-enters synchronously on the UI thread, so list changes and redraws from this path
            // happen only there.
            if (InvokeRequired)
            {
                Invoke(new EmptyDel(() => AddMessage(msg)));
                return;
            }

            // Skips the new message if an active (non-Option) entry shares its non-zero ID, unless
            // the new message allows duplicates; demoted entries never block a re-add.
            foreach (var message in _messages)
            {
                if (message.ID == msg.ID &&
                    msg.ID != 0 &&
                    message.Type != NotificationMessage.MessageTypes.Option && !msg.AllowDuplicates)
                {
                    return;
                }
            }

            msg.Message = FormMessage(msg.Message);
            // An Error message asks the publisher to show the notification panel.
            if ((mPublisher != null) && (msg.Type == NotificationMessage.MessageTypes.Error))
            {
                mPublisher.Notify(UGCommand.ShowNotificationPanel, null);
            }

            // CheckUpdateMessage measures a message's age from this stamp.
            msg.AddTime = DateTime.Now;
            _messages.Add(msg);
            DrawMessages();
        }

        private string FormMessage(string msg)
        {
            // Prefixes the text with the current date and time in brackets, formatted for the
            // current culture.
            return string.Format(CultureInfo.CurrentCulture, "[{0}] {1}", DateTime.Now, msg);
        }

        private NotificationMessage GetInjectionErrorMessage(int id)
        {
            // Searches from the newest entry, so the latest match for the id wins; it returns null
            // when none matches.
            for (var i = _messages.Count - 1; i >= 0; i--)
            {
                var item = _messages[i];
                if (item.InjectionError != null && item.InjectionError.Id == id)
                {
                    return item;
                }
            }

            return null;
        }

        private void ReAddMessage(NotificationMessage msg)
        {
            // Unlike AddMessage, this path does no duplicate check and no re-stamping, so AddTime
            // keeps counting from the original add.
            if ((mPublisher != null) && (msg.Type == NotificationMessage.MessageTypes.Error))
            {
                mPublisher.Notify(UGCommand.ShowNotificationPanel, null);
            }

            _messages.Add(msg);
            DrawMessages();
        }

        /// <summary>
        /// Renders the whole list again on each call. Normal systems write an HTML page built from
        /// the embedded template; where no browser renders (Server Core, Mono) a list of coloured entries is passed instead.
        /// </summary>
        private void DrawMessages()
        {
            // The whole list is rendered from scratch on each call, so disabling or updating one
            // entry costs a full redraw.
            var invoker = new EmptyDel(() =>
            {
                if (MainMessageControl.IsBrowserView)
                {
                    // Don't remove, there is the dispose control exception
                    if (_mainMessageControl.Document == null)
                    {
                        return;
                    }

                    var backColor = Colors.MessagesBackColor;
                    string htmlColor = Utils.GetHexColor(backColor);
                    // Message text is inserted as raw HTML. Its braces are doubled because the
                    // joined string becomes a format string in which only {0}, the background
                    // colour, is filled; "a{b}" becomes "a{{b}}" and Format writes back "a{b}".
                    var stringToWrite = _template + string.Format("<body bgcolor=\"{0}\"><div class=\"messages\">" + GetMessages().Replace("{", "{{").Replace("}", "}}") + "</div></body></html>", htmlColor);
                    _mainMessageControl.OpenNew(stringToWrite);
                }
                else
                {
                    var msgs = GetMessagesList();
                    _mainMessageControl.OpenNew(msgs);
                }
            });

            // Invoke blocks the caller until the redraw finishes on the UI thread.
            if (InvokeRequired)
            {
                Invoke(invoker);
            }
            else
            {
                invoker.Invoke();
            }
        }

        private string GetMessages()
        {
            if (_messages.Count == 0)
            {
                return string.Empty;
            }

            string messages = "";
            // Each entry is wrapped in a div whose class is the enum name of its type, so the
            // template's styles can colour it by type.
            for (var i = _messages.Count - 1; i >= 0; i--)
            {
                var item = _messages[i];
                messages = messages + "<div class=" + Enum.GetName(typeof(NotificationMessage.MessageTypes), item.Type) + ">" +
                           item.Message + "</div>";
            }

            return messages;
        }

        private List<TextBoxMessage> GetMessagesList()
        {
            var messages = new List<TextBoxMessage>();
            if (_messages.Count == 0)
            {
                return messages;
            }

            // Uses the same newest-first order as the HTML path; a type not matched below keeps
            // the window text colour.
            for (var i = _messages.Count - 1; i >= 0; i--)
            {
                var item = _messages[i];
                Color color = SystemColors.WindowText;
                if (item.Type == NotificationMessage.MessageTypes.Notify)
                {
                    color = Color.Green;
                }
                else if (item.Type == NotificationMessage.MessageTypes.Error)
                {
                    color = Color.Red;
                }
                else if (item.Type == NotificationMessage.MessageTypes.Warning)
                {
                    color = Color.Coral;
                }
                else if (item.Type == NotificationMessage.MessageTypes.Option)
                {
                    color = Color.DimGray;
                }

                var msg = new TextBoxMessage { Color = color, Message = item.Message, Type = item.Type };
                messages.Add(msg);
            }

            return messages;
        }

        private void wbBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                // about:blank is allowed through; any other address is a command link, whose
                // quotes are stripped and which is run by ExecuteCommand before the navigation is
                // cancelled so the view stays in place.
                if (e.Url.Scheme == "about" && e.Url.LocalPath == "blank")
                {
                    Log(LogType.FileAndConsole, "Navigating " + e.Url.AbsolutePath + " " + e.Url.Scheme + " " + e.Url.LocalPath);
                    return;
                }

                Log(LogType.FileAndConsole, "Navigating " + e.Url.AbsolutePath);
                string cmd = e.Url.AbsolutePath.Replace("\"", "");

                Log(LogType.FileAndConsole, "wbBrowser_Navigating " + cmd);
                ExecuteCommand(cmd);
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "wbBrowser_Navigating Error: " + ex.Message + " " + ex.StackTrace);
            }
        }
        
        private void rtbBrowser_Navigating(object sender, NavigatingEventArgs cmd)
        {
            try
            {
                // The non-browser view hands over the link text directly, with no quote stripping
                // or cancellation.
                ExecuteCommand(cmd.Link);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "rtbBrowser_Navigating Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ExecuteCommand(string cmd)
        {
            // Matching is by substring, and only the first test that matches runs; a link
            // containing both "support" and "reloadfile" runs only the reload, and a link matching
            // nothing does nothing.
            if (cmd.Contains("reloadfile"))
            {
                mPublisher.Notify(UGCommand.ReloadFile, new ReloadFileArgs(mPublisher.FileName, false, ""));
                return;
            }

	        if (cmd.Contains("support"))
            {
                var url = ProductManager.SupportUrl;
                // Opens the support address with the shell's default handler.
                Process.Start(url);
                return;
            }

            if (cmd.Contains("InjectionManual"))
            {
                string url = ProductManager.ReadResource("App/Help/InjectionStartPage");
                mPublisher.Notify(UGCommand.ShowHelp, url);
                return;
            }

            if (cmd.Contains("InjectionMatchesHelpPage"))
            {
                string url = ProductManager.ReadResource("App/Help/InjectionMatchesHelpPage");
                mPublisher.Notify(UGCommand.ShowHelp, url);
                return;
            }

            if (cmd.Contains("exportfailedinjectionitems"))
            {
                mPublisher.Notify(UGCommand.SaveItems, mPublisher.FailedIdList);
                return;
            }

            if (cmd.Contains("cancelSearch"))
            {
                int searchId;
                // The id is read from the text after the first "cancelSearch". "cancelSearch42"
                // cancels search 42 and disables message id int.MinValue + 42, which is
                // -2147483606. Text that does not parse gives 0, and nothing is sent.
                int.TryParse(cmd.Substring(cmd.IndexOf("cancelSearch") + "cancelSearch".Length), out searchId);
                if (searchId > 0)
                {
                    mPublisher.Notify(UGCommand.CancelRealTimeSearch, searchId);
                    mPublisher.Notify(UGCommand.DisableMessage, int.MinValue + searchId);
                }
            }
        }

        private void DisableMessage(NotificationMessage.MessageId messageId)
        {
            // Demotes every entry with that id, not just the first one, then redraws.
            foreach (var message in _messages)
            {
                if (message.ID == messageId)
                {
                    message.Type = NotificationMessage.MessageTypes.Option;
                }
            }

            DrawMessages();
        }

        private void mCopy_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileAndConsole, "CopyText");
                CopyText();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "mCopy_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void CopyText()
        {
            // The selection is read from the view; an empty selection copies nothing, and
            // clipboard failures are ignored.
            string toCopy = _mainMessageControl.GetSelectedBrowserText();
            if (!string.IsNullOrEmpty(toCopy))
            {
                try
                {
                    Clipboard.SetText(toCopy);
                }
                catch
                {
                }
            }
        }

        private void bCloseControl_Click(object sender, EventArgs e)
        {
            try
            {
                Log(LogType.FileAndConsole, "Close");
                // Closing only asks the publisher to hide the panel; the message list is left
                // intact.
                mPublisher.Notify(UGCommand.EnableNotificationPanel, false);
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "bCloseControl_Click Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bCloseControl_MouseEnter(object sender, EventArgs e)
        {
            try
            {
                // Hover shows the black cross; leaving restores the grey one.
                bCloseControl.Image = Images.CrossBlack.ToBitmap();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "bCloseControl_MouseEnter Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void bCloseControl_MouseLeave(object sender, EventArgs e)
        {
            try
            {
                bCloseControl.Image = Images.CrossGrey.ToBitmap();
            }
            catch (Exception ex)
            {
                Log(LogType.Error, "bCloseControl_MouseLeave Error: " + ex.Message + " " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows EDB export tip message.
        /// </summary>
        public void ShowExportTipMsg()
        {
            // The tip goes through the normal AddMessage path as a Notify message, so it gets a
            // timestamp and the duplicate check.
            var msg = ProductManager.ReadResource("App/Strings/ESStrings/ExportTip");

            // add export tip message
            Notification(UGCommand.AddMessage, new NotificationMessage(NotificationMessage.MessageTypes.Notify, msg, ""));
        }

        private NotificationMessage CheckUpdateMessage()
        {
            try
            {
                // Returns the first shadowUpdList entry still within UpdateMessageShowTime; any
                // exception yields null, so the caller goes on with a full clear.
                foreach (var m in _messages)
                {
                    if (m.ID == NotificationMessage.MessageId.shadowUpdList)
                    {
                        var seconds = (DateTime.Now - m.AddTime).TotalSeconds;
                        if (seconds <= UpdateMessageShowTime)
                        {
                            return m;
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return null;
        }
        #endregion Methods
    }
}
