namespace WelmeVio.BackupEncryption.StreamManagement
{
	/// <summary>
	/// The stretch a read or write covers: from StartPosition to EndPosition (inclusive), and the
	/// start of the encryption block StartPosition falls in.
	/// </summary>
	internal class EncryptionAesStreamOperationParams
	{
		public EncryptionAesStreamOperationParams(long startPosition, int count, IEncryptionAesStreamHelper streamHelper)
		{
			StartPosition = startPosition;
			EndPosition = startPosition + count - 1;
			AlignedStartPosition = streamHelper.GetEncryptionBlockStartPositionFromBlockIndex(streamHelper.GetEncryptionBlockIndex(startPosition));
			AlignedStartPositionOffset = (int)(startPosition - AlignedStartPosition);
		}

		public long StartPosition { get; private set; }
		public long EndPosition { get; private set; }
		public long AlignedStartPosition { get; private set; }
		public int AlignedStartPositionOffset { get; private set; }
	}
}
