/*
 * Extension methods that route DTO link lookups through the WebRoutes of the shared
 * WebServiceBase.Instance.
 */
using System;

namespace WelmeVio.WebServices
{
	public static class WebRoutesExtensions
	{
		public static T InjectSelfLink<T>(this T dto, params string[] httpMethods) where T : WelmeVio.WebServices.Api.IHasSelfLink
		{
			return WebServiceBase.Instance.WebRoutes.InjectLink<T>(dto, httpMethods);
		}
		public static Functional.Maybe<WelmeVio.WebServices.Api.Link> GetCanonicalLink<T>(this T dto, params string[] httpMethods)
		{
			return WebServiceBase.Instance.WebRoutes.GetCanonicalLink(dto, httpMethods);
		}
		public static WelmeVio.WebServices.Api.Link GetLink<T>(this T dto, params string[] httpMethods)
		{
			// Returns the first link found; if there is none, it throws instead of returning
			// Nothing.
			foreach (var l in dto.GetCanonicalLink (httpMethods)) {
				return l;
			}
			throw new ApplicationException ("Could not get link for DTO " + dto.ToString ());
		}
	}
}
