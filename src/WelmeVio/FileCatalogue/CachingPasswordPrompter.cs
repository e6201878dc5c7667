/*
 * Wraps another password prompter, caching per key the password last handed out and remembering
 * every distinct password seen for any key. Before asking the inner prompter, PromptForPassword
 * replays candidates, one per call: for a new key, all passwords seen so far, led by the inner
 * prompter's current one when nothing is cached. Setting DialogOwner also sets it on the inner
 * prompter when that prompter supports a dialog owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WelmeVio.Core;
using WelmeVio.Data;

namespace WelmeVio.FileCatalogue
{
	public class CachingPasswordPrompter<Key> : IPasswordPrompter<Key>, IPasswordPrompterWithDialogOwner
	{
		IPasswordPrompter<Key> innerPrompter;

		public IPasswordPrompter<Key> InnerPrompter
		{
			get
			{
				return innerPrompter;
			}
			set
			{
				innerPrompter = value;
			}
		}

		IWin32Window dialogOwner;

		public IWin32Window DialogOwner
		{
			get
			{
				return dialogOwner;
			}
			set
			{
				dialogOwner = value;

				var promptWithDialog = innerPrompter as IPasswordPrompterWithDialogOwner;

				if ( promptWithDialog != null )
				{
					promptWithDialog.DialogOwner = DialogOwner;
				}
			}
		}

		private void storePassword( Key key, string password )
		{
			this.cache[key] = password;
			if (!this.allAttemptedPasswords.Contains( password) )
			{
				this.allAttemptedPasswords.Add(password);
			}
		}

		readonly Dictionary<Key, string> cache = new Dictionary<Key, string>();
		readonly Dictionary<Key, List<string>> alternateCache = new Dictionary<Key, List<string>>();
		readonly List<string> allAttemptedPasswords = new List<string>();

		public CachingPasswordPrompter( IPasswordPrompter<Key> innerPrompter, IWin32Window dialogOwner )
		{
			this.innerPrompter = innerPrompter;
			// Assigned through the property after innerPrompter is set, so the owner is forwarded
			// to the inner prompter as well.
			this.DialogOwner = dialogOwner;
		}

		public CachingPasswordPrompter( IPasswordPrompter<Key> innerPrompter )
			: this( innerPrompter, null )
		{
		}

		public CachingPasswordPrompter()
			: this( new NullPasswordPrompter<Key>(), null )
		{
		}

		public CachingPasswordPrompter( IWin32Window dialogOwner )
			: this( new NullPasswordPrompter<Key>(), dialogOwner )
		{
		}

		#region IPasswordPrompter<Key> Members

		public bool PromptForPassword( Key key )
		{
			if ( ! alternateCache.TryGetValue( key, out var alternatePasswords ) )
			{
				// The snapshot is taken once per key, and passwords seen for other keys later are
				// not added to it. Example: seen [a, b], nothing cached, inner current c:
				// candidates become [c, a, b].
				alternatePasswords = new List<string>(this.allAttemptedPasswords);
				if ( cache.TryGetValue( key, out var existingPassword ) )
				{
					// The password already given for this key is not offered again.
					alternatePasswords.Remove( existingPassword );
				}
				else
				{
					var current = innerPrompter.CurrentPassword( key );
					// it's expected that the caching prompter would be provided with a non-caching prompter
					// if that's not the case, current password could also be part of alternate passwords
					if ( ! String.IsNullOrEmpty( current ) && !alternatePasswords.Contains( current ) )
					{
						alternatePasswords.Insert( 0, current );
					}
				}

				alternateCache[key] = alternatePasswords;
			}

			// A key's candidate list stays empty in alternateCache once consumed, so later calls
			// for that key go straight to the inner prompter.
			if ( alternatePasswords.Count > 0 )
			{
				storePassword( key, alternatePasswords[0] );
				alternatePasswords.RemoveAt( 0 );
				return true;
			}

			if ( innerPrompter.PromptForPassword( key ) )
			{
				storePassword( key, innerPrompter.CurrentPassword( key ) );
				return true;
			} // if

			return false;
		} // PromptForPassword

		public string CurrentPassword( Key key )
		{
			if ( ! cache.TryGetValue( key, out var currentPassword ) )
			{
				currentPassword = String.Empty;
			} // if

			return currentPassword;
		} // CurrentPassword

		#endregion
	}

}
