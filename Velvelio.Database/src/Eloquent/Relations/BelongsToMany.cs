using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Velvelio.Database.Eloquent.Relations
{
    /// <summary>
    /// Many-to-many through the pivot table: related rows are joined to the pivot, then filtered on
    /// the pivot's foreignPivotKey column by the parent's key value.
    /// </summary>
    public class BelongsToMany<TRelated> : Relation<TRelated> where TRelated : Model<TRelated>, IModel, new()
    {
        /// <summary>
        /// The intermediate table for the relation.
        /// </summary>
        protected readonly string table;

        /// <summary>
        /// The foreign key of the parent model.
        /// </summary>
        protected readonly string foreignPivotKey;

        /// <summary>
        /// The associated key of the relation.
        /// </summary>
        protected readonly string relatedPivotKey;

        /// <summary>
        /// The key name of the parent model.
        /// </summary>
        protected readonly string parentKey;

        /// <summary>
        /// The key name of the related model.
        /// </summary>
        protected readonly string relatedKey;

        public BelongsToMany(
            IModel parent,
            string table,
            string foreignPivotKey,
            string relatedPivotKey,
            string parentKey,
            string relatedKey
        ) : base(parent)
        {
            this.table = table;
            this.foreignPivotKey = foreignPivotKey;
            this.relatedPivotKey = relatedPivotKey;
            this.parentKey = parentKey;
            this.relatedKey = relatedKey;
        }

        public override void AddConstraints(ModelQuery<IModel> query)
        {
            // Links each related row to its pivot rows, for example related.id = pivot.related_id
            // when relatedKey is "id" and relatedPivotKey is "related_id".
            query.Join(
                table,
                GetQualifiedRelatedKeyName(),
                "=",
                GetQualifiedRelatedPivotKeyName(),
                "inner join"
            );

            // The parent's value is read through its column metadata, so parentKey must name a
            // mapped column on the parent prototype.
            var column = parent.Prototype.GetColumn(parentKey);
            query.Where(GetQualifiedForeignPivotKeyName(), "=", column.GetValue(parent));
        }

        public override void ApplyScopes()
        {
            base.ApplyScopes();

            if (HasComponent("select"))
            {
                ClearComponent("select");
                Select($"{Model<TRelated>.GetPrototype().TableName}.*");
            }

            // The pivot keys are aliased as pivot_<key> so each row carries the parent key it was
            // reached through. BuildDictionary groups on pivot_{foreignPivotKey}, and eager
            // matching finds nothing without this alias.
            Select($"{QualifyPivotColumn(foreignPivotKey)} as pivot_{foreignPivotKey}",
                $"{QualifyPivotColumn(relatedPivotKey)} as pivot_{relatedPivotKey}");
        }

        public override TRelated[] GetResults(IDbTransaction transaction = null, int? timeout = null)
        {
            return Get(transaction, timeout).ToArray();
        }

        /// <summary>
        /// Get the fully qualified related key name for the relation.
        /// </summary>
        /// <returns></returns>
        protected string GetQualifiedRelatedKeyName()
        {
            return Model<TRelated>.GetPrototype().TableName + "." + relatedKey;
        }

        /// <summary>
        /// Get the fully qualified related pivot key name for the relation.
        /// </summary>
        /// <returns></returns>
        protected string GetQualifiedRelatedPivotKeyName()
        {
            return QualifyPivotColumn(relatedPivotKey);
        }

        /// <summary>
        /// Get the fully qualified foreign pivot key name for the relation.
        /// </summary>
        /// <returns></returns>
        protected string GetQualifiedForeignPivotKeyName()
        {
            return QualifyPivotColumn(foreignPivotKey);
        }

        /// <summary>
        /// Qualify the given column name by the pivot table.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected string QualifyPivotColumn(string column)
        {
            // Names that already contain a dot are returned unchanged. Only bare names get the
            // pivot table prefix, for example user_id becomes pivot.user_id.
            if (column.Contains("."))
            {
                return column;
            }

            return $"{table}.{column}";
        }

        /// <summary>
        /// Set the constraints for an eager load of the relation.
        /// </summary>
        /// <param name="models"></param>
        public override void AddEagerConstraints(IEnumerable<IModel> models)
        {
            // A single query filters the pivot on every parent's key, so one round trip serves the
            // whole batch.
            var keys = GetKeys(models, parentKey);
            WhereIn(GetQualifiedForeignPivotKeyName(), keys);
        }

        /// <summary>
        /// Gather the keys from a collection of models.
        /// </summary>
        /// <param name="models"></param>
        /// <param name="keyName"></param>
        /// <returns></returns>
        protected object[] GetKeys(IEnumerable<IModel> models, string keyName)
        {
            return models.Select(model => model.GetAttribute(keyName)).ToArray();
        }

        /// <summary>
        /// Dictionary lookup uses object.Equals on boxed values, so the pivot key and the parent's
        /// key must have the same runtime type. A boxed int 5 does not match a boxed long 5.
        /// </summary>
        public override void Match(IEnumerable<IModel> models, IEnumerable<TRelated> results, string relationName)
        {
            var dictionary = BuildDictionary(results);

            foreach (var model in models)
            {
                var key = model.GetAttribute(parentKey);
                if (key != null && dictionary.TryGetValue(key, out var collection))
                {
                    model.SetRelation(relationName, collection.ToArray());
                }
            }
        }

        private Dictionary<object, List<TRelated>> BuildDictionary(IEnumerable<TRelated> results)
        {
            var dictionary = new Dictionary<object, List<TRelated>>();
            foreach (TRelated result in results)
            {
                var key = result.GetAttribute($"pivot_{foreignPivotKey}");
                // Dictionary rejects null keys, so rows without a pivot key are dropped instead of
                // grouped.
                if (key == null) continue;
                
                if (dictionary.TryGetValue(key, out var collection))
                {
                    collection.Add(result);
                }
                else
                {
                    dictionary.Add(key, new List<TRelated> {result});
                }
            }

            return dictionary;
        }

        public new BelongsToMany<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
