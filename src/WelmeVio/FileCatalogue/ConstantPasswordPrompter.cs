/*
 * Prompters that never ask anyone: PromptForPassword always reports success, and CurrentPassword
 * returns the password fixed at construction for every key. NullPasswordPrompter fixes it to the
 * empty string and offers a shared instance created in its static constructor.
 */
using System;

namespace WelmeVio.FileCatalogue
{
	public class ConstantPasswordPrompter<Key> : IPasswordPrompter<Key>
	{
		public ConstantPasswordPrompter( string password )
		{
			this.password = password;
		}

		readonly string password;

		#region IPasswordPrompter<Key> Members

		public bool PromptForPassword( Key key )
		{
			return true;
		}

		public string CurrentPassword( Key key )
		{
			return password;
		}

		#endregion
	}



	public class NullPasswordPrompter<Key> : ConstantPasswordPrompter<Key>
	{
		static NullPasswordPrompter<Key> _instance;

		static NullPasswordPrompter()
		{
			_instance = new NullPasswordPrompter<Key>();
		}

		public NullPasswordPrompter()
			: base( String.Empty )
		{
		}

		public static NullPasswordPrompter<Key> Instance
		{
			get
			{
				return _instance;
			}
		}
	}
}
