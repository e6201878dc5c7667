/*
 * A cache-backed, file-based scheme that lists the caddy IDs relevant to a given bay count and
 * names each caddy's schedule.
 */
using System.Collections.Generic;
using WelmeVio.BA.BackupDestinations.Portable;

namespace WelmeVio.BA.BackupSchemes.Portable.HighRely
{
    public interface IHighRelyScheme : ICacheScheme, IFileBasedScheme
    {
        IEnumerable<CaddyId> GetRelevantCaddyIds(int numberBays);

        string GetCaddyScheduleName(CaddyId caddyId);
    }
}
