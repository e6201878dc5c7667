/*
 * Extension methods that read objects passed into an AutoMapper mapping through
 * ResolutionContext.Items, where MapperHelper stores them under each object's runtime type name;
 * GetRootUrl uses this to find the request's UrlHelper.
 */
using System;
using System.Web.Http.Routing;
using AutoMapper;

namespace WelmeVio.BA.WebAPI
{
    public static class MapperExtensions
    {
        public static string GetRootUrl(this ResolutionContext resolutionContext)
        {
            string rootUrl = string.Empty;

            var urlHelper = GetContextObject<UrlHelper>(resolutionContext);
            if (urlHelper?.Request?.RequestUri != null)
                rootUrl =  urlHelper?.Request?.RequestUri?.GetLeftPart(UriPartial.Authority) ?? string.Empty;

            return
                rootUrl
                ;
        }

        public static T GetContextObject<T>(this ResolutionContext resolutionContext, T defaultObjectValue = null) 
            where T: class
        {
            object contextObject = null;

            var result = defaultObjectValue;
            // Lookup is by the exact type name, so an object stored as a subclass of T is not
            // found, and a stored object that is not a T yields null rather than the default.
            if (resolutionContext?.Items.TryGetValue(typeof(T).Name, out contextObject) == true)
            {
                result = contextObject as T;
            }

            return
                result
                ;
        }

    }
}
