/*
 * Holds one page of models along with the total row count of the query, the page number, the page
 * size and the query itself. Enumerating it walks only this page's list. TotalPages and HasNext
 * are worked out from the stored count, and Next runs the stored query again through Paginate for
 * the following page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace Velvelio.Database.Eloquent.Pagination
{
    /// <summary>
    /// One page of models together with the total count of the query it came from.
    /// </summary>
    public class ModelPaginationResult<TModel> : IEnumerable<TModel> where TModel : IModel
    {
        public ModelQuery<TModel> Query { get; }
        public long Count { get; }
        public IEnumerable<TModel> List { get; }
        public int Page { get; }
        public int PerPage { get; }

        public ModelPaginationResult(ModelQuery<TModel> query, long count, IEnumerable<TModel> list, int page, int perPage)
        {
            Query = query;
            Count = count;
            List = list;
            Page = page;
            PerPage = perPage;
        }

        /// <summary>
        /// For example, Count 45 with PerPage 20 gives 2.25, which rounds up to 3 pages. A Count of
        /// 0 gives 0 pages.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling(Count / (double)PerPage);

        /// <summary>
        /// Page 3 of 3 has no next page. With 0 pages, HasNext is false even on page 1.
        /// </summary>
        public bool HasNext => Page < TotalPages;

        /// <summary>
        /// Runs the query again for the following page.
        /// </summary>
        public ModelPaginationResult<TModel> Next(IDbTransaction transaction = null, int? timeout = null)
        {
            // Next does not check HasNext, so calling it past the last page still runs the query.
            return Query.Paginate(Page + 1, PerPage, transaction, timeout);
        }

        public IEnumerator<TModel> GetEnumerator()
        {
            // Enumeration returns the stored list and does not query the database again.
            return List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
