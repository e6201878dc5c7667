/*
 * Archive formats, with notSet as the zero default before one is chosen.
 */
namespace WelmeVio.SupportedApplications.SevenZip {
public enum ArchiveType { notSet, sevenZip, zip, gzip, bzip2, tar }
}
