/*
 * Has-many relation whose lazy result is every related row whose foreign key equals the parent's
 * local key value.
 */
using System.Linq;

namespace Velvelio.Database.Eloquent.Relations
{
    public class HasMany<TRelated> : HasOneOrMany<TRelated> where TRelated : Model<TRelated>, IModel, new()
    {
        public HasMany(IModel parent, string foreignKey, string localKey) : base(parent, foreignKey, localKey)
        {
        }

        public override TRelated[] GetResults(System.Data.IDbTransaction transaction = null, int? timeout = null)
        {
            // Without a local key value nothing can match, so the query is skipped and an empty
            // array is returned.
            if (parent.GetAttribute(localKey) == null)
            {
                return new TRelated[] { };
            }

            return Get(transaction, timeout).ToArray();
        }

        public new HasMany<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
