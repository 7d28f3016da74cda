/*
 * Contract for relations that eager-load onto a batch of models, register nested relation names,
 * and merge extra scope clauses into their query.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Velvelio.Database.Eloquent
{
    public interface IRelation
    {
        void EagerLoadRelation(IEnumerable<IModel> models, string relationName, IDbTransaction transaction = null,
            int? timeout = null);


        void AddEagerLoadRelation(string name);

        void ApplyRelationScope(Action<QueryScope> scope);
    }
}
