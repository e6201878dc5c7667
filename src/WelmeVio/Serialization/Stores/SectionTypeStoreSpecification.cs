/*
 * Holds the section type name, encryption flag, store type name and subdirectory as readonly
 * fields, set once by the constructor and never changed afterwards; the class is serializable and
 * its fields are public.
 */
using System;

namespace WelmeVio.Serialization.Stores
{
  /// <summary>
  /// Class used to represent a section type store specification.
  /// </summary>
  [Serializable]
  public class SectionTypeStoreSpecification
  {
    public readonly string SectionTypeName;
    public readonly bool IsEncrypted;
    public readonly string StoreTypeName;
    public readonly string Subdirectory;

    public SectionTypeStoreSpecification(string sectionTypeName, bool isEncrypted, string storeTypeName, string subdirectory)
    {
      SectionTypeName = sectionTypeName;
      IsEncrypted = isEncrypted;
      StoreTypeName = storeTypeName;
      Subdirectory = subdirectory;
    }
  }
}
