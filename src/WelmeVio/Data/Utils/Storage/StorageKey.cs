/*
 * Records where an item sits in a storage: an offset plus header, data and footer sizes. Each
 * setter rejects negative values, so every field stays zero or positive.
 */
using WelmeVio.Data.Utils.Exceptions;

namespace WelmeVio.Data.Utils.Storage
{
	internal class StorageKey
	{
    // Private members
    private Storage m_storage = null;
    private long m_offset   = 0;
    private long m_headerSize = 0;
    private long m_dataSize   = 0;
    private long m_footerSize = 0;


    // Construction
		public StorageKey()
		{
		}

    // Public properties
    public Storage Storage
    {
      get { return m_storage; }
      set { m_storage = value; }
    }

    public long Offset
    {
      get { return m_offset; }
      set
      {
        if ( value < 0 )
          ThrowException.ThrowArgumentOutOfRangeException( "Offset", value, "The offset cannot be negative." );

        m_offset = value;
      }
    }

    public long HeaderSize
    {
      get { return m_headerSize; }
      set
      {
        if ( value < 0 )
          ThrowException.ThrowArgumentOutOfRangeException( "HeaderSize", value, "The header size cannot be negative." );

        m_headerSize = value;
      }
    }

    public long DataSize
    {
      get { return m_dataSize; }
      set
      {
        if ( value < 0 )
          ThrowException.ThrowArgumentOutOfRangeException( "DataSize", value, "The data size cannot be negative." );

        m_dataSize = value;
      }
    }

    public long FooterSize
    {
      get { return m_footerSize; }
      set
      {
        if ( value < 0 )
          ThrowException.ThrowArgumentOutOfRangeException( "FooterSize", value, "The footer size cannot be negative." );

        m_footerSize = value;
      }
    }

    public long TotalSize
    {
      // Sums the three parts, e.g. header 32, data 100 and footer 0 give 132, with no overflow
      // check.
      get { return m_headerSize + m_dataSize + m_footerSize; }
    }


    // Public methods
    public void Clear()
    {
      // Resets the key to an unplaced state with no storage, which makes an owning item
      // non-persistent.
      m_storage = null;
      m_offset = 0;
      m_headerSize = 0;
      m_dataSize = 0;
      m_footerSize = 0;
    }
	}
}
