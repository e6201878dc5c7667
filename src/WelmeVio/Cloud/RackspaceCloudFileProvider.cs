/*
 * Adapts a Rackspace Cloud Files client to the provider interfaces, so callers can create, look up
 * and list containers in both blocking and asynchronous forms. The async methods first take a slot
 * from a semaphore sized to the connection limit, then run the same blocking helpers on the thread
 * pool. Each container handle returned here gets the same client and semaphore, so it shares that
 * limit. Listing pages through the server by marker. Failures are rethrown as CloudException,
 * carrying an HTTP status when one is known.
 */
using net.openstack.Core.Domain;
using net.openstack.Core.Exceptions;
using net.openstack.Core.Exceptions.Response;
using net.openstack.Providers.Rackspace;

using WelmeVio.Async;
using WelmeVio.Cloud.Exceptions;
using WelmeVio.ErrorHandling;
using WelmeVio.Functional;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;

namespace WelmeVio.Cloud
{
  class RackspaceCloudFileProvider : ICloudFileProvider, ICloudFileProviderAsync
  {
    private readonly CloudFilesProvider cfp;
    /// <summary>
    /// Caps concurrent async operations at connectionLimit and is handed to every container created
    /// here; the synchronous methods do not take it.
    /// </summary>
    private readonly SemaphoreSlim semaphore;

    public RackspaceCloudFileProvider(string username, string apiKey, int connectionLimit)
    {
      try
      {
        cfp = new CloudFilesProvider(new CloudIdentity { Username = username, APIKey = apiKey });
        cfp.ConnectionLimit = connectionLimit;
        // Initial and maximum counts both equal the client's connection limit, so waiters queue
        // once that many async calls are running.
        semaphore = new SemaphoreSlim(connectionLimit, connectionLimit);
      }
      catch (Exception e)
      {
        // Constructor failures are wrapped with the username for context, and operation
        // cancellation is not rethrown as such.
        throw WrapException(e,
                            string.Format("RackspaceCloudFileProvider.ctor {0}", username),
                            CloudException.DoNotRethrowOperationCancellation);
      }
    }

    /// <summary>
    /// Defaults to 100 concurrent connections for both the client and the semaphore.
    /// </summary>
    public RackspaceCloudFileProvider(string username, string apiKey) : this(username, apiKey, 100) { }

    private RackspaceCloudFileContainer createContainerHelper(string containerName)
    {
      try
      {
        // The container handle is built only after the create call returns without throwing, so a
        // failed create never yields a handle.
        cfp.CreateContainer(containerName);
        return new RackspaceCloudFileContainer(cfp, semaphore, containerName);
      }
      catch(Exception e)
      {
        throw WrapException(e,
                            string.Format("RackspaceCloudFileProvider.CreateContainer({0})", containerName),
                            CloudException.DoNotRethrowOperationCancellation);
      }
    }

    public ICloudFileContainer CreateContainer(string containerName)
    {
      return createContainerHelper(containerName);
    }

    public async Task<ICloudFileContainerAsync> CreateContainerAsync(string containerName, CancellationToken cancellationToken)
    {
      // The slot is held until the pool task finishes; the token can only stop the task before it
      // starts, not interrupt the blocking call.
      using (await semaphore.UseAsync(cancellationToken))
      {
        return await Task.Run(() => createContainerHelper(containerName),
                              cancellationToken);
      }
    }
        
    public Maybe<RackspaceCloudFileContainer> getContainerHelper(string containerName)
    {
      try
      {
        // The metadata request serves as an existence probe; its result is discarded and only
        // whether it throws matters.
        cfp.GetContainerMetaData(containerName);
      }
      catch (ItemNotFoundException)
      {
        // A not-found response becomes the null container here instead of an error; every other
        // failure is wrapped and thrown.
        return (RackspaceCloudFileContainer)null;
      }
      catch (Exception e)
      {
        throw WrapException(e,
                            string.Format("RackspaceCloudFileProvider.GetContainer({0})", containerName),
                            CloudException.DoNotRethrowOperationCancellation);
      }
      return new RackspaceCloudFileContainer(cfp, semaphore, containerName);
    }

    public Maybe<ICloudFileContainer> GetContainer(string containerName)
    {
      return getContainerHelper(containerName).As<ICloudFileContainer>();
    }

