namespace WelmeVio.BA.BackupDestinations.Portable.Controls {
    [WelmeVio.Settings.SettingContextAttribute("Removable hard drive options, used in the wizard and when editing REV and Quikstor destinations", "REV_detect.jpg")]
    public sealed partial class RemovableDiskDriveOptionsControl {
        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "txtLocalPath",
                "Validator",
                "FieldDescription"})]
        private static string lsTxtLocalPathValidatorFieldDescription = "Path on drive";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "cboDriveLetter",
                "Validator",
                "FieldDescription"})]
        private static string lsCboDriveLetterValidatorFieldDescription = "Drive letter";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "txtUNCPath",
                "Validator",
                "FieldDescription"})]
        private static string lsTxtUNCPathValidatorFieldDescription = "UNC path to drive";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "radLocal",
                "Text"})]
        private static string lsRadLocalText = "Locally - directly to this computer";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "radRemote",
                "Text"})]
        private static string lsRadRemoteText = "Remotely - to another computer, and shared over the network";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "lblDrive",
                "Text"})]
        private static string lsLblDriveText = "Drive letter:";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "lblUNC",
                "Text"})]
        private static string lsLblUNCText = "UNC path to drive:";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "chkEject",
                "Text"})]
        private static string lsChkEjectText = "Eject the disk after each backup";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "lblWhere",
                "Text"})]
        private static string lsLblWhereText = "How is your drive connected?";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "refreshButton",
                "Text"})]
        private static string lsRefreshButtonText = "&Detect";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "browseUNCButton",
                "Text"})]
        private static string lsBrowseUNCButtonText = "Browse...";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "chkNTFSCompression",
                "Text"})]
        private static string lsChkNTFSCompressionText = "Turn on NTFS Compression";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "lblPath",
                "Text"})]
        private static string lsLblPathText = "Path on drive:";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "btnBrowseLocal",
                "Text"})]
        private static string lsBtnBrowseLocalText = "...";

        [WelmeVio.Globalization.TargetedLocalizedSettingAttribute(new string[] {
                "btnInsertVariable",
                "Text"})]
        private static string lsBtnInsertVariableText = "&Insert variable...";

        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static System.String lsPleaseSelectThePathToYourREVDrive=@"Please select the path to your REV drive.";

        [WelmeVio.Globalization.LocalizedSettingAttribute]
        private static System.String lsPleaseSelectThePathToYourRemovableHardDrive=@"Please select the path to your removable hard drive.";
    }
}
