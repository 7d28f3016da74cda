/*
 * Has-one relation whose lazy result is at most one model, the first related row whose foreign key
 * matches the parent's local key.
 */
using System.Data;

namespace Velvelio.Database.Eloquent.Relations
{
    public class HasOne<TRelated> : HasOneOrMany<TRelated> where TRelated : Model<TRelated>, IModel, new()
    {
        public HasOne(IModel parent, string foreignKey, string localKey) : base(parent, foreignKey, localKey)
        {
        }

        public override TRelated[] GetResults(IDbTransaction transaction = null, int? timeout = null)
        {
            // A null local key skips the query entirely.
            if (parent.GetAttribute(localKey) == null)
            {
                return new TRelated[] { };
            }

            var model = FirstOrDefault(transaction, timeout);
            // No matching row gives an empty array rather than null, so callers always receive an
            // array.
            if (model == null)
            {
                return new TRelated[] { };
            }
            return new[] { model };
        }

        public new HasOne<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
