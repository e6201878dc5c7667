using System;
using WelmeVio.Data.Zip.Sfx;

namespace WelmeVio.Data.Legacy.Zip.Sfx
{

#if( FRAMEWORK20 )
public class ButtonCaptionList : NotifyListBase
#else
public class ButtonCaptionList : NotifyListBase
#endif
{
  internal ButtonCaptionList()
  {
    foreach( string str in DefaultButtonCaptions )
    {
      InternalAdd( str );
    }
  }

  internal ButtonCaptionList( ButtonCaptionList template )
      : base( template )
  {
  }

  public bool Contains( string value )
  {
    return ListContains( value );
  }

  public Buttons IndexOf( string value )
  {
    return (Buttons)ListIndexOf( value );
  }

  public string this[Buttons index]
  {
    get
    {
      return (string)ListGetItem( (int)index );
    }
    set
    {
      ListSetItem( (int)index, value );
    }
  }

  public void Clear()
  {
    for( int i = 0; i < this.Count; i++ )
    {
      this[(Buttons)i] = string.Empty;
    }
  }

  public override bool IsFixedSize
  {
    get
    {
      return true;
    }
  }

  public override bool IsReadOnly
  {
    get
    {
      return false;
    }
  }

  protected override void OnValidate( object value )
  {
    base.OnValidate( value );

    if( ! ( value is string ) )
      throw new ArgumentException( "Only string types can be added to a ButtonCaptionList.", "value" );

  }

  private static readonly String[] DefaultButtonCaptions = new String[]
  {
    "&Ok",
    "&Cancel",
    "&Abort",
    "&Skip",
    "Al&ways skip",
    "&Yes",
    "&No",
    "A&ll",
    "N&one",
    "&Continue",
    "&Exit",
    "&Agree",
    "&Refuse"
  };
}

#if( FRAMEWORK20 )
public class DialogMessageList : NotifyListBase
#else
public class DialogMessageList : NotifyListBase
#endif
{
  internal DialogMessageList()
  {
    foreach( string str in DefaultDialogMessages )
    {
      InternalAdd( str );
    }
  }

  internal DialogMessageList( DialogMessageList template )
      : base( template )
  {
  }

  public bool Contains( string value )
  {
    return ListContains( value );
  }

  public DialogMessages IndexOf( string value )
  {
    return (DialogMessages)ListIndexOf( value );
  }

  public string this[DialogMessages index]
  {
    get
    {
      return (string)ListGetItem( (int)index );
    }
    set
    {
      ListSetItem( (int)index, value );
    }
  }

  public void Clear()
  {
    for( int i = 0; i < this.Count; i++ )
    {
      this[(DialogMessages)i] = string.Empty;
    }
  }

  public override bool IsFixedSize
  {
    get
    {
      return true;
    }
  }

  public override bool IsReadOnly
  {
    get
    {
      return false;
    }
  }

  protected override void OnValidate( object value )
  {
    base.OnValidate( value );

    if( ! ( value is string ) )
      throw new ArgumentException( "Only string types can be added to a DialogMessageList.", "value" );

  }

  private static readonly String[] DefaultDialogMessages = new String[]
  {
    "All files were successfully unzipped.",
    "An error occured while unzipping. One or more files were not succesfully unzipped. The error code is <ErrorNumber>.",
    "Unable to create folder '<DestinationFolder>'.",
    "Welcome to the Xceed Zip Self-Extractor. This program will unzip some files onto your system.",
    "",
    "Select the folder where you want to unzip the files to.",
    "A password is required for file:",
    "This self-extracting zip file is part of a multidisk zip file. Please insert the last disk of the set.",
    "Please insert disk #<DiskNumber>.",
    "Are you sure you want to abort the unzipping process?",
    "Folder '<DestinationFolder>' does not exist. Do you want to create it?",
    "The file '<DestinationFile>' already exists. Do you want to overwrite it?",
    "Unzipping file:"
  };
}

#if( FRAMEWORK20 )
public class DialogStringList : NotifyListBase
#else
public class DialogStringList : NotifyListBase
#endif
{
  internal DialogStringList()
  {
    foreach( string str in DefaultDialogStrings )
    {
      InternalAdd( str );
    }
  }

  internal DialogStringList( DialogStringList template )
      : base( template )
  {
  }

  public bool Contains( string value )
  {
    return ListContains( value );
  }

  public DialogStrings IndexOf( string value )
  {
    return (DialogStrings)ListIndexOf( value );
  }

  public string this[DialogStrings index]
  {
    get
    {
      return (string)ListGetItem( (int)index );
    }
    set
    {
      ListSetItem( (int)index, value );
    }
  }

  public void Clear()
  {
    for( int i = 0; i < this.Count; i++ )
    {
      this[(DialogStrings)i] = string.Empty;
    }
  }

  public override bool IsFixedSize
  {
    get
    {
      return true;
    }
  }

  public override bool IsReadOnly
  {
    get
    {
      return false;
    }
  }

  protected override void OnValidate( object value )
  {
    base.OnValidate( value );

    if( ! ( value is string ) )
      throw new ArgumentException( "Only string types can be added to a DialogStringList.", "value" );

  }

  private static readonly String[] DefaultDialogStrings = new String[]
  {
    "Overall progress:",
    "The Xceed Zip Self-Extractor",
    "Current destination folder:"
  };
}
} //WelmeVio.Data.Legacy.Zip.Sfx
