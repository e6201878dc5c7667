using System;
using WelmeVio.Data.Utils.Collections;

namespace WelmeVio.Data.Ftp {
	/// <summary>Represents a collection of strings.</summary>
	public class StringList : ListBase {

		#region Class Variables

		/// <summary>Indicates whether the size of the list is fixed.</summary>
		private bool		m_fixedSize		= false;

		/// <summary>Indicates whether the list is read-only.</summary>
		private bool		m_readOnly		= false;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		internal StringList() {
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="fixedSize">Indicates whether the size of the list is fixed.</param>
		/// <param name="readOnly">Indicates whether the list is read-only.</param>
		internal StringList(bool fixedSize, bool readOnly) {
			// The two flags are stored after any base construction, so the list starts out
			// writable and fixed size only if the caller asks for it.
			m_fixedSize	= fixedSize;
			m_readOnly	= readOnly;
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="value">The value to add.</param>
		/// <param name="fixedSize">Indicates whether the size of the list is fixed.</param>
		/// <param name="readOnly">Indicates whether the list is read-only.</param>
		internal StringList(string value, bool fixedSize, bool readOnly) {

			// Adding
			Add(value);

			// Remaining properties
			m_fixedSize	= fixedSize;
			// The flags are set only after Add, so a list created as read-only can still receive
			// its initial value before it is locked.
			m_readOnly	= readOnly;
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="value">The value to add.</param>
		internal StringList(string value) : this(value, true, true) {
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="values">The values to add.</param>
		/// <param name="fixedSize">Indicates whether the size of the list is fixed.</param>
		/// <param name="readOnly">Indicates whether the list is read-only.</param>
		internal StringList(string[] values, bool fixedSize, bool readOnly) {

			// Adding
			AddRange(values);

			// Remaining properties
			m_fixedSize	= fixedSize;
			// As with the single-value form, AddRange runs while the list is still writable;
			// setting the flags first would block the initial values.
			m_readOnly	= readOnly;
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="values">The values to add.</param>
		internal StringList(string[] values) : this(values, true, true) {
		}

		/// <summary>Initializes a new instance of the <b>StringList</b> class.</summary>
		/// <param name="template">The template to copy.</param>
		internal StringList(StringList template) : base(template) {}

		#endregion

		#region Properties

		/// <summary>Gets a value indicating whether the size of this collection can change.</summary>
		public override bool IsFixedSize {
			get {
				return m_fixedSize;
			}
		}

		/// <summary>Gets a value indicating whether the data store for this collection is read-only.</summary>
		public override bool IsReadOnly {
			get {
				return m_readOnly;
			}
		}

		#endregion

		#region Other Methods

		/// <summary>Determines whether the <see cref="StringList"/> contains a specific value.</summary>
		/// <param name="value">The value to locate in the <see cref="StringList"/>.</param>
		/// <returns>true if the <see cref="StringList"/> contains value; otherwise, false.</returns>
		public bool Contains(string value) {

			// Stored lines never hold CR or LF, because Add splits on them, so a search value
			// containing one could never match and is rejected instead.
			if ((value != null) && (value.IndexOfAny(new char[]{'\r','\n'}) != -1))
				throw new ArgumentException("The value cannot contain a line feed or carriage return.");

			return ListContains(value);
		}

		/// <summary>Determines the index of a specific item in the <see cref="StringList"/>.</summary>
		/// <param name="value">The object to locate in the <see cref="StringList"/>.</param>
		/// <returns>The index of value if found in the list; otherwise, -1.</returns>
		public int IndexOf(string value) {

			if ((value != null) && (value.IndexOfAny(new char[]{'\r','\n'}) != -1))
				throw new ArgumentException("The value cannot contain a line feed or carriage return.");

			return ListIndexOf(value);
		}

		/// <summary>Gets or sets the element at the specified index.</summary>
		/// <param name="index">The zero-based index of the element to retrieve.</param>
		public string this[int index] {
			get { return (string)ListGetItem(index); }
			set {

				// Setting an item bypasses the line splitting in Add, so this check is what keeps
				// every stored item a single line.
				if ((value != null) && (value.IndexOfAny(new char[]{'\r','\n'}) != -1))
					throw new ArgumentException("The value cannot contain a line feed or carriage return.");

				ListSetItem(index, value);
			}
		}

		/// <summary>Removes the <see cref="StringList"/> item at the specified index.</summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index) {
			ListRemoveAt(index);
		}

		/// <summary>Inserts a value into the <see cref="StringList"/> at the specified index.</summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="value">The <see cref="Object"/> to insert.</param>
		public void Insert(int index, string value) {

			// Insert also bypasses Add's splitting, so it checks for line breaks directly.
			if ((value != null) && (value.IndexOfAny(new char[]{'\r','\n'}) != -1))
				throw new ArgumentException("The value cannot contain a line feed or carriage return.");

			ListInsert(index, value);
		}

		/// <summary>Removes the first occurrence of a specific value from the <see cref="StringList"/>.</summary>
		/// <param name="value">The value to remove from the <see cref="StringList"/>.</param>
		public void Remove(string value) {

			if ((value != null) && (value.IndexOfAny(new char[]{'\r','\n'}) != -1))
				throw new ArgumentException("The value cannot contain a line feed or carriage return.");

			ListRemove(value);
		}

		/// <summary>Removes all values from the <see cref="StringList"/>.</summary>
		public void Clear() {

			// Cleaning data for fixed size lists
			if (IsFixedSize) {
				// A fixed-size list cannot shrink, so Clear blanks each slot and keeps Count
				// unchanged.
				for (int i = 0; i < Count; i++)
					this[i] = string.Empty;
				return;
			}

			ListClear();
		}

		/// <summary>Adds a single line to the list.</summary>
		/// <param name="value">The value to add.</param>
		/// <returns>The list index at which the value has been added.</returns>
		internal int AddOne(string value) {
			// Unlike Add, this stores the value as one item without splitting it or checking for
			// line breaks.
			return ListAdd(value);
		}

		/// <summary>Adds a value to the end of the <see cref="StringList"/>.</summary>
		/// <param name="value">The <see cref="Object"/> to be added to the end of the <see cref="StringList"/>.</param>
		/// <returns>The list index at which the value has been added.</returns>
		public int Add(string value) {

			// Adding all the response lines
			int index = -1;
			// Multi-line text becomes one item per line; for example "a\r\nb" adds "a" and "b",
			// and the index of "a" is returned.
			using (System.IO.StringReader reader = new System.IO.StringReader(value)) {

				// Adding one line at a time
				string line = null;
				while ((line = reader.ReadLine()) != null) {
					int lineIndex = ListAdd(line);
					// Only the first line's index is kept. If the input holds no lines at all, the
					// method returns -1.
					if (index == -1)
						index = lineIndex;
				}
			}

			return index;
		}

		/// <summary>Copies the elements of a <see cref="StringList"/> array to the end of the <see cref="StringList"/>.</summary>
		/// <param name="values">The array whose elements should be added to the end of the <see cref="StringList"/>. The array itself cannot be null, but it can contain elements that are null.</param>
		public void AddRange(string[] values) {
			// Each element goes through Add, so elements containing line breaks expand into
			// several items.
			foreach (string value in values)
				Add(value);
		}

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString() {

			// Appending to a string builder
			int length = 0;
			// The capacity is sized from the items up front; each line adds 2 for CRLF, so "ab"
			// and "c" reserve 7 characters.
			object[] items = (object[])(object)this.Array;
			for (int i = 0; i < Count; i++)
				length += ((string)items[i]).Length + 2;
			System.Text.StringBuilder builder = new System.Text.StringBuilder(length);
			for (int i = 0; i < Count; i++) {
				builder.Append((string)items[i]);
				// Every item, including the last, ends with CRLF, so the output always finishes
				// with a line break.
				builder.Append('\r');
				builder.Append('\n');
			}

			return builder.ToString();
		}

		/// <summary>Freeze this list instance,
		/// preventing future write operations.</summary>
		internal void Freeze() {
			// Freezing cannot be undone from the shown code; there is no method that clears these
			// flags.
			m_fixedSize	= true;
			m_readOnly	= true;
		}

		#endregion

		#region ListBase Methods

		/// <summary>Validates the list insert/remove/set operations.</summary>
		/// <param name="value">The value to validate.</param>
		protected override void OnValidate(object value) {

			// Before validation
			base.OnValidate (value);

			// Validates input type
			if (!(value is string))
				throw new ArgumentException("Only string types can be added to a StringList.", "value");
		}

		#endregion

	}

	/// <summary>Provides data for the <see cref="FtpClient.TransferringFile"/> event.</summary>
	public class TransferringFileEventArgs : EventArgs {

		#region Class Variables

		/// <summary>The local filename.</summary>
		private string		m_localFilename		= string.Empty;

		/// <summary>The remote filename.</summary>
		private string		m_remoteFilename	= string.Empty;

		#endregion

		#region Constructors / Destructor

		/// <summary>Initializes a new instance of the <b>TransferringFileEventArgs</b> class.</summary>
		/// <param name="localFilename">The name of the local file.</param>
		/// <param name="remoteFilename">The name of the remote file.</param>
		internal TransferringFileEventArgs(string localFilename, string remoteFilename) {

			// Validation
			if (localFilename == null)
				throw new ArgumentNullException("localFilename");
			// Both names must be non-null so that subscribers can read them without a null check;
			// empty strings are accepted.
			if (remoteFilename == null)
				throw new ArgumentNullException("remoteFilename");

			// Saving parameters
			m_localFilename		= localFilename;
			m_remoteFilename	= remoteFilename;
		}

		#endregion

		#region Properties

		/// <summary>Gets the name of the local file being transferred.</summary>
		public string LocalFilename {
			get {
				return m_localFilename;
			}
		}

		/// <summary>Gets the name of the remote file being transferred.</summary>
		public string RemoteFilename {
			get {
				return m_remoteFilename;
			}
		}

		#endregion

	}
}
