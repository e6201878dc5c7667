using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using WelmeVio.BackupEncryption.CryptoService;
using WelmeVio.BackupEncryption.Configuration;

namespace WelmeVio.BackupEncryption.StreamManagement
{
	/// <summary>
	/// Stream over an encrypted backend in which each encryption block is transformed independently
	/// with a provider chosen by its position; blocks never written are tracked as zero and are
	/// neither read nor decrypted.
	/// </summary>
	internal sealed class EncryptionAesStream : Stream, IFileStreamEx
	{
		private readonly byte [] blockZero;
		private readonly byte [] blockReadWrite1;
		private readonly byte [] blockReadWrite2;
		private readonly byte [] blockReadWrite3;
		private readonly byte [] blockReadWrite4;
		private readonly byte [] blockZeroEncrypted;
		/// <summary>
		/// One bit per encryption block; true means the backend holds real ciphertext for that
		/// block, false means it reads back as zeros without touching the backend.
		/// </summary>
		private readonly BitArray nonZeroBlocks;
		/// <summary>
		/// Lazy so that the factory runs, and its AES block size check fires, only on first use of
		/// the crypto service.
		/// </summary>
		private Lazy<IEncryptionAesCryptoService> cryptoService;
		private readonly Func<IEncryptionAesCryptoService> getCryptoServiceFactory;
		private readonly IEncryptionAesConfigurationProvider configurationProvider;
		private readonly IEncryptionAesStreamHelper streamHelper;
		private IFileStreamEx backendStream;

		private const int streamAccessSemaphoreTimeoutMs = 60000;

		private bool fileDataNeedsToFlush;

		// Configuration aliases
		private int EncryptionBlockSizeBytes { get { return configurationProvider.EncryptionBlockSizeBytes; } }
		/// <summary>
		/// Must be a multiple of EncryptionBlockSizeBytes; the constructor enforces this.
		/// </summary>
		private long KeyScopeBlockSizeBytes { get { return configurationProvider.KeyScopeBlockSizeBytes; } }
		private int EncryptionMaxBufferSizeBytes { get { return configurationProvider.EncryptionMaxBufferSizeBytes; } }
		private int EncryptionMinSizeBytesToInvokeParallel { get { return configurationProvider.EncryptionMinSizeBytesToInvokeParallel; } }

