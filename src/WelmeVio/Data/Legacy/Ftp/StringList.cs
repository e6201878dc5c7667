using System;
using System.IO;
using WelmeVio.Data.Utils.Collections;

namespace WelmeVio.Data.Legacy.Ftp
{
  /// <summary>
  /// Strongly typed String collection.
  /// Represents a collection of String, with support for when server's responses contains list of 
  /// values, typically, a list of features or a verb help.
  /// </summary>
  public class StringList : ListBase
  {
    #region Private Data Members

    /// <summary>
    /// A boolean indicating whether the collection is fixed size, meaning a new item cannot be added 
    /// but its values can be modified.
    /// </summary>
    private bool m_fixedSize = false;

    /// <summary>
    /// A boolean indicating whether the collection is read-only, meaning its values cannot be 
    /// changed.
    /// </summary>
    private bool m_readOnly = false;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class.
    /// </summary>
    internal StringList()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class with the option of 
    /// specifying whether the new collection is empty and has a fixed size.
    /// </summary>
    /// <param name="fixedSize">
    /// A boolean value indicating whether the new collection is empty and has a fixed size.
    /// </param>
    /// <param name="readOnly">
    /// A boolean value indicating whether the new collection is read-only.
    /// </param>
    internal StringList(bool fixedSize, bool readOnly)
    {
      this.m_fixedSize = fixedSize;
      this.m_readOnly = readOnly;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class that contains a single value.
    /// </summary>
    /// <param name="value">
    /// A string value of which splittig will yield the collection's values.
    /// </param>
    /// <param name="fixedSize">
    /// A boolean value indicating whether the new collection has a fixed size.
    /// </param>
    /// <param name="readOnly">
    /// A boolean value indicating whether the new collection is read-only.
    /// </param>
    internal StringList(string value, bool fixedSize, bool readOnly)
    {
      this.Add(value);

      this.m_fixedSize = fixedSize;
      this.m_readOnly = readOnly;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class that contains a single value.
    /// </summary>
    /// <param name="value">
    /// A string value of which splittig will yield the collection's values.
    /// </param>
    internal StringList(string value)
      : this(value, true, true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class containing the specified 
    /// values.
    /// </summary>
    /// <param name="values">A string array of which values will populate the collection.</param>
    /// <param name="fixedSize">
    /// A boolean value indicating whether the new collection has a fixed size.
    /// </param>
    /// <param name="readOnly">
    /// A boolean value indicating whether the new collection is read-only.
    /// </param>
    internal StringList(string[] values, bool fixedSize, bool readOnly)
    {
      this.AddRange(values);

      this.m_fixedSize = fixedSize;
      this.m_readOnly = readOnly;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class containing the specified 
    /// values.
    /// </summary>
    /// <param name="values">A string array of which values will populate the collection.</param>
    internal StringList(string[] values)
      : this(values, true, true)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StringList"/> class containing the same values 
    /// as the specified collection.
    /// </summary>
    /// <param name="template">
    /// A <see cref="StringList"/> from which values will populate the new collection.
    /// </param>
    internal StringList(StringList template)
      : base(template)
    {
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets a boolean indicating whether the collection is fixed size.
    /// </summary>
    public override bool IsFixedSize
    {
      get { return this.m_fixedSize; }
    }

    /// <summary>
    /// Gets a boolean indicating whether the collection is read-only.
    /// </summary>
    public override bool IsReadOnly
    {
      get { return this.m_readOnly; }
    }

    #endregion

    #region  String List Methods

    /// <summary>
    /// Determines whether an item is in the collection.
    /// </summary>
    /// <param name="value">The string value to locate in the collection.</param>
    /// <returns>
    /// <b>true</b> if the parameter value is found in the collection; otherwise, <b>false</b>.
    /// </returns>
    public bool Contains(string value)
    {
      if (value != null && value.IndexOfAny(new char[] { '\r', '\n' }) != -1)
      {
        throw new ArgumentException("The value cannot contain a line feed or carriage return.");
      }

      return this.ListContains(value);
    }

    /// <summary>
    /// Searches for the specified String and returns the zero-based index of the first occurrence 
    /// within the list.
    /// </summary>
    /// <param name="value">The String value to locate in the List.</param>
    /// <returns>
    /// The zero-based index of the first occurrence of <b>value</b> if found; otherwise, -1.
    /// </returns>
    public int IndexOf(string value)
    {
      if (value != null && value.IndexOfAny(new char[] { '\r', '\n' }) != -1)
      {
        throw new ArgumentException("The value cannot contain a line feed or carriage return.");
      }

      return this.ListIndexOf(value);
    }

    /// <summary>
    /// Gets or sets the value stored at a specified index in the collection.
    /// </summary>
    public string this[int index]
    {
      get
      {
        return (string)ListGetItem(index);
      }

      set
      {
        if (value != null && value.IndexOfAny(new char[] { '\r', '\n' }) != -1)
        {
          throw new ArgumentException("The value cannot contain a line feed or carriage return.");
        }

        ListSetItem(index, value);
      }
    }

    /// <summary>
    /// Removes the value at a specified index.
    /// </summary>
    /// <param name="index">The zero-based index of the value to remove.</param>
    public void RemoveAt(int index)
    {
      ListRemoveAt(index);
    }

    /// <summary>
    /// Inserts a string value into the collection at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index to insert the String.</param>
    /// <param name="value">The string value to insert.</param>
    public void Insert(int index, string value)
    {
      if (value != null && value.IndexOfAny(new char[] { '\r', '\n' }) != -1)
      {
        throw new ArgumentException("The value cannot contain a line feed or carriage return.");
      }

      ListInsert(index, value);
    }

    /// <summary>
    /// Removes specified value from the collection if it exists.
    /// </summary>
    /// <param name="value">The string value to remove.</param>
    public void Remove(string value)
    {
      if (value != null && value.IndexOfAny(new char[] { '\r', '\n' }) != -1)
      {
        throw new ArgumentException("The value cannot contain a line feed or carriage return.");
      }

      this.ListRemove(value);
    }

    /// <summary>
    /// Clears all the values in the collection.
    /// </summary>    
    public void Clear()
    {
      //  if the list has a fixed size
      if (this.IsFixedSize)
      {
        //  the only way to clear values when a fixed collection is to set each value to 
        //  the default
        for (int i = 0; i < this.Count; i++)
        {
          this[i] = String.Empty;
        }
      }
      else
      {
        this.ListClear();
      }
    }

    #endregion

    #region Private Methods

    internal int AddOne(string value)
    {
      return ListAdd(value);
    }

    /// <summary>
    /// Adds the specified value (or values if it is a multi-line value) to the collection.
    /// </summary>
    /// <param name="value">A string value to add to the collection.</param>
    public int Add(string value)
    {
      int index = -1;

      using (StringReader reader = new StringReader(value))
      {
        string line = null;

        while ((line = reader.ReadLine()) != null)
        {
          int lineIndex = ListAdd(line);

          if (index == -1)
          {
            index = lineIndex;
          }
        }
      }

      return index;
    }

    /// <summary>
    /// Adds the elements of a String array to the end of this List.
    /// </summary>
    /// <param name="values">The String array whose elements are to added to the List.</param>
    public void AddRange(string[] values)
    {
      foreach (string value in values)
      {
        Add(value);
      }
    }

    /// <summary>
    /// Returns a String that represents the current collection.
    /// </summary>
    public override string ToString()
    {
      int size = 0;
      object[] values = this.Array;

      for (int i = 0; i < this.Count; i++)
      {
        size += ((string)values[i]).Length + 2;
      }

      System.Text.StringBuilder builder = new System.Text.StringBuilder(size);

      for (int i = 0; i < this.Count; i++)
      {
        builder.Append((string)values[i]);
        builder.Append('\r');
        builder.Append('\n');
      }

      return builder.ToString();
    }

    internal void Freeze()
    {
      this.m_fixedSize = true;
      this.m_readOnly = true;
    }

    protected override void OnValidate(object value)
    {
      base.OnValidate(value);

      if (!(value is string))
      {
        throw new ArgumentException("Only string types can be added to a StringList.", "value");
      }
    }

    #endregion
  }
}
