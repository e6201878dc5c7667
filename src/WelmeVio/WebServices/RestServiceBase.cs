/*
 * Exposes a ServiceStack service that answers GET, PUT, POST, DELETE and PATCH for one request
 * type by routing each verb through Process to an overridable ProcessXxx method. Process runs that
 * method on a task pool thread, and the public verb methods block on the result, unwrapping any
 * AggregateException so callers see the first underlying exception. Only GET answers 304 Not
 * Modified, using the date from the helper's LastModified. Only a successful GET gets a
 * Cache-Control header. Caching policy, cache keys and modification dates come from a HelperBase
 * instance that subclasses supply by overriding RestServiceHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using WelmeVio.Functional;
using ServiceStack.Common;
using ServiceStack.Common.Web;
using ServiceStack.ServiceInterface;
using ServiceStack.ServiceHost;
using ServiceStack.WebHost.Endpoints;

namespace WelmeVio.WebServices
{
  /// <summary>
  /// Each request type must declare TResponse as its return type, and the response must carry a
  /// response status so ServiceStack can report errors on it.
  /// </summary>
  public abstract class RestServiceBase<TRequest, TResponse> : Service
    , IGet<TRequest>
    , IPut<TRequest>
    , IPost<TRequest>
    , IDelete<TRequest>
    , IPatch<TRequest>
    where TResponse : class, ServiceStack.ServiceInterface.ServiceModel.IHasResponseStatus
    where TRequest : IReturn<TResponse>
  {

    /// <summary>
    /// Reads the client's If-Modified-Since header in RFC 1123 ("r") format as UTC; a missing
    /// header or any parse failure yields Nothing instead of throwing.
    /// </summary>
    protected Maybe<DateTime> IfModifiedSince
    {
      get
      {
        try
        {
          var modifiedSince = Request.Headers["If-Modified-Since"];
          if(modifiedSince != null)
          {
            var ifModifiedSince = DateTime.ParseExact(modifiedSince, "r", null, System.Globalization.DateTimeStyles.AssumeUniversal);
            return ifModifiedSince
              .ToUniversalTime();
          }
          return Maybe<DateTime>.Nothing;
        }
        catch
        {
          return Maybe<DateTime>.Nothing;
        }
      }
    }

    /// <summary>
    /// For GET, the helper's last-modified date (forResponse false) is normalized to UTC and
    /// compared with the request's conditional headers; a match returns NotModified without calling
    /// processLocal. Otherwise the handler's result is wrapped as 200 OK, and the forResponse-true
    /// date, if the helper gives one, becomes the Last-Modified of the response.
    /// </summary>
    protected virtual Task<HttpResponse<TResponse>> Process(TRequest request, string httpMethod, Func<TRequest, TResponse> processLocal)
    {
      return
        Task<HttpResponse<TResponse>>.Factory.StartNew(
          () =>
          {
            var helper = RestServiceHelper;
            var ifModifiedSince = helper
              .LastModified(request, false)
              .Select(lm => lm.ToUniversalTime())
              .ToNullable();

            if (httpMethod == "GET" && Request.HasNotModifiedSince(ifModifiedSince))
            {
              return HttpResponse<TResponse>.NotModified;
            }

            var res = HttpResponse.Ok(processLocal(request));

            // Iterating the Maybe runs the body zero or one time, so LastModified stays unset when
            // the helper returns Nothing.
            foreach (var lm in helper.LastModified(request, true))
            {
              res.LastModified = lm;
            }

            return res;
          });
    }

    /// <summary>
    /// A new helper is built on every access, so helpers should keep no state that must survive
    /// between calls.
    /// </summary>
    protected virtual RestServiceBase<TRequest, TResponse>.HelperBase RestServiceHelper
    {
      get { return new HelperBase(); }
    }

    /// <summary>
    /// The result may be stored only if the helper enables caching and the client's Cache-Control
    /// lacks "no-cache"; a missing header counts as empty.
    /// </summary>
    protected bool CanCacheResult
    {
      get
      {
        return RestServiceHelper.CacheIsEnabled && !(RequestContext.GetHeader("Cache-Control") ?? string.Empty).Contains("no-cache");
      }
    }

    protected bool CanServeResultFromCache
    {
      get
      {
        return RestServiceHelper.CacheIsEnabled
          && !(RequestContext.GetHeader("Cache-Control") ?? string.Empty).Contains("max-age=0")
          && !(RequestContext.GetHeader("Pragma") ?? string.Empty).Contains("no-cache");
      }
    }

    private void LogRequest()
    {
      WebServiceBase.Instance.LogRequest(Request);
    }

    /// <summary>
    /// Blocks on the processing task, then adds Cache-Control to 200 responses only, leaving 304
    /// responses untouched.
    /// </summary>
    public object Get(TRequest request)
    {
      try
      {
        LogRequest();
        var response = Process(request, "GET", ProcessGet)
          .Result;
        var helper = RestServiceHelper;

        if (response.StatusCode == System.Net.HttpStatusCode.OK) {
          // With caching on, a null expiry becomes 3650 days, giving "max-age=315360000"; the
          // default helper expiry of 10 seconds gives "max-age=10". With caching off, the default
          // empty string means no header is set.
          var cacheControl =
            helper.CacheIsEnabled
              ? string.Format("max-age={0}", (helper.CacheExpiryTimeSpan(request) ?? TimeSpan.FromDays(3650)).TotalSeconds)
              : helper.CacheControlForNoCache;
          if(!string.IsNullOrWhiteSpace(cacheControl)) {
            response.Options["Cache-Control"] = cacheControl;
          }
        }

        return response;
      }
      catch(AggregateException e)
      {
        // Flattening first makes nested task failures yield the first real exception rather than
        // another AggregateException.
        throw e.Flatten().InnerException;
      }
    }

    public object Put(TRequest request)
    {
      LogRequest();
      try
      {
        return Process(request, "PUT", ProcessPut)
          .Result;
      }
      catch (AggregateException e)
      {
        throw e.Flatten().InnerException;
      }
    }

    public object Post(TRequest request)
    {
      LogRequest();
      try
      {
        return Process(request, "POST", ProcessPost)
          .Result;
      }
      catch (AggregateException e)
      {
        throw e.Flatten().InnerException;
      }
    }

    public object Delete(TRequest request)
    {
      LogRequest();
      try
      {
        return Process(request, "DELETE", ProcessDelete)
          .Result;
      }
      catch (AggregateException e)
      {
        throw e.Flatten().InnerException;
      }
    }

    public object Patch(TRequest request)
    {
      LogRequest();
      try
      {
        return Process(request, "PATCH", ProcessPatch)
          .Result;
      }
      catch (AggregateException e)
      {
        throw e.Flatten().InnerException;
      }
    }

    /// <summary>
    /// The default throws, so a verb that a subclass doesn't override fails with
    /// NotImplementedException once Process is unwrapped.
    /// </summary>
    protected virtual TResponse ProcessGet(TRequest request)
    {
      throw new NotImplementedException("ProcessGet");
    }

    protected virtual TResponse ProcessPut(TRequest request)
    {
      throw new NotImplementedException("ProcessPut");
    }

    protected virtual TResponse ProcessPost(TRequest request)
    {
      throw new NotImplementedException("ProcessPost");
    }

    protected virtual TResponse ProcessDelete(TRequest request)
    {
      throw new NotImplementedException("ProcessDelete");
    }

    protected virtual TResponse ProcessPatch(TRequest request)
    {
      throw new NotImplementedException("ProcessPatch");
    }

    /// <summary>
    /// Holds the per-service policy that subclasses override: by default caching is off and
    /// requests have no modification date.
    /// </summary>
    public class HelperBase
    {
      /// <summary>
      /// Preset durations for overrides of CacheExpiryTimeSpan to return.
      /// </summary>
      protected static class CacheExpiry
      {
        public static readonly TimeSpan VeryShort = TimeSpan.FromSeconds(1);
        public static readonly TimeSpan Short = TimeSpan.FromSeconds(10);
        public static readonly TimeSpan MediumShort = TimeSpan.FromSeconds(20);
        public static readonly TimeSpan Medium = TimeSpan.FromMinutes(1);
        public static readonly TimeSpan Long = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan Indefinite = TimeSpan.FromDays(365);
      }

      /// <summary>
      /// Null keys become empty strings so positions are kept; CollectKeys(5, null, "a") yields
      /// "5", "", "a".
      /// </summary>
      protected static IEnumerable<string> CollectKeys(params object[] keys)
      {
        return keys.Select(key => key == null ? string.Empty : key.ToString());
      }

      protected virtual IEnumerable<string> GetKeyFields(TRequest request)
      {
        return CollectKeys();
      }

      /// <summary>
      /// The key is a URN over the request type and its key fields; with the default empty field
      /// list, every request of one type maps to the same key.
      /// </summary>
      public virtual string GetCacheKey(TRequest request)
      {
        return UrnId.CreateWithParts<TRequest>(GetKeyFields(request).ToArray());
      }

      public virtual TimeSpan? CacheExpiryTimeSpan(TRequest request)
      {
        return CacheExpiry.Short;
      }

      public virtual bool CacheIsEnabled
      {
        get
        {
          return false;
        }
      }

      protected virtual IEnumerable<Api.Link> LinksToPrefetch(TResponse response)
      {
        yield break;
      }

      public virtual IEnumerable<string> KeysToRemoveOnCacheReset(TRequest request)
      {
        yield break;
      }

      public virtual string CacheControlForNoCache
      {
        get
        {
          return string.Empty;
        }
      }


      /// <summary>
      /// Process calls this twice: with forResponse false for the conditional-GET check and with
      /// true for the Last-Modified it sends.
      /// </summary>
      public virtual Maybe<DateTime> LastModified(TRequest request, bool forResponse)
      {
        return Maybe<DateTime>.Nothing;
      }

      public virtual bool ServiceRequiresLicense
      {
        get
        {
          return false;
        }
      }
    }
  }
}
