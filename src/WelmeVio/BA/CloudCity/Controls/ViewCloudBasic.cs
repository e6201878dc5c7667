/*
 * Shows the fixed basic backup-scheme view for a cloud destination. The short constructor builds
 * and localizes the base view. The long one chains to it, then shows the destination name on one
 * line, labels the directory field "Container" for Azure or "Bucket" otherwise, and sets the
 * server picture.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using WelmeVio.BA.BackupDestinations;
using WelmeVio.Globalization;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSchemes.Fixed.Controls;

namespace WelmeVio.BA.CloudCity.Controls
{
        public class ViewCloudBasic : ViewFixedBasic
        {
                public ViewCloudBasic(string backupFileExtension)
                        : base(backupFileExtension)
                {
                        // This runs after the base constructor, so the inherited controls already
                        // exist when the view is localized.
                        LocalizedSettings.LocalizeControl(this, typeof(ViewCloudBasic));
                }

                public ViewCloudBasic(string backupFileExtension, Image destinationImage, DestinationType destinationType, string destinationName)
                        : this(backupFileExtension)
                {
                        // Line breaks in the name become spaces, so "My\nStore" shows as "My
                        // Store" in the single-line label.
                        lblServer.Text = destinationName.Replace("\n", " ");
                        // Every destination type other than Cloud_Azure gets the bucket label.
                        if (destinationType == DestinationType.Cloud_Azure)
                        {
                                lblBackupDirectory.Text = lsContainer;
                        }
                        else
                        {
                                lblBackupDirectory.Text = lsBucket;
                        }
                        picServer1.Image = destinationImage;
                }

                /// <summary>
                /// These are default label texts. They are static so that the GFS view reads the
                /// same localized strings.
                /// </summary>
                [LocalizedSetting]
                [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Localized setting")]
                internal static string lsContainer = "Container";

                [LocalizedSetting]
                [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Localized setting")]
                internal static string lsBucket = "Bucket";
        }
}
