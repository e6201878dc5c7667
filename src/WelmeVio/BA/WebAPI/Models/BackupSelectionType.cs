/*
 * Kinds of backup selection, numbered from 0 in declaration order; the AutoMapper profile maps
 * them to engine selection classes.
 */
namespace WelmeVio.BA.WebAPI.Models
{
  public enum BackupSelectionType
  {
    Volumes = 0,
    FilesAndFolders,
    VSS,
    System,
    Job,
  }
}
