using System;
using System.Text.RegularExpressions;
using System.Linq;
using WelmeVio.WebServices.Api;
using ServiceStack.ServiceHost;
using WelmeVio.Functional;

namespace WelmeVio.WebServices
{
	/*
	 *A class to generate hypermedia links within ServiceStack services.
     */
	public class WebRoutes
	{
		private ServiceRoutes serviceRoutes;

		public WebRoutes (ServiceRoutes serviceRoutes)
		{
			this.serviceRoutes = serviceRoutes;
		}

		/*
		 * Get the canonical link for the service. The following criteria are tested:
		 * 
		 * 1. The request DTO type matches the overloaded version used in the service method definition.
		 * 
		 * 2. The template has values provided for each placeholder.
		 * 
		 * 3. The HTTP method is allowed - POST, GET, PUT, DELETE or "*"
		 * 
		 * If there are multiple matching links, only the first one is returned - that is, the one with the highest number of 
		 * matching template tokens.
		 */
		public Maybe<Link> GetCanonicalLink<T> (T dto, params string[] httpMethods)
		{
			// With no methods given, links are matched for GET only.
			if (httpMethods.IsEmpty ()) {
				httpMethods = new[] { "GET" };
			}		
			return serviceRoutes.RestPaths
				.Where (restPath => restPath.RequestType.IsAssignableFrom (typeof(T)))
				.Where (restPath => allowsRequiredHttpMethods (restPath, httpMethods))
				.SelectMany (restPath => tryExpandLink (restPath.Path, httpMethods, dto),
					(restPath, linkMatch) => new { restPath, linkMatch })
				.OrderByDescending (e => e.linkMatch.Item1)
				.Select (e => e.linkMatch.Item2)
				.FirstOrNothing ();
		}

		private static bool allowsRequiredHttpMethods(RestPath restPath, string[] httpMethods)
		{
			// Every requested method must be allowed, compared without regard to case.
			return restPath.AllowsAllVerbs || httpMethods.All (httpMethod => restPath.AllowedVerbs.IndexOf (httpMethod, StringComparison.OrdinalIgnoreCase) > -1);
		}

        /*
         * Attempt to generate a link from the given template and replacement values. The replacement values are 
         * extracted from the DTO object.
         * 
         * If any replacement fails (i.e., no matching values are found) then the link is not generated.
         * 
         * The number of items replaced is returned as part of the result and is used later to determine the 'best match' 
         * i.e., the link with the highest number of replacements
         */	
		private Maybe <Tuple<int, Link>> tryExpandLink<T> (string template, string[] httpMethods, T dto)
		{
			try {
				var dtoType = typeof(T);
				var templateMatched = true;
				var numMatched = 0;
				// Every {Name} token is replaced by the DTO property of that name; a missing
				// property or empty value rejects the whole template.
				var link = new Regex (@"(\{)([^}]*)(\})").Replace (template, match => {
					//we expect replacement value names to be surrounded by {} delimiters - extract them first
					numMatched++;
					var prop = dtoType.GetProperty (match.Groups [2].Value);
					var val = string.Empty;
					if (prop != null) {
						var dtoValue = prop.GetValue (dto, null);	
						var type = prop.PropertyType;
						if (type.IsValueType) {							
							var defaultVal = Activator.CreateInstance (type);
							if (!Equals (dtoValue, defaultVal)) {
								val = dtoValue.ToString ();
							}
						} else if (dtoValue != null) {
							val = dtoValue.ToString ();
						}
					} 
					// Whitespace-only values also count as unmatched, since they would give a
					// broken path segment.
					if (string.IsNullOrWhiteSpace (val)) {
						templateMatched = false;
					}
					return val;
				});

				return templateMatched ? 
					Tuple.Create (numMatched, new Link {
						Uri = link, 
						Methods = httpMethods,
						Type = dtoType.Name}) 
					: (Tuple <int, Link>)null;

			} catch { 
				return (Tuple <int, Link>)null;
			}
		}

		public T InjectLink<T> (T dto, string[] httpMethods) where T : IHasSelfLink
		{
			// The DTO is left unchanged when no route matches.
			foreach (var link in this.GetCanonicalLink<T>(dto, httpMethods)) {
				dto.Link = link;
			}
			return dto;
		}
	}
}
