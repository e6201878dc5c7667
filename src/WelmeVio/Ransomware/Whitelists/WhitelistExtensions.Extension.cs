using System.IO;
using System.Linq;
using WelmeVio.Ransomware.Extensions;

namespace WelmeVio.Ransomware.Whitelists
{
    public static partial class WhitelistExtensions
    {
        /// <summary>
        /// Extensions are held without the dot, as in the rule definitions ("tmp" whitelists
        /// "a.tmp"), and compared ignoring case.
        /// </summary>
        private static bool MatchesExtension(this IWhitelist whitelist, string filePath)
        {
            string fileName = Path.GetFileName(filePath);

            return whitelist[WhitelistCategory.Extension].Any(e => fileName.HasExtension(e));
        }
    }
}
