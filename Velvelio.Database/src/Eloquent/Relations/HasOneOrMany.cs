/*
 * Shared logic for relations where related rows carry a foreign key that points at a local key on
 * the parent. Lazy queries filter foreignKey to the parent's local key value. Eager loads collect
 * the local keys of all models into a WhereIn, and Match groups the results by foreign key and
 * gives each model the group matching its local key. Save and SaveMany copy the parent's key onto
 * related models before saving them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.Database.Eloquent.Relations
{
    public abstract class HasOneOrMany<TRelated> : Relation<TRelated> where TRelated : Model<TRelated>, IModel, new()
    {
        protected readonly string foreignKey;
        protected readonly string localKey;

        public HasOneOrMany(IModel parent, string foreignKey, string localKey) : base(parent)
        {
            this.foreignKey = foreignKey;
            // A null localKey falls back to the column name of the parent prototype's primary key.
            this.localKey = localKey ?? parent.Prototype.PrimaryKey.ColumnName;
        }

        public override void AddConstraints(ModelQuery<IModel> query)
        {
            var value = parent.GetAttribute(localKey);

            query.Where(foreignKey, value);
        }

        public override void AddEagerConstraints(IEnumerable<IModel> models)
        {
            var keys = models.Select(model => model.GetAttribute(localKey)).ToArray();
            WhereIn(foreignKey, keys);
        }

        public override void Match(IEnumerable<IModel> models, IEnumerable<TRelated> results, string relationName)
        {
            // With no results there is nothing to assign, so models keep the empty relation from
            // InitRelation.
            if (results.Any() == false)
            {
                return;
            }
            
            var dictionary = BuildDictionary(results);

            foreach (var model in models)
            {
                var key = model.GetAttribute(localKey);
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
                var key = result.GetAttribute(foreignKey);
                // Rows with a null foreign key are left out of every group.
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

        public bool Save(TRelated model)
        {
            model.Prototype.GetColumn(foreignKey).SetValue(model, parent.GetAttribute(localKey));
            return model.Save();
        }
        
        public bool SaveMany(IEnumerable<TRelated> models)
        {
            var result = true;
            foreach (var model in models)
            {
                // Save runs before the && so that one failed save does not stop later models from
                // being saved; the result is false if any save failed.
                result = Save(model) && result;
            }

            return result;
        }

        public new HasOneOrMany<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
