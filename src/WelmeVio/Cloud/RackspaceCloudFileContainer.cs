/*
 * Wraps a Rackspace CloudFilesProvider for one named container, with blocking object operations
 * and async versions of them. Every blocking method calls the provider and turns any failure into
 * a CloudException through the provider-level WrapException. Most async methods first take the
 * SemaphoreSlim passed in, then run the blocking call on the thread pool, so that semaphore limits
 * how many provider calls run at once. Listing pages through names, using the last name of each
 * page as the marker for the next request. Bulk deletes send names in batches of at most 10000.
 */
using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.ErrorHandling;
using WelmeVio.Functional;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using net.openstack.Core.Domain;
using net.openstack.Core.Exceptions.Response;
using net.openstack.Providers.Rackspace;

namespace WelmeVio.Cloud
{
	class RackspaceCloudFileContainer : CloudFileContainerBase, ICloudFileContainer, ICloudFileContainerAsync
	{
		private readonly string containerName;
		private readonly CloudFilesProvider cfp;
		private readonly SemaphoreSlim semaphore;
		/// <summary>
		/// Upper bound on names per DeleteObjects request: 25000 names go out as batches of 10000,
		/// 10000 and 5000.
		/// </summary>
		private const int _DeleteObjectsBatchSize = ((10000));

		public RackspaceCloudFileContainer(
			CloudFilesProvider cfp,
			SemaphoreSlim semaphore,
			string containerName) 
		{
			this.cfp = cfp;
			this.semaphore = semaphore;
			this.containerName = containerName;
		}

