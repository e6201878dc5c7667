/*
 * Data shapes for product version information. VersionProductInfo describes a product and holds a
 * list of VersionProductRelease entries. Each entry gives one release's type, version texts, date,
 * links, message and critical flag. Both are plain property bags with no behavior of their own.
 */
using ApiAllowableValuesAttribute = ServiceStack.Api.Swagger.ApiAllowableValuesAttribute;
using System;
using WelmeVio.WebServices;
using WelmeVio.WebServices.Api;
using ServiceStack.Api.Swagger;
using ServiceStack.ServiceHost;
using ServiceStack.ServiceInterface;
using WelmeVio.BA.WebServices;
using WelmeVio.BA.WebServices.Api;
using WelmeVio.Web;
using WelmeVio.BA.Core;
using System.Collections.Generic;
using WelmeVio.Logging;
using WelmeVio.Functional;
using System.Net;

namespace WelmeVio.BA.WebServices.Api
{
    /// <summary>
    /// Holds one release as returned to clients. Every member is a settable property with no
    /// checks, so the Uri and string members stay null unless a caller sets them.
    /// </summary>
    public class VersionProductRelease
    {
        public ProductInfoReleaseType Type { get; set; }
        /// <summary>
        /// Major.Minor.Revision text, as set by MkVersionProductRelease.
        /// </summary>
        public string InternalVersion { get; set; }
        /// <summary>
        /// The form shown to users, kept apart from the Major.Minor.Revision text in
        /// InternalVersion.
        /// </summary>
        public string DisplayVersion { get; set; }
        public DateTime ReleaseDate { get; set; }
        public Uri ReleaseNotesPage { get; set; }
        public string Message { get; set; }
        public Uri UpgradeProtectionInfoPage { get; set; }
        public Uri ExeDownloadUrl { get; set; }
        public Uri MSIDownloadUrl { get; set; }
        /// <summary>
        /// True only when the caller's current version was known and this release is a critical
        /// update for it.
        /// </summary>
        public bool IsCritical { get; set; }
    }

    public class VersionProductInfo
    {
        public string ProductName { get; set; }
        public string BuildName { get; set; }
        public Uri ProductHomePage { get; set; }
        public Uri VersionHistoryPage { get; set; }
        /// <summary>
        /// Stays null until a caller assigns it, since nothing here creates the list.
        /// </summary>
        public List<VersionProductRelease> Releases { get; set; }
    }
}
