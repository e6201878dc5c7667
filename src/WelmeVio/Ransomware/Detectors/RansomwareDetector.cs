using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelmeVio.Ransomware.Engines;
using WelmeVio.Ransomware.Playlists.Common;
using WelmeVio.Ransomware.Rules.Common;

namespace WelmeVio.Ransomware.Detectors
{
    public class RansomwareDetector : IRansomwareDetector
    {
        private readonly IPlaylistLoader playlistLoader;
        private readonly IRuleGroupRunnerFactory ruleGroupRunnerFactory;
        private readonly IRuleEngine ruleEngine;

        public RansomwareDetector(
            IPlaylistLoader playlistLoader,
            IRuleGroupRunnerFactory ruleGroupRunnerFactory,
            IRuleEngine ruleEngine)
        {
            this.playlistLoader = playlistLoader;
            this.ruleGroupRunnerFactory = ruleGroupRunnerFactory;
            this.ruleEngine = ruleEngine;
        }

        public IOverallResult DetectRansomware(RansomwareDetectorOptions options)
        {
            // Validation runs before the playlist is loaded, so bad options fail without loading
            // any rules.
            ValidateOptions(options);

            IPlaylist playlist = playlistLoader.LoadPlaylist(options.Playlist);
            // Stored on the options so the engine sees the loaded playlist's settings.
            options.PlaylistOptions = playlist.Options;

            var ruleGroupRunners = new List<IRuleGroupRunner>();
            foreach (RuleGroup ruleGroup in playlist.RuleGroups)
            {
                ruleGroupRunners.Add(ruleGroupRunnerFactory.CreateRuleGroupRunner(ruleGroup));
            }

            return ruleEngine.RunRules(ruleGroupRunners, options);
        }

        private void ValidateOptions(RansomwareDetectorOptions options)
        {
            string outputXmlFile = options.OutputXmlFile;
            // The extension check ignores case, so ".XML" is accepted.
            if (outputXmlFile != null && Path.GetExtension(outputXmlFile).ToLower() != ".xml")
            {
                throw new ArgumentException($"Output XML file '{outputXmlFile}' does not have .xml extension");
            }

            // A rescan may not take explicit paths; a null or empty list is allowed.
            if (options.Rescan && options.Paths != null && options.Paths.Any())
            {
                throw new ArgumentException("Rescan and Paths options are mutually exclusive");
            }
        }
    }
}
