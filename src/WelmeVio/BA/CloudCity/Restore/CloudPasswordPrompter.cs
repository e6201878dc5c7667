/*
 * Asks the user for the password of an encrypted cloud backup and checks it against the
 * destination's cloud container before accepting it. PromptForPassword gets the existing
 * container, reuses the stored password or shows a dialog, then tests the password and asks again
 * after each mismatch until one passes or the user cancels. The accepted password is kept in a
 * field across calls and returned whatever catalogue key is given.
 */
using WelmeVio.BA.CloudCity.Destinations;
using WelmeVio.Cloud;
using WelmeVio.CloudDirectories;
using WelmeVio.FileCatalogue;
using WelmeVio.Globalization;
using WelmeVio.Restore.Passwords;
using WelmeVio.Software;
using WelmeVio.Text;
using WelmeVio.Windows.Forms.Components;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WelmeVio.BA.CloudCity.Restore
{
  public class CloudPasswordPrompter : IPasswordPrompter<CatalogueID>, IPasswordPrompterWithDialogOwner, IPasswordPrompterDestinationAware
  {
    [LocalizedSetting]
    private static string lsCloudPasswordDidnotMatch = "Cloud password doesn't match. Please type again.";

    static CloudPasswordPrompter()
    {
      LocalizedSettings.Load(typeof (CloudPasswordPrompter));
    }

    public CloudPasswordPrompter()
    {
    }

    /// <summary>
    /// Starts empty, so the first prompt shows a dialog; a password that passed is reused later
    /// without asking.
    /// </summary>
    protected string currentPassword = string.Empty;

    public IWin32Window DialogOwner { get; set; }

    public virtual IBackupDestinationForFileCatalogues BackupDestination { get; set; }

    public virtual bool PromptForPassword(CatalogueID key)
    {
      // A BackupDestination that is not an ICloudDestinationBase makes CloudDestination null.
      if (CloudDestination == null)
      {
        throw new InvalidOperationException("CloudDestination is null");
      }
      string testedCloudPassword;
      try
      {
        // Blocking on Result keeps this method synchronous; an async failure arrives wrapped in an
        // AggregateException and is reported by the catch below.
        var cloudArgs = Task.Run(() => GetCloudRootArgsAsync(CloudDestination)).Result;
        if (cloudArgs == null)
          throw new InvalidOperationException("cloudArgs is null");
        if (!InitCurrentPassword())
          return false;
        // Null means the user cancelled a retry dialog, so currentPassword stays unchanged.
        testedCloudPassword = TestedCloudPassword(cloudArgs, currentPassword);
        if (testedCloudPassword == null)
          return false;
      }
      catch (Exception x)
      {
        string exceptionError = CloudDestinationBase.GetExceptionError(x, CloudDestination.ToString());
        MessageBox.Show(DialogOwner, exceptionError, Software.Software.Instance.ProductName, MessageBoxButtons.OK,
          MessageBoxIcon.Hand);
        return false;
      }
      currentPassword = testedCloudPassword;
      return true;
    }

    public string CurrentPassword(CatalogueID key)
    {
      return currentPassword;
    }

    protected ICloudDestinationBase CloudDestination
    {
      get { return BackupDestination as ICloudDestinationBase; }
    }

    protected bool InitCurrentPassword()
    {
      // A whitespace-only password counts as unset and triggers the dialog.
      if (StringHelper.IsNullOrWhiteSpace(currentPassword))
      {
        using (GetPasswordControl dialog = new GetPasswordControl(currentPassword, PasswordType.EncryptedCloudBackup, BannerFormType.Cloud))
        {
          var ret = dialog.ShowDialog(DialogOwner);
          if (DialogResult.OK != ret)
          {
            return false;
          }
          currentPassword = dialog.Password;
        }
      }
      return true;
    }

    private string TestedCloudPassword(CloudRootObjectArgs cloudArgs, string password)
    {
      string passwordRet = null;
      // Each pass tests one candidate; on a mismatch the dialog supplies the next, and cancelling
      // exits with null.
      do
      {
        passwordRet = Task.Run(() => TestedCloudPasswordAsync(cloudArgs, password)).Result;
        if (passwordRet == null)
        {
          using (GetPasswordControl dialog = new GetPasswordControl(lsCloudPasswordDidnotMatch, BannerFormType.Cloud))
          {
            var ret = dialog.ShowDialog(DialogOwner);
            if (DialogResult.OK != ret)
            {
              break;
            }
            password = dialog.Password;
          }
        }
      }
      while (passwordRet == null);

      return passwordRet;
    }

    private async Task<CloudRootObjectArgs> GetCloudRootArgsAsync(ICloudDestinationBase cloudDestination)
    {
      var cancellationToken = CancellationToken.None;
      var cloudContainer = await cloudDestination.GetExistingContainerAsync(false, cancellationToken);
      if (cloudContainer == null)
        throw new InvalidOperationException("Unexpected cloud container");
      // If the destination does not implement ICanGetCloudImmutabilitySettings, this cast throws
      // InvalidCastException, which PromptForPassword shows to the user.
      var cloudArgs = new CloudRootObjectArgs(cloudContainer, cancellationToken, (ICanGetCloudImmutabilitySettings)cloudDestination);
      return cloudArgs;
    }

    private async Task<string> TestedCloudPasswordAsync(CloudRootObjectArgs cloudArgs, string password)
    {
      if (cloudArgs == null)
        throw new ArgumentNullException("cloudArgs");
      if (password == null)
        throw new ArgumentNullException("password");
      var factory = new CloudBackupManagerFactory();
      bool good = await factory.TestPassword(cloudArgs, password);
      // Returning null on failure lets TestedCloudPassword loop until a password passes.
      return good ? password : null;
    }
  }
}
