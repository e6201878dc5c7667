/*
 * Extension methods that turn an activity, a Guid or a string key into the hyphenated "D" text
 * form used as an id.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

using WelmeVio.Config;
using WelmeVio.Logging;
using WelmeVio.Activities;
using WelmeVio.BA.WebAPI.Models;

namespace WelmeVio.BA.WebAPI
{
    public static class ActivityHelper
    {
        public static String Id(this WelmeVio.Activities.Activity activity)
        {
            // A null activity yields an empty string rather than null.
            return
                activity?.Guid.ToId() ??
                string.Empty
                ;
        }

        public static string ToId(this Guid guid)
        {
            return
                guid.ToString("D");
        }
            
        public static string ToId(this string key)
        {
            // Derives a GUID from the key within GuidUtility.UrlNamespace, then formats it the
            // same way as ToId(Guid).
            return
                GuidUtility.Create(GuidUtility.UrlNamespace, key).ToId();
            ;
        }

    }

}