    public async Task<Maybe<ICloudFileContainerAsync>> GetContainerAsync(string containerName, CancellationToken cancellationToken)
    {
      using (await semaphore.UseAsync(cancellationToken))
      {
        return await Task.Run(() => getContainerHelper(containerName).As<ICloudFileContainerAsync>(),
                              cancellationToken);
      }
    }

    /// <summary>
    /// Nothing is requested until the result is enumerated; each page request passes the last name
    /// of the previous batch as the marker, so a batch ending in "b" makes the next request start
    /// after "b".
    /// </summary>
    private IEnumerable<IEnumerable<CloudContainerProperties>> listContainersHelper()
    {
        string lastName = null;
        IEnumerable<CloudContainerProperties> lastBatch;
        do
        {
            lastBatch = cfp.ListContainers(marker: lastName)
                .Select(c => new CloudContainerProperties(c.Name, c.Bytes, c.Count))
                .ToLazyList();
            lastName = lastBatch
                .Select(p => p.Name)
                .LastOrDefault();
            // last name will only be null or empty if we have an 
            // empty batch because the server has no more containers
            if (string.IsNullOrEmpty(lastName))
                break;
            // Only non-empty batches are yielded; the first empty batch ends the sequence.
            yield return lastBatch;
        } while (true);
    }

    public IEnumerable<string> ListContainers()
    {
      return ListContainerProperties()
        .Select(p => p.Name);
    }

    public IObservable<string> ListContainersAsync(CancellationToken cancellationToken)
    {
      return ListContainerPropertiesAsync(cancellationToken)
        .Select(p => p.Name);
    }

    public IEnumerable<CloudContainerProperties> ListContainerProperties()
    {
      try
      {
        return listContainersHelper()
          .Flatten();
      }
      catch (Exception e)
      {
        throw WrapException(e,
                            "RackspaceCloudFileProvider.ListContainerProperties",
                            CloudException.DoNotRethrowOperationCancellation);
      }
    }

    public IObservable<CloudContainerProperties> ListContainerPropertiesAsync(CancellationToken cancellationToken)
    {
        return Observable.Create<CloudContainerProperties>(async obs =>
        {
            try
            {
                using (await semaphore.UseAsync(cancellationToken))
                {
                    // The whole listing runs while holding one semaphore slot, and cancellation is
                    // checked before each item is pushed.
                    foreach (var item in listContainersHelper().Flatten())
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        obs.OnNext(item);
                    }
                    obs.OnCompleted();
                    return;
                }
            }
            catch(Exception e)
            {
                // Errors go to the observer instead of escaping the subscribe delegate;
                // cancellation surfaces as such only if this token was actually cancelled.
                obs.OnError(WrapException(e,
                                          "RackspaceCloudFileProvider.ListContainerPropertiesAsync",
                                          CloudException.RethrowOperationCancellationIfCancelled(cancellationToken)));
            }
        });
    }

    ICloudFileContainer ICloudFileProvider.GetContainer(string containerName)
    {
      // Turns an empty Maybe into a CloudException with status NotFound, for callers of this
      // interface that expect a container or an error.
      return GetContainer(containerName).Match(() => throw new CloudException(string.Format("RackspaceCloudFileProvider.GetContainer({0}): not found", containerName), null, HttpStatusCode.NotFound), c => c);
    }

    async Task<ICloudFileContainerAsync> ICloudFileProviderAsync.GetContainerAsync(string containerName, CancellationToken cancellationToken)
    {
      return (await GetContainerAsync(containerName, cancellationToken)).Match(() => throw new CloudException(string.Format("RackspaceCloudFileProvider.GetContainerAsync({0}): not found", containerName), null, HttpStatusCode.NotFound), c => c);
    }

    async Task<IEnumerable<string>> ICloudFileProviderAsync.ListContainersAsync(CancellationToken cancellationToken)
    {
      // Waits for the observable to complete and gathers every name into one list.
      return await ListContainersAsync(cancellationToken).ToList();
    }

    internal static CloudException WrapException(Exception e, string message, ExceptionFilter exceptionFilter, bool logWrappedException = true)
    {
      // The status stays null for errors that carry no HTTP response.
      HttpStatusCode? code = null;
      if(e is ResponseException)
      {
        code = (e as ResponseException).Response.StatusCode;
      }
      else if(e is ContainerNotEmptyException)
      {
        // Container-not-empty errors are given status code 0 so they still carry a code.
        code = (HttpStatusCode)0;
      }
      return CloudException.WrapException(e, code, message, exceptionFilter, logWrappedException);
    }
  }
}
