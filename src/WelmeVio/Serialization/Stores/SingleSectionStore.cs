/*
 * Maps each configuration section to a file of its own, deletes such files, and finds sections by
 * listing matching files and reading each one's section element. Both GetDependencyName and Delete
 * go through GetFileName. FindSections also uses GetFileName, treating the file name part as a
 * search pattern. The static AllowLoad flag is shared by every instance: the first parameterless
 * construction skips LoadSettings and later ones run it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml;

using WelmeVio.Logging;
using WelmeVio.Settings;

namespace WelmeVio.Serialization.Stores
{
  /// <summary>
  /// Provides a custom app.config store that uses a separate file for each
  /// custom user section.
  /// </summary>
  [Serializable]
  [ClassSettingAttribute(ClassSectionType.SingleOnly)]
  public class SingleSectionStore : AppConfigStore
  {
    /// <summary>
    /// False until the first parameterless constructor finishes, so only the first such instance
    /// skips LoadSettings.
    /// </summary>
    [NonSetting]
    static bool AllowLoad;

    #region Constructors / Initializer

    [MethodImpl(MethodImplOptions.Synchronized)]
    public SingleSectionStore()
      : base(true)
    {
      if (AllowLoad)
        LoadSettings();

      AllowLoad = true;

      Init();
    }

    /// <summary>
    /// A store of its own for the sections kept in rootDirectory, each in a file of its own.
    /// </summary>
    public SingleSectionStore(string rootDirectory)
      : base(rootDirectory)
    {
    }

    public SingleSectionStore(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    /// <summary>
    /// Init is repeated here because deserialization does not run the parameterless constructor.
    /// </summary>
    public override void OnDeserialization(object sender)
    {
      base.OnDeserialization(sender);

      Init();
    }

    protected void Init()
    {
      base.Init();
    }

    #endregion

    #region SerializationStore overrides

    public override string GetDependencyName(SectionStoreSpecification section)
    {
      return GetFileName(section);
    }

    public override string GetDefaultSubdirectory(string sectionTypeName)
    {
      return sectionTypeName;
    }

    /// <summary>
    /// The directory comes from the base file name. The section name then decides the file name. If
    /// it equals its type name, the file is named after the type. Otherwise the type-name prefix is
    /// cut off, then the key suffix, then any leading dots. Example: if the type of "Foo.Bar" is
    /// "Foo", the file becomes "Bar" plus extension.
    /// </summary>
    public override string GetFileName(SectionStoreSpecification section)
    {
      string directory = Path.GetDirectoryName(base.GetFileName(section));

      string sectionTypeName = GetSectionTypeName(section.SectionName);

      if (sectionTypeName == section.SectionName)
        directory = Path.Combine(directory, sectionTypeName);
      else
      {
        string fileName = section.SectionName.Substring(sectionTypeName.Length);

        if (fileName.StartsWith(ClassSettingAttribute.KeySectionNameSuffix))
          fileName = fileName.Substring(ClassSettingAttribute.KeySectionNameSuffix.Length);

        while (fileName.StartsWith("."))
          fileName = fileName.Substring(1);

        // A remainder made only of the suffix or dots falls back to the type name.
        if (fileName.Length == 0)
          fileName = sectionTypeName;

        directory = Path.Combine(directory, fileName);
      }

      // The extension is appended directly, with no separator added.
      return directory + extension;
    }

    public override void Delete(SectionStoreSpecification section)
    {
      string fileName = GetFileName(section);

      File.Delete(fileName);
    }

    public override string[] FindSections(SectionStoreSpecification section, int maxFilesToSearch, System.Comparison<System.IO.FileInfo> comparer)
    {
      string fileName = GetFileName(new SectionStoreSpecification(section.SectionName, section.SectionTypeName, section.IsEncrypted, section.StoreTypeName, section.Subdirectory));

      string directory = Path.GetDirectoryName(fileName);

      // Directory.GetFiles gets a directory that ends in a separator.
      if (!directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
        directory += Path.DirectorySeparatorChar;

      string pattern = Path.GetFileName(fileName);

      string[] files = Directory.GetFiles(directory, pattern);

      // Sorting by the comparer and removing from the front keeps the last maxFilesToSearch files.
      // For example, 10 files with a maximum of 3 drop the first 7. A null comparer, or a maximum
      // of zero or less, keeps every file.
      if ((comparer != null) && (maxFilesToSearch > 0) && (files.Length > maxFilesToSearch))
      {
        System.Collections.Generic.List<System.IO.FileInfo> fileInfos = new System.Collections.Generic.List<string>(files).ConvertAll<System.IO.FileInfo>(p => new System.IO.FileInfo(p));
        fileInfos.Sort(comparer);
        fileInfos.RemoveRange(0, fileInfos.Count - maxFilesToSearch);
        files = fileInfos.ConvertAll<string>(fi => fi.FullName).ToArray();
      }

      System.Collections.ArrayList sectionNames = new System.Collections.ArrayList();

      foreach (string file in files)
      {
        // Each file that fails to parse is logged at debug level and skipped, so the other files
        // are still searched.
        try
        {
          string sectionName = ReadSectionName(file);

          if (sectionName != null)
            sectionNames.Add(sectionName);
        }
        catch (System.Exception e)
        {
          EventLog.LogDebug("SingleSectionStore", "Unable to parse XML file " + file.ToString(), e.ToString());
        }
      }

      return (string[])sectionNames.ToArray(typeof(string));
    }

    /// <summary>
    /// Returns the first depth-1 element not named configSections, which is the section under the
    /// root, or null if there is none.
    /// </summary>
    private static string ReadSectionName(string path)
    {
      using (XmlReader reader = XmlReader.Create(path))
      {
        while (reader.Read())
        {
          if ((reader.NodeType == XmlNodeType.Element) && (reader.Depth == 1) && (reader.Name != "configSections"))
            return reader.Name;
        }
      }

      return null;
    }
    #endregion
  }
}
