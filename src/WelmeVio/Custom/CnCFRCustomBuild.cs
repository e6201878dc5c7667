/*
 * Adapts the inherited build to French by overriding its culture name and splash image.
 */
using WelmeVio.Functional;
using WelmeVio.Software;
using System.Drawing;
using System.Resources;

namespace WelmeVio.Custom
{
    public class CnCFRCustomBuild : CnCCustomBuild
    {
        protected override string CustomCulture => "fr-FR";

        /// <summary>
        /// Builds a new Maybe around the French resource on every access.
        /// </summary>
        public override Maybe<Image> RestoreConsoleSlpashImage => new Maybe<Image>(Resources.RestoreConsoleWelcomeFR);
    }
}
