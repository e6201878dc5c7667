using System;

namespace WelmeVio.Serialization.Stores
{
  /// <summary>
  /// Class used to represent a section store specification.
  /// </summary>
  [Serializable]
  public class SectionStoreSpecification : SectionTypeStoreSpecification
  {
    /// <summary>
    /// Names the single section this specification refers to.
    /// </summary>
    public readonly string SectionName;

    /// <summary>
    /// The section name is stored as given. The other values go to the section type specification.
    /// </summary>
    public SectionStoreSpecification(string sectionName, string sectionTypeName, bool isEncrypted, string storeTypeName, string subdirectory) : base(sectionTypeName, isEncrypted, storeTypeName, subdirectory)
    {
      SectionName = sectionName;
    }
  }
}
