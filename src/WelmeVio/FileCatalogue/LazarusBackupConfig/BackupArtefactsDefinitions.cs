/*
 * String constants: artefacts and catalogue file-name prefixes, plus one infix.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LazarusBackupConfig {
    public static class BackupArtefactsDefinitions {
        public const string ArtefactsFilenamePrefix = "Artefacts_";
        public const string CatalogueFilenamePrefix = "Catalogue_";
        public const string VmdInfix = "_vmd.";
    }
}
