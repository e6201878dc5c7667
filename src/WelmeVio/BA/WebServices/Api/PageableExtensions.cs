/*
 * Cuts a sequence down to the page a pageable request asks for, or clears the request's paging so
 * later filtering returns everything.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelmeVio.BA.WebServices.Api
{
    public static class PageableExtensions
    {
        private static readonly int DefaultPageSize = 25;

        public static IEnumerable<T> FilterPages<T>(this IPageableRequest request, IEnumerable<T> responses)
        {
            if (request.start.HasValue)
            {
                var pageSize = request.limit ?? DefaultPageSize;
                // The start value is a page index, not an item offset: start 2 with no limit skips
                // 50 items and takes 25.
                return responses.Skip(request.start.Value * pageSize).Take(pageSize);
            }
            return responses;
        }

        public static void ModifyBroadcastRequest(this IPageableRequest request)
        {
            // With start null, FilterPages returns the sequence unchanged.
            request.start = null;
            request.limit = null;
        }
    }
}
