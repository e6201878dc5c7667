/*
 * Extension helpers that hand a destination or catalogue to prompters supporting those interfaces,
 * plus a helper that prompts with a temporary dialog owner.
 */
using System;
using System.Windows.Forms;
using WelmeVio.Core;
using WelmeVio.Data;

namespace WelmeVio.FileCatalogue
{
	public static class PasswordPrompterHelper
	{
		public static void SetDestination<Key>( this IPasswordPrompter<Key> prompter,  IBackupDestinationForFileCatalogues destination)
		{
			var destinationAwarePrompter = prompter as IPasswordPrompterDestinationAware;
			// Prompters without destination support are rejected with InvalidOperationException,
			// unlike in SetCatalogue, which ignores them.
			if (!(prompter is IPasswordPrompterDestinationAware))
			{
				throw new System.InvalidOperationException("unexpected prompter");
			}
			destinationAwarePrompter.BackupDestination = destination;
		}

		public static void SetCatalogue<Key>( this IPasswordPrompter<Key> prompter, FileCatalogue catalogue )
		{
			var catalogueAwarePrompter = prompter as IPasswordPrompterCatalogueAware;

			if (catalogueAwarePrompter != null)
			{
				catalogueAwarePrompter.Catalogue = catalogue;
			}
		}

		public static Boolean PromptForPassword<Key>( IPasswordPrompter<Key> prompter, Key key, IWin32Window popupOwner )
		{
			var promptWithDialog = prompter as IPasswordPrompterWithDialogOwner;
			IWin32Window originalDialogOwner = null;

			bool retVal = false;
			try
			{
				if ( promptWithDialog != null )
				{
					originalDialogOwner = promptWithDialog.DialogOwner;
					// The popup owner is used only for this prompt, and the previous owner is
					// restored in the finally block even if prompting throws; when the previous
					// owner was null, the popup owner remains set.
					promptWithDialog.DialogOwner = popupOwner;
				}

				retVal = prompter.PromptForPassword( key );

			} // try
			finally
			{
				if ( originalDialogOwner != null )
				{
					promptWithDialog.DialogOwner = originalDialogOwner;
				}
			}

			return retVal;
		}
	}
}
