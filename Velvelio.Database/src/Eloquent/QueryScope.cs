/*
 * Query typed as IModel, created and handed to relation scope callbacks.
 */
namespace Velvelio.Database.Eloquent
{
    public class QueryScope : ModelQuery<IModel>
    {
        public QueryScope(IModel model) : base(model)
        {
        }
    }
}
