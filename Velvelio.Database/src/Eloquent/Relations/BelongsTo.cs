/*
 * Resolves the one related record referenced by a foreign key held on the model the relation is
 * built from. For a lazy load, the relation scope filters ownerKey to that model's foreign key
 * value. For an eager load, the foreign key values of all models feed a WhereIn on ownerKey. Match
 * then links each model to the result whose ownerKey equals its foreign key.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Velvelio.Database.Eloquent.Relations
{
    public class BelongsTo<TRelated> : Relation<TRelated> where TRelated : Model<TRelated>, IModel, new()
    {
        /// <summary>
        /// The child model of the relation (the counterpart).
        /// </summary>
        protected IModel child;

        /// <summary>
        /// The child model foreign key column name.
        /// </summary>
        protected readonly string foreignKey;

        /// <summary>
        /// The parent model owner key column name.
        /// </summary>
        protected readonly string ownerKey;

        public BelongsTo(IModel parent, string foreignKey, string ownerKey) : base(
            parent)
        {
            this.foreignKey = foreignKey;
            this.ownerKey = ownerKey;
            // The model passed in as parent is the one that holds the foreign key, so
            // GetForeignKey reads from it as child.
            child = parent;
        }

        public override void AddConstraints(ModelQuery<IModel> query)
        {
            query.Where(ownerKey, GetForeignKey());
        }

        public override TRelated[] GetResults(IDbTransaction transaction = null, int? timeout = null)
        {
            // A null foreign key has nothing to point at, so no query runs and an empty array is
            // returned.
            if (GetForeignKey() == null)
            {
                return new TRelated[] { };
            }

            var result = FirstOrDefault(transaction, timeout);

            if (result != null)
            {
                return new[] {result};
            }

            return new TRelated[] { };
        }

        public override void AddEagerConstraints(IEnumerable<IModel> models)
        {
            var keys = models.Select(model => model.GetAttribute(foreignKey)).ToArray();
            WhereIn(ownerKey, keys);
        }

        public override void Match(IEnumerable<IModel> models, IEnumerable<TRelated> results, string relationName)
        {
            // If several results share an ownerKey value, the later one overwrites the earlier, so
            // only the last is linked.
            var dictionary = new Dictionary<object, IModel>();
            foreach (TRelated result in results)
            {
                var obj = result.GetAttribute(ownerKey);
                dictionary[obj] = result;
            }

            foreach (var model in models)
            {
                var key = model.GetAttribute(foreignKey);
                // Models with a null key or no match keep the empty relation that InitRelation set
                // during eager loading.
                if (key != null && dictionary.TryGetValue(key, out var value))
                {
                    model.SetRelation(relationName, new[] {(TRelated)value});
                }
            }
        }

        protected object GetForeignKey()
        {
            return child.GetAttribute(foreignKey);
        }

        public new BelongsTo<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
