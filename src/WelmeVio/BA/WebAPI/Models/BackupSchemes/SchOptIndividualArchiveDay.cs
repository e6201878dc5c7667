/*
 * Pairs an archive-day choice with a day of the week for one archiving level.
 */
using System;
using WelmeVio.Scheduling;

namespace WelmeVio.BA.WebAPI.Models.BackupSchemes
{
public class SchOptIndividualArchiveDay
{
    public ArchiveDayEnum ArchiveDay { get; set; }
    public DayOfWeek ArchiveDayOfWeek { get; set; }
}
}
