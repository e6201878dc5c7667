/*
 * List of single-line strings on NotifyListBase. Add splits its input into lines and stores each
 * one separately, and the other members refuse values containing CR or LF, which could never match
 * a stored line. The single-value and array constructors freeze the count, after which Clear
 * blanks entries instead of removing them.
 */
using System;
using System.IO;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{
	public class StringList : NotifyListBase
	{
		internal StringList()
		{
		}

		internal StringList (string value)
		{
			this.Add (value);
			// Set after Add so the adds happen while IsFixedSize is still false; the count is then
			// the number of lines in value.
			m_fixedSize = true;
		}

		internal StringList (string[] fixedContents)
		{
			this.AddRange (fixedContents);
			m_fixedSize = true;
		}

		/// <summary>
		/// m_fixedSize is not copied, so the copy reports IsFixedSize as false.
		/// </summary>
		internal StringList (StringList template)
			: base (template)
		{
		}

		public bool Contains (string value)
		{
			if (value != null && value.IndexOfAny (new char[]{'\r', '\n'}) != -1)
			{
				throw new ArgumentException ("The value cannot contain a line feed or carriage return.");
			}

			return ListContains (value);
		}

		public int IndexOf (string value)
		{
			if (value != null && value.IndexOfAny (new char[]{'\r', '\n'}) != -1)
			{
				throw new ArgumentException ("The value cannot contain a line feed or carriage return.");
			}

			return ListIndexOf (value);
		}

		public new string this [int index]
		{
			get { return (string) ListGetItem (index); }
			set
			{
				if (value != null && value.IndexOfAny (new char[]{'\r', '\n'}) != -1)
				{
					throw new ArgumentException ("The value cannot contain a line feed or carriage return.");
				}

				ListSetItem (index, value);
			}
		}

		public void RemoveAt (int index)
		{
			ListRemoveAt (index);
		}

		public void Insert (int index, string value)
		{
			if (value != null && value.IndexOfAny (new char[]{'\r', '\n'}) != -1)
			{
				throw new ArgumentException ("The value cannot contain a line feed or carriage return.");
			}

			ListInsert (index, value);
		}

		public void Remove (string value)
		{
			if (value != null && value.IndexOfAny (new char[]{'\r', '\n'}) != -1)
			{
				throw new ArgumentException ("The value cannot contain a line feed or carriage return.");
			}

			ListRemove (value);
		}

		public void Clear()
		{
			if (this.IsFixedSize)
			{
				// Keeps the count of a fixed-size list: each slot goes through the indexer setter
				// and becomes an empty string.
				for (int index = 0; index < this.Count; index++)
				{
					this[index] = string.Empty;
				}
			}
			else
			{
				ListClear();
			}
		}

		public int Add (string value)
		{
			int returnIndex = -1;

			using (StringReader reader = new StringReader (value))
			{
				string line	= null;

				// For "a\r\nb" this adds "a" and "b" and returns the index of "a"; an empty string
				// yields no lines and returns -1, and null makes the StringReader constructor
				// throw.
				while ((line = reader.ReadLine()) != null)
				{
					int index = ListAdd (line);
					if (returnIndex == -1)
						returnIndex = index;
				}
			}

			return returnIndex;
		}

		public void AddRange (string[] values)
		{
			foreach (string item in values)
			{
				this.Add (item);
			}
		}

		#region ListBase implementation

		private bool m_fixedSize;

		public override bool IsFixedSize {
			get { return m_fixedSize; }
		}

		public override bool IsReadOnly {
			get { return false; }
		}

		protected override void OnValidate (object value)
		{
			base.OnValidate (value);

			if (! (value is string))
			{
				throw new ArgumentException ("Only string types can be added to a StringList.", "value");
			}
		}

		#endregion
	}
}
