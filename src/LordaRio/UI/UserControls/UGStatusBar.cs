namespace LordaRio.UI.UserControls
{
    using System;
    using System.Windows.Forms;

    using LordaRio.Resources;
    using LordaRio.ServiceClasses;
    using LordaRio.UI.Common;

    /// <summary>
    /// The main window's status bar: the current operation's text (and its details, for an
    /// extended status) and, while its length is known, how far it is.
    /// </summary>
    public class UGStatusBar : UGContainer
    {
        private readonly StatusStrip _strip;
        private readonly ToolStripStatusLabel _text;
        private readonly ToolStripProgressBar _progress;

        public UGStatusBar()
        {
            _text = new ToolStripStatusLabel { Name = "StatusText", Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
            _progress = new ToolStripProgressBar { Name = "StatusProgress", Visible = false };
            _strip = new StatusStrip { Dock = DockStyle.Fill, SizingGrip = false, BackColor = Colors.StatusBarBackColor };
            _strip.Items.AddRange(new ToolStripItem[] { _text, _progress });
            Controls.Add(_strip);
            ControlFiller();
        }

        public override void Notification(UGCommand command, object obj, string toElement = "")
        {
            try
            {
                switch (command)
                {
                    case UGCommand.SetStatus:
                    case UGCommand.SetStatusEx:
                        UGStatusInfo info = (UGStatusInfo)obj;
                        EmptyDel show = () => ShowStatus(info);
                        if (InvokeRequired)
                        {
                            BeginInvoke(show);
                        }
                        else
                        {
                            show();
                        }
                        break;
                    default:
                        base.Notification(command, obj, toElement);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Log(LogType.Error, "[UGStatusBar]Notification Error: " + command + " " + ex.Message + " " + ex.StackTrace);
            }
        }

        private void ShowStatus(UGStatusInfo info)
        {
            UGStatusInfoEx infoEx = info as UGStatusInfoEx;
            _text.Text = infoEx != null && !string.IsNullOrEmpty(infoEx.Details) ? info.Text + " " + infoEx.Details : info.Text;
            if (info.Total > 0)
            {
                _progress.Maximum = 1000;
                _progress.Value = (int)(Math.Min(info.Progress, info.Total) * 1000 / info.Total);
                _progress.Visible = true;
            }
            else
            {
                _progress.Visible = false;
            }
        }
    }
}
