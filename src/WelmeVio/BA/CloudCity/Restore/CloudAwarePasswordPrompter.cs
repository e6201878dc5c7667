/*
 * Prompts for and checks a backup encryption password during restore when no cloud destination is
 * set; otherwise it defers to the cloud prompter it derives from. The backup destination is read
 * through the attached catalogue, so the catalogue must be assigned before prompting. The
 * inherited current password is filled first and then tested, either by the catalogue itself or by
 * a destination that can test passwords. Each failed test re-prompts with a mismatch banner until
 * the password passes or the user cancels.
 */
using System;
using System.Windows.Forms;
using WelmeVio.BackupEncryption.Destination;
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Logging;
using WelmeVio.Restore.Passwords;
using WelmeVio.Software;
using WelmeVio.Windows.Forms.Components;

namespace WelmeVio.BA.CloudCity.Restore {
	public class CloudAwarePasswordPrompter : CloudPasswordPrompter, IPasswordPrompterCatalogueAware, IPasswordPrompterDestinationAware {
		[LocalizedSetting]
		private static string lsPasswordDidNotMatch = "Password doesn't match. Please type again.";

		[LocalizedSetting]
		private static string lsCannotVerifyPassword = "The encryption password could not be verified. The backup location may be inaccessible or the backup data may be missing.";

		static CloudAwarePasswordPrompter() {
			LocalizedSettings.Load( typeof( CloudAwarePasswordPrompter ) );
		}

		public CloudAwarePasswordPrompter() {

		}

		/// <summary>
		/// Derived from Catalogue, so it is null until a catalogue is attached; assigning it
		/// throws.
		/// </summary>
		public override IBackupDestinationForFileCatalogues BackupDestination {
			get { return Catalogue?.BackupDestination; }
			set { throw new InvalidOperationException( "unexpected" ); }
		}

		public FileCatalogue.FileCatalogue Catalogue { get; set; }

		public override bool PromptForPassword( CatalogueID key ) {
			if (CloudDestination != null) return base.PromptForPassword( key );
			// With no catalogue, or when neither the catalogue nor its destination can test
			// passwords, the password is accepted untested.
			if (!InitCurrentPassword()) return false;

			if (Catalogue != null) {
				if (Catalogue.CanTestEncryptionPassword) {
					while (!Catalogue.TestEncryptionPassword( currentPassword )) {
						if (!GetPassword( ref currentPassword )) {
							return false;
						}
					}
				} else if (Catalogue.BackupDestination is ICanTestBackupEncryptionPassword canTestBackupEncryptionPassword) {
					try {
						while (!canTestBackupEncryptionPassword.TestEncryptionPassword( currentPassword, Catalogue.BackupSummary )) {
							if (!GetPassword( ref currentPassword )) {
								return false;
							}
						}
					} catch (Exception ex) {
						ex.LogError( "TestEncryptionPassword failed" );
						MessageBox.Show( DialogOwner, lsCannotVerifyPassword, Software.Software.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning );
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns false on cancel and leaves the password unchanged; on OK the typed password
		/// replaces the caller's value.
		/// </summary>
		private bool GetPassword( ref string password ) {
			using (GetPasswordControl getPassword = new GetPasswordControl( lsPasswordDidNotMatch, BannerFormType.Error )) {
				if (DialogResult.OK != getPassword.ShowDialog( DialogOwner )) {
					return false;
				}
				password = getPassword.Password;
			}
			return true;
		}
	}
}
