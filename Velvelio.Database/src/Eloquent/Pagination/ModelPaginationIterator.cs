/*
 * Walks a paged model result lazily: it yields the stored first page, then follows each page's
 * Next() while HasNext is true. CurrentPage always holds the page most recently yielded.
 */
using System.Collections;
using System.Collections.Generic;

namespace Velvelio.Database.Eloquent.Pagination
{
    public class ModelPaginationIterator<TModel> : IEnumerable<ModelPaginationResult<TModel>> where TModel : IModel
    {
        public ModelPaginationIterator(ModelPaginationResult<TModel> firstPage)
        {
            FirstPage = firstPage;
            CurrentPage = firstPage;
        }

        public ModelPaginationResult<TModel> FirstPage { get; set; }
        public ModelPaginationResult<TModel> CurrentPage { get; set; }

        public IEnumerator<ModelPaginationResult<TModel>> GetEnumerator()
        {
            // Resetting here makes each new enumeration restart from the first page instead of
            // where an earlier loop stopped.
            CurrentPage = FirstPage;
            
            yield return CurrentPage;
            
            while (CurrentPage.HasNext)
            {
                CurrentPage = CurrentPage.Next();
                yield return CurrentPage;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
