/*
 * Shows the fixed GFS backup-scheme view for a cloud destination. The long constructor chains to
 * the plain one, then shows the destination name on one line, takes the container or bucket label
 * from the basic cloud view's shared strings, and sets the server picture.
 */
using System.Drawing;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.Controls;

namespace WelmeVio.BA.CloudCity.Controls
{
        public class ViewCloudGFS : ViewFixedGFS
        {
                /// <summary>
                /// Unlike the basic cloud view, this constructor makes no localization call of its
                /// own.
                /// </summary>
                public ViewCloudGFS(string backupFileExtension) : base(backupFileExtension)
                {
                }

                public ViewCloudGFS(string backupFileExtension, Image destinationImage, DestinationType destinationType, string destinationName)
                        : this(backupFileExtension)
                {
                        lblServer.Text = destinationName.Replace("\n", " ");
                        if (destinationType == DestinationType.Cloud_Azure)
                        {
                                lblBackupDirectory.Text = ViewCloudBasic.lsContainer;
                        }
                        else
                        {
                                lblBackupDirectory.Text = ViewCloudBasic.lsBucket;
                        }
                        picServer1.Image = destinationImage;
                }
        }
}