		public EncryptionAesStream(Func<IEncryptionAesCryptoService> getCryptoServiceFactory, IEncryptionAesConfigurationProvider configurationProvider,
			IEncryptionAesStreamHelper streamHelper, IFileStreamEx backendStream)
		{
			this.getCryptoServiceFactory = getCryptoServiceFactory;
			if (getCryptoServiceFactory == null)
				throw new ArgumentNullException("getCryptoServiceFactory");
			cryptoService = new Lazy<IEncryptionAesCryptoService>(CreateCryptoService);

			this.configurationProvider = configurationProvider;
			this.streamHelper = streamHelper;

			this.backendStream = backendStream;
			if (backendStream == null)
				throw new ArgumentNullException("backendStream");

			// Filesystem block for storing the stream's zero/non-zero information.
			// Usually 512b or 4Kb. Any value with power of 2 can be used.
			// Larger key scope block sizes lead to larger buffers in worst case.
			if ((KeyScopeBlockSizeBytes % EncryptionBlockSizeBytes) != 0)
				throw new ArgumentException(string.Format("Key scope block size ({0} bytes) " +
					"must be a multiple of encryption block size ({1} bytes).", KeyScopeBlockSizeBytes, EncryptionBlockSizeBytes));

			if ((EncryptionMaxBufferSizeBytes % EncryptionBlockSizeBytes) != 0)
				throw new ArgumentException(string.Format("The max buffer size ({0} bytes) " +
					"must be a multiple of encryption block size ({1} bytes).", EncryptionMaxBufferSizeBytes, EncryptionBlockSizeBytes));

			// Initial non-zero block array
			// Initialized to the length of backend stream
			this.nonZeroBlocks = new BitArray(GetNumberOfBlocks(this.backendStream.Length), true);

			// Kept all zero; it is the plaintext source for zero blocks and for padding past the
			// end of the data.
			this.blockZero = new byte[EncryptionBlockSizeBytes];
			this.blockReadWrite1 = new byte[EncryptionBlockSizeBytes];
			this.blockReadWrite2 = new byte[EncryptionBlockSizeBytes];
			// Sized to the max buffer so parallel reads and writes, and the IntPtr overloads, can
			// chunk through it.
			this.blockReadWrite3 = new byte[EncryptionMaxBufferSizeBytes];
			this.blockReadWrite4 = new byte[EncryptionMaxBufferSizeBytes];
			this.blockZeroEncrypted = new byte[EncryptionBlockSizeBytes];
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && this.backendStream != null)
				{
					try
					{
						// Flush runs before the backend is disposed so that blocks still marked
						// zero are encrypted and written out.
						Flush();
					}
					finally
					{
						this.backendStream.Dispose();
					}
				}
			}
			finally
			{
				// Cleared even if Flush throws; after disposal the properties dereference null.
				this.backendStream = null;
				base.Dispose(disposing);
			}
		}

		public override bool CanRead
		{
			get { return this.backendStream.CanRead; }
		}

		public override bool CanSeek
		{
			get { return this.backendStream.CanSeek; }
		}

		public override bool CanWrite
		{
			get { return this.backendStream.CanWrite; }
		}

		public override long Length
		{
			get
			{
				// An empty backend has no metadata worth reading, so the crypto service is not
				// created just to report a length.
				if (this.backendStream.Length == 0)
					return 0;
				// The user length comes from the metadata, because the backend is padded to whole
				// encryption blocks.
				return this.cryptoService.Value.MetaFile.UserDataLengthBytes;
			}
		}

		public override long Position
		{
			get { return this.backendStream.Position; }
			set { this.backendStream.Position = value; }
		}

		public override void Flush()
		{
			// Does nothing when read-only, when the backend is empty, or when nothing was written
			// since the last flush.
			if (!this.CanWrite || this.backendStream.Length == 0 || !this.fileDataNeedsToFlush)
				return;

			// Ignore parallel encryption when flushing, to keep align with the original process.
			int nBlocks = GetNumberOfBlocks(this.backendStream.Length);
			long originalPosition = this.backendStream.Position;
			// Every block still marked zero is written as real ciphertext of zeros, which also
			// marks it non-zero, so after a flush the backend holds no gaps.
			for (long iBlock = 0; iBlock < nBlocks; iBlock++)
			{
				var positionCur = this.streamHelper.GetEncryptionBlockStartPositionFromBlockIndex(iBlock);
				// Encrypt all zero blocks due to the reason that the encryption is context-sensitive.
				if (!IsZeroBlock(positionCur))
					continue;
				// The content is still zero, do encryption for all blocks.
				EncryptAndWriteFullEncryptionBlock(blockZero, 0, blockZeroEncrypted, 0, positionCur);
			}
			this.backendStream.Seek(originalPosition, SeekOrigin.Begin);
			this.backendStream.Flush();
			this.fileDataNeedsToFlush = false;
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			return this.backendStream.Seek(offset, origin);
		}

		public override void SetLength(long length)
		{
			// The first call creates the crypto service even when the length is unchanged.
			if (this.cryptoService.Value.MetaFile.UserDataLengthBytes == length)
				return;

			int nBlocksNew = GetNumberOfBlocks(length);
			this.nonZeroBlocks.Length = nBlocksNew;

			// Do not encrypt virtual things for this time, keep backward compatible and align result length to EncryptionBlockSizeBytes.
			long allowedBackendLength = (long)nBlocksNew * EncryptionBlockSizeBytes;

			this.backendStream.SetLength(allowedBackendLength);
			this.cryptoService.Value.MetaFile.UserDataLengthBytes = length;
			this.fileDataNeedsToFlush = true;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			StreamUtils.ValidateBufferArgs(buffer, offset, count);
			if (count == 0)
				return 0;

			// Note that the maximum offset is limited to user's available streaming data length.
			// Although the underlying disk device is playing block device mode.
			EncryptionAesStreamOperationParams operationParams =
				new EncryptionAesStreamOperationParams(this.backendStream.Position, count, streamHelper);

			// Previous endPosition is allowed to exceed the boundary of used region.
			// However, the read operation can only read the available region.
			// Therefore, we constrain our read operation within boundary.
			long maxPosition = (this.cryptoService.Value.MetaFile.UserDataLengthBytes) - 1;

			long startPosition = operationParams.StartPosition;
			long endPosition = operationParams.EndPosition;
			// Clips the request at the user data length: with 100 bytes of data, reading 50 from
			// position 80 gives endPosition 129 and maxPosition 99, so 30 bytes are cut and 20 are
			// returned.
			if (maxPosition < endPosition)
			{
				// Shrink the count accordingly.
				// Always do lightweight calculation to meet the required spec,
				// e.g. the same effect will be obtained regardless of whether endPosition exceeds maxPosition or not.
				long exceedingRange = endPosition - maxPosition;

				// Clamped at 0 so that reads starting past the end return nothing.
				count = Math.Max((int)(((long)count) - exceedingRange), 0);
			}

			// Read is allowed to exceed the boundary, return directly.
			if (count <= 0)
				return count;

			this.backendStream.Seek(operationParams.AlignedStartPosition, SeekOrigin.Begin);

			int bufferOffset = offset;
			int remainingCount = count;

			#region AlignedStartPosition

			// Handle the start unaligned block
			if (operationParams.AlignedStartPositionOffset != 0)
			{
				// Handle the first unaligned block if the requested start position is not aligned
				// to encryption blocks, that happens when we need to read from the middle of an
				// encryption block; continue the normal process of data decryption; An offset is
				// supplied to normal decryption procedure in order to get only the data of concern.
				ReadAndDecryptFullEncryptionBlock(blockReadWrite1, 0, blockReadWrite2, 0, operationParams.AlignedStartPosition);

				// Copies only up to the block end or the request end, whichever comes first.
				int bytesToCopy = Math.Min(EncryptionBlockSizeBytes - operationParams.AlignedStartPositionOffset, remainingCount);
				Buffer.BlockCopy(blockReadWrite2, operationParams.AlignedStartPositionOffset, buffer, bufferOffset, bytesToCopy);

				remainingCount -= bytesToCopy;
				bufferOffset += bytesToCopy;
			}
			#endregion

			#region Continue with the rest of the buffer
			while (remainingCount >= EncryptionBlockSizeBytes)
			{
				int sizeInBlocks = (remainingCount / EncryptionBlockSizeBytes) * EncryptionBlockSizeBytes;

				// A threshold of 0 or less turns the parallel path off.
				if (EncryptionMinSizeBytesToInvokeParallel > 0 && sizeInBlocks >= EncryptionMinSizeBytesToInvokeParallel)
				{
					// Do a parallel read.

					// Constraint the size by the size of temp buffer.
					sizeInBlocks = Math.Min(sizeInBlocks, blockReadWrite4.Length);

					// Captured once, because the closures below must not read the backend position
					// while tasks run.
					var streamPosition = this.backendStream.Position;

					// Read the data.
					ReadEncryptionBlocks(blockReadWrite4, 0, sizeInBlocks, streamPosition);

					// Decrypt.
					List<Action> actions = new List<Action>();
					for (var blockIndex = 0; blockIndex < sizeInBlocks / EncryptionBlockSizeBytes; blockIndex++)
					{
						// A per-iteration local, so each lambda captures its own offset instead of
						// the shared loop variable.
						int blockOffset = blockIndex * EncryptionBlockSizeBytes;
						actions.Add(() =>
						{
							// Each block is decrypted with the provider for its own backend
							// position, which is why the position, not the buffer index, is
							// passed.
							DecryptFullEncryptionBlock(blockReadWrite4, blockOffset, buffer, (int)(bufferOffset + blockOffset), streamPosition + blockOffset);
						});
					}
					Parallel.Invoke(actions.ToArray());
				}
				else
				{
					// Do a serial read.
					sizeInBlocks = EncryptionBlockSizeBytes;
					// Serial path handles exactly one block per iteration; ReadEncryptionBlocks
					// leaves the backend positioned after it.
					ReadAndDecryptFullEncryptionBlock(blockReadWrite1, 0, buffer, bufferOffset, this.backendStream.Position);
				}
				remainingCount -= sizeInBlocks;
				bufferOffset += sizeInBlocks;
			}
			#endregion

			#region Handle the unaligned block at the end

			if (remainingCount > 0)
			{
				// Handle the last unaligned block if the requested end position is not aligned
				// to encryption blocks as done with AlignedStartPosition
				ReadAndDecryptFullEncryptionBlock(blockReadWrite1, 0, blockReadWrite2, 0, this.backendStream.Position);
				Buffer.BlockCopy(blockReadWrite2, 0, buffer, bufferOffset, remainingCount);
			}
			#endregion

			// Restore the original position.
			long requestPosition = Math.Min(maxPosition, endPosition);
			// Leaves the position just past the last byte returned, whether or not the request was
			// clipped.
			this.backendStream.Seek(requestPosition + 1, SeekOrigin.Begin);

			return count;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			StreamUtils.ValidateBufferArgs(buffer, offset, count);

			if (count == 0)
				return;

			// Expand the stream length if needed.
			long virtualLength = Math.Max(this.backendStream.Length, this.backendStream.Position + count);

			// Expand the backed non-zero blocks array if needed.
			int nBlocksNew = GetNumberOfBlocks(virtualLength);

			// Make sure the nonZeroBlocks array is valid and synchronized with backendStream.
			if (this.nonZeroBlocks.Length < nBlocksNew)
				this.nonZeroBlocks.Length = nBlocksNew;

			EncryptionAesStreamOperationParams operationParams =
				new EncryptionAesStreamOperationParams(this.backendStream.Position, count, streamHelper);
			this.backendStream.Seek(operationParams.AlignedStartPosition, SeekOrigin.Begin);

			int bufferOffset = offset;
			int remainingCount = count;

			#region AlignedStartPosition

			// Same with AlignStartPosition, need to check alignment and perform read if it's not aligned.
			if (operationParams.AlignedStartPositionOffset != 0)
			{
				// Handle the start unaligned block
				ReadAndDecryptFullEncryptionBlock(blockReadWrite1, 0, blockReadWrite2, 0, operationParams.AlignedStartPosition);

				int bytesToCopy = Math.Min(EncryptionBlockSizeBytes - operationParams.AlignedStartPositionOffset, remainingCount);
				Buffer.BlockCopy(buffer, bufferOffset, blockReadWrite2, operationParams.AlignedStartPositionOffset, bytesToCopy);

				EncryptAndWriteFullEncryptionBlock(blockReadWrite2, 0, blockReadWrite1, 0, operationParams.AlignedStartPosition);
				remainingCount -= bytesToCopy;
				bufferOffset += bytesToCopy;
			}
			#endregion

			#region Continue with the rest of the buffer
			while (remainingCount >= EncryptionBlockSizeBytes)
			{
				int sizeInBlocks = (remainingCount / EncryptionBlockSizeBytes) * EncryptionBlockSizeBytes;

				if (EncryptionMinSizeBytesToInvokeParallel > 0 && sizeInBlocks >= EncryptionMinSizeBytesToInvokeParallel)
				{
					// Do a parallel write.

					// Constraint the size by the size of temp buffer.
					sizeInBlocks = Math.Min(sizeInBlocks, blockReadWrite4.Length);
					List<Action> actions = new List<Action>();

					// Captured before the tasks start; encryption runs in parallel into the temp
					// buffer and is written in one backend call afterwards.
					var streamPosition = this.backendStream.Position;
					for (var blockIndex = 0; blockIndex < sizeInBlocks / EncryptionBlockSizeBytes; blockIndex++)
					{
						int blockOffset = blockIndex * EncryptionBlockSizeBytes;
						actions.Add(() =>
						{
							EncryptFullEncryptionBlock(buffer, (int)(bufferOffset + blockOffset), blockReadWrite4, blockOffset, streamPosition + blockOffset);
						});
					}
					Parallel.Invoke(actions.ToArray());

					WriteFullEncryptionBlocks(blockReadWrite4, 0, sizeInBlocks, streamPosition);
				}
				else
				{
					// Do a serial write.
					sizeInBlocks = EncryptionBlockSizeBytes;
					EncryptAndWriteFullEncryptionBlock(buffer, bufferOffset, blockReadWrite1, 0, this.backendStream.Position);
				}
				remainingCount -= sizeInBlocks;
				bufferOffset += sizeInBlocks;
			}
			#endregion

			#region Handle the unaligned block at the end

			if (remainingCount > 0)
			{
				// Handle the last unaligned block if the requested end position is not aligned
				// to encryption blocks as done with AlignedStartPosition

				var lengthRemainder = virtualLength % EncryptionBlockSizeBytes;
				var lengthPadding = 0;

				// Make sure the physical length is aligned in block unit.
				if (lengthRemainder != 0)
				{
					// E.g. virtualLength 5000 with 4096-byte blocks gives remainder 904 and
					// padding 3192, so the backend grows to 8192.
					lengthPadding = EncryptionBlockSizeBytes - (int)lengthRemainder;
					var newBackendLength = virtualLength + lengthPadding;
					this.backendStream.SetLength(newBackendLength);
				}

				// Don't need to log zero block here since it will be taken care in ReadAndDecryptFullEncryptionBlock.
				// The zero block flags won't be changed anyway, a deliberately encryption operation is needed to re-sync
				// physical device.
				var position = this.backendStream.Position;
				// Read-modify-write of the last partial block keeps bytes beyond remainingCount
				// that already exist in the block.
				ReadAndDecryptFullEncryptionBlock(blockReadWrite1, 0, blockReadWrite2, 0, position);
				// Copy to block memory range 0~(length).
				Buffer.BlockCopy(buffer, bufferOffset, blockReadWrite2, 0, remainingCount);
				// Zeroing padding memory in range (length)~(EncryptionBlockSizeBytes).
				// That's essential to keep zero blocks intact.
				if (lengthPadding > 0)
				{
					var blockStartOffset = EncryptionBlockSizeBytes - lengthPadding;
					Buffer.BlockCopy(this.blockZero, 0, blockReadWrite2, blockStartOffset, lengthPadding);
				}
				EncryptAndWriteFullEncryptionBlock(blockReadWrite2, 0, blockReadWrite1, 0, position);
			}
			#endregion

			// Update the length if needed.
			long newVirtualLength = operationParams.EndPosition + 1;
			long oldVirtualLength = this.cryptoService.Value.MetaFile.UserDataLengthBytes;
			if (newVirtualLength > oldVirtualLength)
				this.cryptoService.Value.MetaFile.UserDataLengthBytes = newVirtualLength;

			// Restore the original position.
			this.backendStream.Seek(newVirtualLength, SeekOrigin.Begin);

			// Marks that Flush must materialise zero blocks and flush the backend.
			this.fileDataNeedsToFlush = true;
		}

		/// <summary>
		/// Unmanaged overload that chunks through blockReadWrite3; it stops early at end of data
		/// and returns the number of bytes copied.
		/// </summary>
		public int Read(IntPtr buffer, int count)
		{
			int remainingCount = count;
			int offset = 0;

			while (remainingCount > 0)
			{
				var readCount = Read(blockReadWrite3, 0, Math.Min(remainingCount, blockReadWrite3.Length));
				if (readCount <= 0)
					break;

				Marshal.Copy(blockReadWrite3, 0, IntPtr.Add(buffer, offset), readCount);

				remainingCount -= readCount;
				offset += readCount;
			}

			return offset;
		}

		/// <summary>
		/// Unmanaged overload that stages each chunk of at most EncryptionMaxBufferSizeBytes into
		/// blockReadWrite3.
		/// </summary>
		public void Write(IntPtr buffer, int count)
		{
			int remainingCount = count;
			int offset = 0;

			while (remainingCount > 0)
			{
				var writeCount = Math.Min(remainingCount, blockReadWrite3.Length);
				Marshal.Copy(IntPtr.Add(buffer, offset), blockReadWrite3, 0, writeCount);

				Write(blockReadWrite3, 0, writeCount);

				remainingCount -= writeCount;
				offset += writeCount;
			}
		}

		public void SetFileTime(DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
		{
			this.backendStream.SetFileTime(creationTime, lastAccessTime, lastWriteTime);
		}

		#region private methods

		private void SetNonZeroBlock(long position)
		{
			int index = (int)this.streamHelper.GetEncryptionBlockIndex(position);
			if (index >= this.nonZeroBlocks.Length)
				this.nonZeroBlocks.Length = (index + 1) * 2;
			nonZeroBlocks.Set(index, true);
		}

		/// <summary>
		/// Ceiling division: length 1 gives 1 block, a length of exactly one block gives 1, one
		/// byte more gives 2.
		/// </summary>
		private int GetNumberOfBlocks(long length)
		{
			if (length == 0)
				return 0;
			else
				return (int)((length - 1) / EncryptionBlockSizeBytes) + 1;
		}

		private bool IsZeroBlock(long position)
		{
			int index = (int)this.streamHelper.GetEncryptionBlockIndex(position);
			// Blocks beyond the bitmap count as zero.
			if (this.nonZeroBlocks.Length <= index)
				return true;
			return !this.nonZeroBlocks.Get(index);
		}

		private void EncryptFullEncryptionBlock(byte[] inputBuffer, int inputIndex, byte[] outputBuffer, int outputIndex, long position)
		{
			AssertStartOfEncryptionBlock(position);
			this.AESTransformEncryptionBlock(true, inputBuffer, inputIndex, outputBuffer, outputIndex, position);
		}

		private void WriteFullEncryptionBlocks(byte[] inputBuffer, int inputIndex, int bytesToWrite, long position)
		{
			AssertStartOfEncryptionBlock(position);
			AssertLengthOfEncryptionData(bytesToWrite);

			this.backendStream.Seek(position, SeekOrigin.Begin);
			this.backendStream.Write(inputBuffer, inputIndex, bytesToWrite);

			// Marks every block just written as non-zero, so later reads decrypt it.
			while (bytesToWrite > 0)
			{
				SetNonZeroBlock(position);
				bytesToWrite -= EncryptionBlockSizeBytes;
				position += EncryptionBlockSizeBytes;
			}
		}

		private void EncryptAndWriteFullEncryptionBlock(byte[] inputBuffer, int inputIndex, byte[] outputBuffer, int outputIndex, long position)
		{
			AssertStartOfEncryptionBlock(position);
			this.EncryptFullEncryptionBlock(inputBuffer, inputIndex, outputBuffer, outputIndex, position);
			this.WriteFullEncryptionBlocks(outputBuffer, outputIndex, EncryptionBlockSizeBytes, position);
		}

		private void ReadAndDecryptFullEncryptionBlock(byte[] inputBuffer, int inputIndex, byte[] outputBuffer, int outputIndex, long position)
		{
			AssertStartOfEncryptionBlock(position);
			this.ReadEncryptionBlocks(inputBuffer, inputIndex, EncryptionBlockSizeBytes, position);
			this.DecryptFullEncryptionBlock(inputBuffer, inputIndex, outputBuffer, outputIndex, position);
		}

		private void DecryptFullEncryptionBlock(byte[] inputBuffer, int inputIndex, byte[] outputBuffer, int outputIndex, long position)
		{
			AssertStartOfEncryptionBlock(position);
			// A zero block yields plaintext zeros without running AES, so unwritten ranges read as
			// zeros.
			if (IsZeroBlock(position))
			{
				Array.Clear(outputBuffer, outputIndex, EncryptionBlockSizeBytes);
				return;
			}
			this.AESTransformEncryptionBlock(false, inputBuffer, inputIndex, outputBuffer, outputIndex, position);
		}

		private void ReadEncryptionBlocks(byte[] inputBuffer, int inputIndex, int bytesToRead, long position)
		{
			AssertStartOfEncryptionBlock(position);
			AssertLengthOfEncryptionData(bytesToRead);

			bool readZero = true;

			// Check whether need to do real reading.
			{
				int remaining = bytesToRead;
				long positionIter = position;
				while (remaining > 0)
				{
					if (!IsZeroBlock(positionIter))
					{
						// Not all are zero, continue read process.
						readZero = false;
						break;
					}
					// Next block
					positionIter += EncryptionBlockSizeBytes;
					remaining -= EncryptionBlockSizeBytes;
				}
			}

			// All-zero ranges skip the backend read but still advance the position, as a real read
			// would.
			if (readZero)
			{
				this.backendStream.Seek(position + bytesToRead, SeekOrigin.Begin);
				return;
			}

			this.backendStream.Seek(position, SeekOrigin.Begin);

			int remainingCount = bytesToRead;
			int offset = 0;
			while (remainingCount > 0)
			{
				int readCount = this.backendStream.Read(inputBuffer, inputIndex + offset, remainingCount);
				// A short backend read means the data is truncated, so this throws instead of
				// returning partial ciphertext.
				if (readCount <= 0)
					throw new IOException(string.Format("Unable to read the requested number of bytes from stream - requested {0}, read {1} instead.", remainingCount, offset));
				remainingCount -= readCount;
				offset += readCount;
			}
		}

		private void AESTransformEncryptionBlock(bool toEncrypt, byte[] inputBuffer, int inputIndex, byte[] outputBuffer, int outputIndex, long position)
		{
			if (inputBuffer.Length < EncryptionBlockSizeBytes || outputBuffer.Length < EncryptionBlockSizeBytes)
				throw new ArgumentException(
					string.Format("{0}.Length={1} and ", "inputBuffer", inputBuffer.Length) +
					string.Format("{0}.Length={1} ", "outputBuffer", outputBuffer.Length) +
					string.Format("must not be smaller than {0}={1}", "EncryptionBlockSizeBytes", EncryptionBlockSizeBytes));

			// The provider depends on the block position; it is returned to the pool even if the
			// transform throws.
			AesCryptoServiceProvider cryptoServiceProvider = this.cryptoService.Value.RequestCryptoServiceProviderFromPool(position);
			try
			{
				using (var transformerKey = toEncrypt ? cryptoServiceProvider.CreateEncryptor() : cryptoServiceProvider.CreateDecryptor())
				{
					// Only EncryptionBlockSizeBytes bytes are transformed, which is valid only
					// because that size is a multiple of the AES block size, checked in
					// CreateCryptoService.
					transformerKey.TransformBlock(inputBuffer, inputIndex, EncryptionBlockSizeBytes, outputBuffer, outputIndex);
				}
			}
			finally
			{
				this.cryptoService.Value.ReturnCryptoServiceProviderToPool(cryptoServiceProvider);
			}
		}

		private void AssertStartOfEncryptionBlock(long position, [CallerMemberName] string methodName = "")
		{
			if ((position % EncryptionBlockSizeBytes) != 0)
				throw new IOException(string.Format("Failed assertion in '{0}' - Position {1} is not at start of encryption block ({2}={3})",
					methodName, position, "EncryptionBlockSizeBytes", EncryptionBlockSizeBytes));
		}

		private void AssertLengthOfEncryptionData(int length, [CallerMemberName] string methodName = "")
		{
			if ((length % EncryptionBlockSizeBytes) != 0)
				throw new IOException(string.Format("Failed assertion in '{0}' - Length {1} is not multiple of encryption block size ({2}={3})",
					methodName, length, "EncryptionBlockSizeBytes", EncryptionBlockSizeBytes));
		}

		private IEncryptionAesCryptoService CreateCryptoService()
		{
			var cryptoServiceResult = this.getCryptoServiceFactory();
			if (cryptoServiceResult == null)
				throw new InvalidOperationException("The cryptoService is not initialized.");

			// Encryption block size must be a multiple of AES block size. Ensured here.
			if ((EncryptionBlockSizeBytes % cryptoServiceResult.AESBlockSizeBytes) != 0)
				throw new ArgumentException(
					string.Format("Encryption block size ({0} bytes) must be a multiple of AES cipher block size ({1} bytes).",
						EncryptionBlockSizeBytes, cryptoServiceResult.AESBlockSizeBytes));

			return cryptoServiceResult;
		}
		#endregion //private methods
	}
}
