using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlKata;

namespace Velvelio.Database.Eloquent.Relations
{
    /// <summary>
    /// Base for relations: a query over TRelated that is constrained by default to the single
    /// parent through RelationScope.
    /// </summary>
    public abstract class Relation<TRelated> : ModelQuery<TRelated>, IRelation where TRelated : IModel, new()
    {
        protected IModel parent;

        public Relation(IModel parent) : base(new TRelated())
        {
            this.parent = parent;
            // Registered as a scope so the constraints apply when the query is built, and
            // WithoutConstraints can remove this same scope later.
            WithScope(RelationScope);
        }

        public abstract void AddConstraints(ModelQuery<IModel> query);

        public void WithoutConstraints()
        {
            WithoutScope(RelationScope);
        }

        private void RelationScope(ModelQuery<IModel> query) => AddConstraints(query);

        /// <summary>
        /// Initialize the relation on a set of models
        /// </summary>
        /// <param name="models"></param>
        /// <param name="relationName"></param>
        public void InitRelation(IEnumerable<IModel> models, string relationName)
        {
            foreach (var model in models)
            {
                // Initialize the relation so it doesn't fail when the relation has no results
                model.SetRelation(relationName, new object[0]);
            }
        }

        /// <summary>
        /// Set the constraints for an eager relation.
        /// </summary>
        /// <param name="models"></param>
        public abstract void AddEagerConstraints(IEnumerable<IModel> models);

        public virtual TRelated[] GetEager(IDbTransaction transaction = null, int? timeout = null)
        {
            return Get(transaction, timeout).ToArray();
        }

        public void EagerLoadRelation(IEnumerable<IModel> models, string relationName,
            IDbTransaction transaction = null, int? timeout = null)
        {
            // The single-parent constraint must be dropped first. Otherwise the eager WhereIn
            // would be combined with this parent's key and return only its rows.
            WithoutConstraints();

            AddEagerConstraints(models);
            // Runs before Match so models without related rows end up with an empty array rather
            // than no entry.
            InitRelation(models, relationName);
            Match(models, GetEager(transaction, timeout), relationName);
        }

        public void AddEagerLoadRelation(string name)
        {
            // We don't want any specific callback here, just call the generic WithRelation
            // method that registers the relation name
            base.WithRelation(name, scope: null);
        }

        public abstract void Match(IEnumerable<IModel> models, IEnumerable<TRelated> results, string relationName);
        public abstract TRelated[] GetResults(IDbTransaction transaction = null, int? timeout = null);

        /// <summary>
        /// Lets a caller add conditions to this relation's query through a QueryScope built on the
        /// related model.
        /// </summary>
        public void ApplyRelationScope(Action<QueryScope> scope)
        {
            var query = new QueryScope(model);
            scope(query);

            // Copy only clauses because we don't need to override components of the relation query container
            Clauses.AddRange(query.Clauses);
        }
        
        public new Relation<TRelated> WithTrashed()
        {
            base.WithTrashed();
            return this;
        }
    }
}
