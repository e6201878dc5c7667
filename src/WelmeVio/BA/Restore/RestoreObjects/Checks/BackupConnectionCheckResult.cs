namespace WelmeVio.BA.Restore.RestoreObjects.Checks
{
	using WelmeVio.BA.Images;
	using WelmeVio.Globalization;

	/// <summary>
	/// What the connection check found: the destination's own message of its last test.
	/// </summary>
	public partial class BackupConnectionCheck
	{
		string resultMessage = string.Empty;

		public string ResultMessage
		{
			get { return resultMessage; }
		}

		static string ImageTypeToString(ResultImagesType resultType)
		{
			return LocalizedEnums.ToString(resultType);
		}
	}
}