		public void CreateObject(string objectName, Stream inputStream)
		{
			try
			{
				// The data is uploaded under a random name in "tmp/" and then moved, so the object
				// shows up under objectName only after the whole upload call has returned.
				var tempObjectName = "tmp/" + Path.GetRandomFileName();
				cfp.CreateObject(container: containerName, stream: inputStream, objectName: tempObjectName);
				cfp.MoveObject(
					sourceContainerName: containerName, sourceObjectName: tempObjectName,
					destinationContainerName: containerName, destinationObjectName: objectName);
			}
			catch (Exception ex)
			{
				// A failure in either the upload or the move is reported as one CloudException
				// that names the container and the target object.
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.CreateObject(containerName={0}, objectName={1})", containerName, objectName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public void DeleteObject(string objectName)
		{
			try
			{
				cfp.DeleteObject(objectName: objectName, container: containerName);
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.DeleteObject(containerName={0}, objectName={1})", containerName, objectName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public void DeleteObjects(IEnumerable<string> objectNames)
		{
			try
			{
				// Batches are sent one after another. If one batch throws, no later batch is sent,
				// and the names in earlier batches stay deleted.
				foreach (var objectNamesBatch in objectNames.Chunk(_DeleteObjectsBatchSize))
				{
					cfp.DeleteObjects(container: containerName, objectNames: objectNamesBatch);
				}
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.DeleteObjects(containerName={0})", containerName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public void GetObject(string objectName, Stream outputStream)
		{
			try
			{
				cfp.GetObject(container: containerName, objectName: objectName, outputStream: outputStream);
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.GetObject(containerName={0}, objectName={1})", containerName, objectName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public bool ObjectExists(string objectName)
		{
			try
			{
				// Existence is tested with a metadata request. Only ItemNotFoundException means
				// the object is absent; any other error is wrapped and thrown rather than read as
				// false.
				cfp.GetObjectMetaData(container: containerName, objectName: objectName);
			}
			catch (ItemNotFoundException)
			{
				return false;
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.ObjectExists(containerName={0}, objectName={1})", containerName, objectName),
					CloudException.DoNotRethrowOperationCancellation);
			}

			return true;
		}

		/// <summary>
		/// Iterator yielding one page of names per provider request. Each request starts after the
		/// last name of the previous page, for example marker "a/9" returns the names after "a/9".
		/// The loop ends once a page comes back empty, and that empty page is still yielded.
		/// </summary>
		private IEnumerable<IEnumerable<string>> listObjectsHelper(string prefix)
		{
			var provider = cfp;
			string lastObject = null;
			while (true)
			{
				IEnumerable<string> result = provider.ListObjects(
					container: containerName,
					prefix: prefix,
					marker: lastObject
					)
					.Select(o => o.Name)
					.ToLazyList();

				yield return result;

				lastObject = result.LastOrDefault();
				if (string.IsNullOrEmpty(lastObject)) yield break;
			}

		}

		public IEnumerable<string> ListObjects(string prefix)
		{
			try
			{
				// listObjectsHelper is an iterator, so its provider requests start only when the
				// pages are enumerated, not when this line runs.
				return listObjectsHelper(prefix).Flatten();
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.ListObjects(containerName={0})", containerName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public void DeleteContainer()
		{
			try
			{
				// deleteObjects: true removes the contents first, which lets a non-empty container
				// be deleted; IsDeleteContainerAsyncSupportsNonEmptyContainer relies on this.
				cfp.DeleteContainer(container: containerName, deleteObjects: true);
			}
			catch (Exception ex)
			{
				throw WrapException(ex, string.Format("RackspaceCloudFileContainer.DeleteContainer(containerName={0})", containerName),
					CloudException.DoNotRethrowOperationCancellation);
			}
		}

		public async Task GetObjectAsync(string objectName, Stream outputStream, CancellationToken cancellationToken)
		{
			// The semaphore slot is held until the blocking call finishes. The token can cancel
			// the wait for the slot, or the task before it starts, but not the provider call once
			// it is running.
			using (await semaphore.UseAsync(cancellationToken))
				await Task.Run(() => GetObject(objectName, outputStream), cancellationToken);
		}

		public async Task CreateObjectAsync(string objectName, Stream inputStream, CancellationToken cancellationToken)
		{
			using (await semaphore.UseAsync(cancellationToken))
				await Task.Run(() => CreateObject(objectName, inputStream), cancellationToken);
		}

		public async Task<bool> ObjectExistsAsync(string objectName, CancellationToken cancellationToken)
		{
			using (await semaphore.UseAsync(cancellationToken))
				return await Task.Run(() => ObjectExists(objectName), cancellationToken);
		}

		public async Task DeleteObjectAsync(string objectName, CancellationToken cancellationToken)
		{
			using (await semaphore.UseAsync(cancellationToken))
				await Task.Run(() => DeleteObject(objectName), cancellationToken);
		}

		public async Task DeleteObjectsAsync(IEnumerable<string> objectNames, CancellationToken cancellationToken, ConcurrentDictionary<string, Exception> deletionErrors = null)
		{
			// Every batch starts at once and then waits for its own semaphore slot. WhenAll
			// completes only after all batches finish, and it faults if any batch failed.
			await Task.WhenAll(
				objectNames
					.Chunk(_DeleteObjectsBatchSize)
					.Select(async o =>
					{
						using (await semaphore.UseAsync(cancellationToken))
							try
							{
								await Task.Run(() =>
								{
									cfp.DeleteObjects(container: containerName, objectNames: o);
								}, cancellationToken);
								return;
							}
							catch (Exception ex)
							{
								throw WrapException(ex, string.Format("RackspaceCloudFileContainer.DeleteObjectsAsync(containerName={0})", containerName),
									CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
							}
					}));
		}

		public async Task<IEnumerable<string>> ListObjectsAsync(string prefix, CancellationToken cancellationToken)
		{
			// One semaphore slot is held for the whole paging loop, and all names are gathered
			// into memory before returning.
			using (await semaphore.UseAsync(cancellationToken))
				try
				{
					var result = new List<string>();

					foreach (var objectNamesBatch in listObjectsHelper(prefix))
					{
						// Cancellation is checked between pages, so a cancel takes effect after at
						// most one more provider request.
						cancellationToken.ThrowIfCancellationRequested();
						result.AddRange(objectNamesBatch);
					}

					return result;
				}
				catch (Exception ex)
				{
					throw WrapException(ex, string.Format("RackspaceCloudFileContainer.ListObjectsHelperAsync(containerName={0}, prefix={1})", containerName, prefix),
						CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
				}
		}

		public async Task<IEnumerable<string>> ListObjectsByMarkerAsync(string prefix, CancellationToken cancellationToken, IListObjectsAsyncToken markerToken)
		{
			 return await ListObjectsAsync(prefix, cancellationToken);
		}

		public async Task DeleteContainerAsync(CancellationToken cancellationToken)
		{
			using (await semaphore.UseAsync(cancellationToken))
				await Task.Run(() => DeleteContainer(), cancellationToken);
		}

		public Task<bool> CheckLifecycleConfiguration(CancellationToken cancellationToken)
		{
			// Returns true without making any request to the provider.
			return Task.FromResult(true);
		}

		public async Task<Unit> GetObjectAsync(CloudObjectName objectName, Stream outputStream, CancellationToken cancellationToken)
		{
			await GetObjectAsync(objectName.Name, outputStream, cancellationToken);
			return Unit.Instance;
		}

		public async Task<CloudObjectMetadata> CreateObjectAsync(string objectName, CreateObjectAsyncArgs objectArgs, CancellationToken cancellationToken)
		{
			// The size is worked out from the stream: it is the length after the upload minus the
			// position before it. A seekable stream at position 100 with length 1100 gives 1000; a
			// stream that cannot seek gives 0.
			var start = objectArgs.InputStream.CanSeek ? objectArgs.InputStream.Position : 0;
			await CreateObjectAsync(objectName, objectArgs.InputStream, cancellationToken);
			return new CloudObjectMetadata(objectArgs.InputStream.CanSeek ? objectArgs.InputStream.Length - start : 0);
		}

		public override async Task<CloudObjectMetadata> GetObjectMetadataAsync(CloudObjectName objectName, CancellationToken cancellationToken)
		{
			using (await semaphore.UseAsync(cancellationToken))
				try
				{
					var metaData = await Task.Run(() => cfp.GetObjectMetaData(container: containerName, objectName: objectName.Name), cancellationToken);
					// The object size comes from the Content-Length metadata value, parsed as a
					// long.
					return new CloudObjectMetadata(long.Parse(metaData["Content-Length"]));
				}
				catch (Exception ex)
				{
					throw WrapException(ex, string.Format("RackspaceCloudFileContainer.GetObjectMetadataAsync(containerName={0}, objectName={1})", containerName, objectName.Name),
						CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
				}
		}

		public async Task<Unit> DeleteObjectAsync(CloudObjectName objectName, IDeleteObjectAsyncToken token, CancellationToken cancellationToken)
		{
			await DeleteObjectAsync(objectName.Name, cancellationToken);
			return Unit.Instance;
		}

		/// <summary>
		/// One page per round, the last name of a page kept in token.Marker as the place to go on
		/// from (null at the end); a single-batch token stops after one page.
		/// </summary>
		public async Task ListObjectsAsync(string prefix, CancellationToken cancellationToken, ListObjectsAsyncKind listKind, IListObjectsAsyncToken token)
		{
			using (await semaphore.UseAsync(cancellationToken))
				try
				{
					do
					{
						// A null marker makes the request start at the beginning of the container.
						// ToList runs inside Task.Run, so the request and its enumeration happen
						// on the thread pool.
						var page = await Task.Run(() => cfp.ListObjects(container: containerName, prefix: prefix, marker: token.Marker as string).ToList(), cancellationToken);
						foreach (var storageObject in page)
							token.Add(storageObject.Name, new CloudObjectMetadata(storageObject.Bytes));
						// A page ending with "b/3" sets the marker to "b/3" for the next round. An
						// empty page sets it to null, which ends the loop.
						token.Marker = page.Count == 0 ? null : page[page.Count - 1].Name;
					} while (token.Marker != null && !token.IsSingleBatch);
				}
				catch (Exception ex)
				{
					throw WrapException(ex, string.Format("RackspaceCloudFileContainer.ListObjectsAsync(containerName={0}, prefix={1})", containerName, prefix),
						CloudException.RethrowOperationCancellationIfCancelled(cancellationToken));
				}
		}

		public Task DeleteContainerAsync(CancellationToken cancellationToken, IDeleteObjectsAsyncToken token)
		{
			return DeleteContainerAsync(cancellationToken);
		}

		/// <summary>
		/// The container's objects go with it (DeleteContainer with deleteObjects).
		/// </summary>
		public override bool IsDeleteContainerAsyncSupportsNonEmptyContainer => true;

		/// <summary>
		/// Each read returns a new CloudSettings instance.
		/// </summary>
		public ICloudSettings ProviderSpecificSettings { get { return new CloudSettings(); } }

		public KeyGenerationState KeyGenerationState { get; set; }

		/// <summary>
		/// Passes the exception straight to RackspaceCloudFileProvider.WrapException. Logging of
		/// the wrapped exception is on unless a caller turns it off.
		/// </summary>
		static CloudException WrapException(Exception e, string message, ExceptionFilter exceptionFilter, bool logWrappedException = true)
		{
			return RackspaceCloudFileProvider.WrapException(e, message, exceptionFilter, logWrappedException);
		}
	}
}
