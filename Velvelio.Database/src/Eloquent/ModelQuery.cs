/*
 * Builds SQL queries for one model type on SqlKata's fluent base and runs them through the model's
 * query factory, turning rows into models. The constructor points the query at the model's table
 * and, for soft-deleting models, registers a scope that filters out deleted rows. Builder methods
 * add SqlKata components to this instance and set Method, which picks the statement kind. Every
 * execution method goes through ToXQuery, which applies scopes to a clone and copies the clauses
 * into an XQuery bound to the factory's connection and compiler. Get parses rows with Dapper,
 * calls each model's retrieval hook, then eager loads the relation paths collected in eagerLoad.
 * Most helpers mutate this instance, so the clauses they add remain for later calls.
 */
using Dapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Velvelio.Database.Eloquent.Pagination;
using SqlKata.Execution;
using SqlKata.Compilers;
using System.Data;

namespace Velvelio.Database.Eloquent
{
    public class ModelQuery<TModel> : SqlKata.BaseQuery<ModelQuery<TModel>> where TModel : IModel
    {
        /// <summary>
        /// Statement kind copied into the XQuery by AsXQuery. AsDelete, AsAggregate, the AsUpdate
        /// overloads and AsIncrement each set their own value, and every Select overload sets it
        /// back to "select", so the last of these calls wins.
        /// </summary>
        public string Method { get; set; } = "select";
        /// <summary>
        /// Alias passed on to the XQuery. With requires it on a CTE query and clears it on the copy
        /// it embeds.
        /// </summary>
        public string QueryAlias { get; set; }

        /// <summary>
        /// Model instance that supplies the table name, primary key, soft-delete column, relation
        /// methods and the query factory used by every execution.
        /// </summary>
        protected IModel model;

        /**
         * new abstraction methods
        **/
        public ModelQuery<TModel> AsDelete()
        {
            // Only changes Method and adds no clause, so the filters already on the query decide
            // which rows the compiled delete touches.
            this.Method = "delete";
            return this;
        }

        public ModelQuery<TModel> AsAggregate(string type, string[] columns = null)
        {
            this.Method = "aggregate";

            // ClearComponent before AddComponent keeps at most one aggregate clause, so a later
            // AsSum replaces an earlier AsCount. A null columns array becomes an empty list.
            ClearComponent("aggregate")
                .AddComponent("aggregate", new SqlKata.AggregateClause
                {
                    Type = type,
                    Columns = columns?.ToList() ?? new List<string>(),
                });

            return this;
        }

        public ModelQuery<TModel> AsCount(string[] columns = null)
        {
            // With no columns the count falls back to "*". Both AsCount() and AsCount(new
            // string[0]) reach AsAggregate("count", ["*"]).
            var columnsList = columns?.ToList() ?? new List<string>();

            if (!columnsList.Any())
            {
                columnsList.Add("*");
            }

            return AsAggregate("count", columnsList.ToArray());
        }

        public ModelQuery<TModel> AsAvg(string column)
        {
            return AsAggregate("avg", new string[] { column });
        }

        /// <summary>
        /// Same as AsAvg; both produce an "avg" aggregate on one column.
        /// </summary>
        public ModelQuery<TModel> AsAverage(string column)
        {
            return AsAvg(column);
        }

        public ModelQuery<TModel> AsSum(string column)
        {
            return AsAggregate("sum", new string[] { column });
        }

        public ModelQuery<TModel> AsMax(string column)
        {
            return AsAggregate("max", new string[] { column });
        }

        public ModelQuery<TModel> AsMin(string column)
        {
            return AsAggregate("min", new string[] { column });
        }

        public ModelQuery<TModel> AsUpdate(object data)
        {
            // considerKeys makes BuildKeyValuePairsFromObject also add a Where for each property
            // marked with PrimaryKeyAttribute. Passing an entity therefore restricts the update to
            // its own key, and the key column still appears among the set values.
            var baseObject = BuildKeyValuePairsFromObject(data, considerKeys: true);

            return AsUpdate(baseObject);
        }

        public ModelQuery<TModel> AsUpdate(IEnumerable<string> columns, IEnumerable<object> values)
        {
            // Null or empty input throws before Method changes, so a failed call leaves the
            // statement kind as it was.
            if (columns == null || !columns.Any() || values == null || !values.Any())
            {
                throw new InvalidOperationException($"{nameof(columns)} and {nameof(values)} cannot be null or empty");
            }

            // Count() enumerates both sequences again. Values are matched to columns by position:
            // columns ["a","b"] with values [1,2] set a = 1 and b = 2.
            if(columns.Count() != values.Count())
            {
                throw new InvalidOperationException($"{nameof(columns)} count should be equal to {nameof(values)} count");
            }

            Method = "update";

            // SqlKata's InsertClause carries the column and value lists for the update component.
            // Clearing first keeps a single update clause, so only the latest AsUpdate call's
            // columns are set.
            ClearComponent("update")
                .AddComponent("update", new SqlKata.InsertClause
                {
                    Columns = columns.ToList(),
                    Values = values.ToList(),
                });

            return this;
        }

        public ModelQuery<TModel> AsUpdate(IEnumerable<KeyValuePair<string, object>> values)
        {
            // Null or empty pairs throw before Method or any clause is touched.
            if (values == null || !values.Any())
            {
                throw new InvalidOperationException($"{nameof(values)} cannot be null or empty");
            }

            Method = "update";

            // Keys and values are read in two separate passes over the same sequence. They stay
            // aligned only if the sequence yields the same pairs in the same order both times.
            // Duplicate keys are kept as separate columns, not merged.
            var updateClause = new SqlKata.InsertClause
            {
                Columns = values.Select(x => x.Key).ToList(),
                Values = values.Select(x => x.Value).ToList(),
            };

            ClearComponent("update")
                .AddComponent("update", updateClause);

            return this;
        }

        public ModelQuery<TModel> AsIncrement(string column, int value = 1)
        {
            // A decrement reaches this point with a negated value: AsDecrement("stock", 2) gives
            // value -2 and the literal "stock + -2".
            Method = "update";

            // The increment replaces any update clause already set, including a column list from
            // AsUpdate. SqlKata 2.2.0 has no increment clause, so the column is set to an unquoted
            // literal sum.
            AddOrReplaceComponent("update", new SqlKata.InsertClause
            {
                Columns = new List<string> { column },
                Values = new List<object> { new SqlKata.UnsafeLiteral($"{column} + {value}", false) },
            });

            return this;
        }

        public ModelQuery<TModel> AsDecrement(string column, int value = 1)
        {
            // Negates value and reuses AsIncrement, so the update sets the column to itself plus
            // the negated amount.
            return AsIncrement(column, -value);
        }

        /// <summary>
        /// Static for each closed ModelQuery&lt;TModel&gt; type and keyed by the runtime type of
        /// the object passed in. Reflection over a data type's properties runs once, and later
        /// calls reuse the array, including calls from other threads.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> CacheDictionaryProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();

        private IEnumerable<KeyValuePair<string, object>> BuildKeyValuePairsFromObject(object data, bool considerKeys = false)
        {
            // data must not be null, since its runtime type is read first. Properties are looked
            // up on the object's actual type, not the declared parameter type, so a derived
            // class's properties are included.
            var headers = CacheDictionaryProperties.GetOrAdd(data.GetType(), (type) => type.GetRuntimeProperties().ToArray());
            var result = new Dictionary<string, object>();

            foreach (var prop in headers)
            {
                // Properties carrying SqlKata's IgnoreAttribute produce neither a column nor a key
                // filter.
                bool ignoreAttribute = prop.GetCustomAttribute(typeof(SqlKata.IgnoreAttribute)) != null;

                if (ignoreAttribute)
                {
                    continue;
                }

                var value = prop.GetValue(data);

                var column = prop.GetCustomAttribute(typeof(ColumnAttribute)) as ColumnAttribute;
                // A ColumnAttribute name overrides the property name. Without the attribute, the
                // property name is the column name.
                string columnName = column?.Name ?? prop.Name;

                // Dictionary.Add throws ArgumentException when two properties map to the same
                // column name, for example a property named Id and another whose ColumnAttribute
                // name is Id.
                result.Add(columnName, value);

                // Each key property found adds one Where on this query, so several key properties
                // yield several ANDed conditions.
                if (considerKeys && column is PrimaryKeyAttribute)
                {
                    Where(columnName, value);
                }
            }

            return result;
        }

        /// <summary>
        /// Callbacks applied to a fresh QueryScope at execution time. Their clauses go onto a copy
        /// of this query, not onto this instance, unless ApplyScopes is called directly.
        /// </summary>
        private List<Action<QueryScope>> scopes = new List<Action<QueryScope>>();

        /// <summary>
        /// Relation paths to eager load, keyed by dot-separated name. The value is an optional
        /// scope for that relation, and null means load it unfiltered. Parent segments of nested
        /// paths are stored with null so that they load too.
        /// </summary>
        private Dictionary<string, Action<QueryScope>> eagerLoad = new Dictionary<string, Action<QueryScope>>();

        public ModelQuery(IModel model)
        {
            this.model = model;

            ModelPrototype prototype = model.Prototype;

            // The table is set once here, so every query built on the same model, including
            // NewQuery results, starts from it.
            From(prototype.TableName);

            // The soft-delete filter is a removable scope rather than a fixed Where. This lets
            // WithTrashed, WithoutScopes, OnlyTrashed and WithoutTrashed drop it.
            if (prototype.SoftDeletes)
            {
                scopes.Add(SoftDeleteScope);
            }
        }

        public override ModelQuery<TModel> NewQuery()
        {
            // Starts over from the model. The new query has the default table and scopes but none
            // of this query's clauses, eager loads, Method or alias.
            return new ModelQuery<TModel>(model);
        }

        private void SoftDeleteScope(ModelQuery<IModel> query)
        {
            // Reads the model and join state of the instance this delegate was created on, not of
            // the query passed in. Clone rebinds the delegate so that a copy checks its own joins.
            string Column = model.Prototype.DeletedAtColumn.ColumnName;
            // When a join is present, the column is qualified by table name to keep it
            // unambiguous. For a table named posts, deleted_at becomes posts.deleted_at.
            query.WhereNull(HasComponent("join")
                ? $"{model.Prototype.TableName}.{Column}"
                : Column);
        }


        /// <summary>
        /// Builds query and applies query scopes
        /// </summary>
        /// <returns></returns>
        public virtual XQuery ToXQuery()
        {
            //we will apply query scope only if it is necessary
            if (scopes.Count > 0)
            {
                // Scopes go onto a clone so that running the same query twice does not add the
                // soft-delete filter twice. This instance keeps only the clauses the caller added.
                var thisCopy = Clone();

                thisCopy.ApplyScopes();

                return thisCopy.AsXQuery();
            }

            // With no scopes the clauses are copied directly. AsXQuery clones them, so the
            // returned XQuery shares no clause objects with this query.
            return AsXQuery();
        }

        public virtual void ApplyScopes()
        {
            // Mutates this instance by appending the scopes' clauses to its own Clauses. Calling
            // this and then ToXQuery applies the scopes a second time.
            if (scopes.Count > 0)
            {
                // Every scope receives the same QueryScope built for the model. Their clauses
                // accumulate in it in registration order before being appended together.
                var scopedQuery = new QueryScope(model);

                foreach (var scope in scopes)
                {
                    scope.Invoke(scopedQuery);
                }

                Clauses.AddRange(scopedQuery.Clauses);
            }
        }

        protected XQuery AsXQuery()
        {
            //XQuery expects that queries are already scoped and will just take and execute them
            var queryFactory = model.GetQueryFactory();

            // Each clause is cloned, so later changes to this query, such as another Take or
            // Where, do not alter an XQuery already handed out. The connection and compiler come
            // from the model's query factory.
            return new XQuery(queryFactory.Connection, queryFactory.Compiler)
            {
                Parent = Parent,
                QueryAlias = QueryAlias,
                Method = Method,
                Clauses = Clauses.Select(c => c.Clone()).ToList(),
            };
        }

        public override ModelQuery<TModel> Clone()
        {
            // base.Clone builds the copy through the overridden NewQuery with cloned clauses, so
            // the copy starts with the model's default scopes. Those scopes are replaced below
            // with this query's list.
            ModelQuery<TModel> clone = base.Clone();

            clone.Parent = Parent;
            clone.QueryAlias = QueryAlias;
            clone.Method = Method;
            // A new dictionary, so adding or removing relations on the clone does not affect this
            // query. The scope delegates stored as values are shared.
            clone.eagerLoad = new Dictionary<string, Action<QueryScope>>(eagerLoad);
            // The soft-delete delegate is bound to this instance, so it is swapped for one bound
            // to the clone; other scopes are copied as they are. Without the swap, the clone's
            // join check and its WithTrashed removal would both refer to the original.
            clone.scopes = scopes
                .Select(s => s.Equals((Action<QueryScope>)SoftDeleteScope) ? (Action<QueryScope>)clone.SoftDeleteScope : s)
                .ToList();

            return clone;
        }

        public ModelQuery<TModel> WithScope(Action<QueryScope> scope)
        {
            // Scopes are kept in a list, so adding the same delegate twice applies it twice.
            scopes.Add(scope);

            return this;
        }

        public ModelQuery<TModel> WithoutScope(Action<QueryScope> scope)
        {
            // List.Remove drops only the first entry equal to the delegate, comparing method and
            // target. Removing a delegate that is not in the list does nothing.
            scopes.Remove(scope);

            return this;
        }

        public ModelQuery<TModel> WithoutScopes()
        {
            // Clears the soft-delete scope and every custom scope alike.
            scopes.Clear();

            return this;
        }

        public ModelQuery<TModel> WhereKey(object id)
        {
            // Adds another Where on each call, so calling it twice on one query ANDs two key
            // conditions.
            Where(model.Prototype.PrimaryKey.ColumnName, id);

            return this;
        }

        /**
         * Softdeletes
         */

        public ModelQuery<TModel> OnlyTrashed()
        {
            string deletedAtColumn = model.Prototype.DeletedAtColumn.ColumnName;

            // Drops all scopes, custom ones included, then requires the deleted-at column to be
            // set. The condition is a normal Where on this query, not a scope, so later
            // WithoutScopes calls do not remove it.
            WithoutScopes().WhereNotNull(deletedAtColumn);

            return this;
        }

        public ModelQuery<TModel> WithoutTrashed()
        {
            string deletedAtColumn = model.Prototype.DeletedAtColumn.ColumnName;

            // Replaces the soft-delete scope with a plain WhereNull on the unqualified column
            // name. Any custom scopes are dropped too.
            WithoutScopes().WhereNull(deletedAtColumn);

            return this;
        }

        public ModelQuery<TModel> WithTrashed()
        {
            // Removes only the soft-delete delegate bound to this instance. Clones hold their own
            // rebound delegate, which is why Clone swaps it.
            return WithoutScope(SoftDeleteScope);
        }

        public bool Restore()
        {
            // Runs on a clone with the soft-delete scope removed, because the rows to restore are
            // themselves deleted and would otherwise be filtered out. This query keeps its scopes.
            string deletedAtColumn = model.Prototype.DeletedAtColumn.ColumnName;

            var data = new Dictionary<string, object> { [deletedAtColumn] = null };

            // Setting the deleted-at column to null marks rows as not deleted. The update covers
            // every row matching the query's other clauses.
            int affectedRows = Clone().WithTrashed().Update(data);

            // True when at least one row changed. Zero matches returns false rather than throwing.
            return affectedRows > 0;
        }

        /**
         * Relationships
         */

        public ModelQuery<TModel> WithRelation(string relationName, Action<QueryScope> scope = null)
        {
            // The scope applies only to the last segment: WithRelation("posts.comments", s)
            // attaches s to posts.comments and registers posts with null.
            AddNestedWith(relationName, scope);

            return this;
        }

        public ModelQuery<TModel> WithRelation(params string[] relationNames)
        {
            // Registers each name without a scope. Nested names also register their parent
            // segments.
            foreach (var name in relationNames)
            {
                AddNestedWith(name);
            }

            return this;
        }

        public ModelQuery<TModel> WithoutRelation(params string[] relationNames)
        {
            foreach (var name in relationNames)
            {
                // Removes only the exact key given. Removing "posts" leaves "posts.comments" in
                // the dictionary, but EagerLoadRelations loads only keys without a dot, so that
                // nested entry is then not loaded.
                eagerLoad.Remove(name);
            }

            return this;
        }

        protected void AddNestedWith(string name, Action<QueryScope> scope = null)
        {
            // Example: "posts.comments.author" splits into three segments. The loop stores posts
            // and posts.comments with null, and the final line stores the full path with the
            // scope.
            string[] segments = name.Split('.');

            string path = segments[0];

            // Each prefix is written as null even when it already holds a scope.
            // WithRelation("posts", s) followed by WithRelation("posts.author") therefore leaves
            // posts with no scope.
            for (int i = 1; i < segments.Length; i++)
            {
                //we haven't specified that we want to load this relation 
                //but we must be able to retrieve it during loads of others
                eagerLoad[path] = null;

                path += "." + segments[i];
            }

            // A name with no dot skips the loop and is stored directly. An existing entry for the
            // same path is overwritten.
            eagerLoad[path] = scope;//now add the intended relation
        }

        public void EagerLoadRelations(IEnumerable<IModel> models, IDbTransaction transaction = null, int? timeout = null)
        {
            foreach (var entry in eagerLoad)
            {
                // Only top-level names are loaded here. Nested paths reach each top-level relation
                // through GetRelation, which passes them on via AddNestedRelationsUnder.
                if (!entry.Key.Contains(".")) //relation name should not be a nested relation
                {
                    EagerLoadRelation(entry.Key, entry.Value, models, transaction, timeout);
                }
            }
        }

        internal void EagerLoadRelation(string relationName, Action<QueryScope> scope, IEnumerable<IModel> models, IDbTransaction transaction = null, int? timeout = null)
        {
            // The relation object comes from invoking the model's relation method during this
            // call, and any nested paths are attached to it there.
            var relation = GetRelation(relationName);

            // A null scope, as stored for parent segments and unscoped names, leaves the relation
            // query unchanged.
            if (scope != null)
            {
                relation.ApplyRelationScope(scope);
            }

            relation.EagerLoadRelation(models, relationName, transaction, timeout);
        }


        //Returns either previously specified relation through scope or loads one from the model
        internal IRelation GetRelation(string name)
        {
            // Looks the relation up on the model's prototype and invokes it with no arguments on
            // this query's model instance. A non-null result that does not implement IRelation
            // makes the cast throw InvalidCastException.
            IRelation relation = (IRelation)model.Prototype.GetRelation(name).Invoke(model, null);

            //also add nested relations
            AddNestedRelationsUnder(relation, name);

            return relation;
        }

        internal void AddNestedRelationsUnder(IRelation eagerLoadedRelation, string relationName)
        {
            // The trailing dot keeps names that merely share a prefix from matching: for posts,
            // "posts.comments" matches but "postsArchive.x" does not.
            string wildCard = relationName + "."; //used to match nested relations 

            foreach (var entry in eagerLoad)
            {
                if( entry.Key.StartsWith(wildCard)) 
                {
                    // Strips the parent prefix, so under posts the keys posts.comments and
                    // posts.comments.author are passed as comments and comments.author.
                    string nestedName = entry.Key.Substring(wildCard.Length); //cut down the wildcard

                    eagerLoadedRelation.AddEagerLoadRelation(nestedName);
                }
            }
        }

        /**
         * Execution
         */

        public static List<TModel> FromReader(IDataReader reader)
        {
            // Reads every remaining row of the reader. It neither opens nor disposes the reader,
            // which stays with the caller.
            List<TModel> models = new List<TModel>();

            // Dapper's GetRowParser builds a mapping from the reader's current columns to TModel.
            // It is obtained once before the loop and reused for each row.
            Func<IDataReader, TModel> parser = reader.GetRowParser<TModel>();

            while (reader.Read())
            {
                TModel model = parser(reader);

                // Each model's retrieval hook runs before the model is added, and so before any
                // relations are eager loaded.
                model.OnRetrievedFromDatabase();

                models.Add(model);
            }

            return models;
        }

        public IDataReader ExecuteReader(IDbTransaction transaction = null, int? timeout = null)
        {
            // The reader is returned open. Get disposes it with a using block, and other callers
            // must do the same.
            return model.GetQueryFactory().ExecuteReader(ToXQuery(), transaction, timeout);
        }

        public IEnumerable<TModel> Get(IDbTransaction transaction, int? timeout = null)
        {
            return Get(null, transaction, timeout);
        }

        public IEnumerable<TModel> Get(string[] columns = null, IDbTransaction transaction = null, int? timeout = null)
        {
            if (columns != null)
            {
                // Passing columns adds select components to this query for good and sets Method
                // back to "select". Calling Get twice with columns selects them twice.
                Select(columns);
            }

            List<TModel> models;

            // The reader is disposed before eager loading starts, so relation queries run after
            // this result set is closed.
            using (IDataReader reader = ExecuteReader(transaction, timeout))
            {
                models = FromReader(reader);
            }

            if (models == null)
            {
                return Array.Empty<TModel>();
            }

            //if we have loaded at least one result and we have something to eager load
            if (models.Count > 0)
            {
                //before passing models to relationship they must be downcasted to preserve dynamic dispatch of overloaded methods
                EagerLoadRelations(models.Cast<IModel>(), transaction, timeout);
            }

            return models;
        }

        public Task<IEnumerable<TModel>> GetAsync(IDbTransaction transaction = null, int? timeout = null)
        {
            // Runs the blocking Get on a thread-pool thread with no cancellation, and the same
            // transaction is used from that thread.
            return Task.Run(() => Get(transaction, timeout));
        }

        public TModel FirstOrDefault(IDbTransaction transaction, int? timeout = null)
        {
            return FirstOrDefault(null, transaction, timeout);
        }

        public TModel FirstOrDefault(string[] columns = null, IDbTransaction transaction = null, int? timeout = null)
        {
            // Take(1) replaces the limit on this query itself, so later Get calls on the same
            // instance also return at most one row.
            Take(1);

            return Get(columns, transaction, timeout).FirstOrDefault();
        }

        public TModel First(IDbTransaction transaction, int? timeout = null)
        {
            return First(null, transaction, timeout);
        }

        public TModel First(string[] columns = null, IDbTransaction transaction = null, int? timeout = null)
        {
            Take(1);

            // Enumerable.First throws InvalidOperationException when no row matches, where
            // FirstOrDefault returns default instead.
            return Get(columns, transaction, timeout).First();
        }

        public TModel Find(object id, IDbTransaction transaction = null, int? timeout = null)
        {
            // Adds a primary-key Where to this query, then limits it to one row. Both stay on this
            // instance, so reusing the query after Find keeps the key filter.
            WhereKey(id);

            return FirstOrDefault(null, transaction, timeout);
        }

        public ModelPaginationResult<TModel> Paginate(int page, int perPage = 25, IDbTransaction transaction = null, int? timeout = null)
        {
            // Both arguments are validated before any database call: page 0 or perPage 0 throws
            // ArgumentException.
            if (page < 1)
            {
                throw new ArgumentException("Page param should be greater than or equal to 1", nameof(page));
            }

            if (perPage < 1)
            {
                throw new ArgumentException("PerPage param should be greater than or equal to 1", nameof(perPage));
            }

            // Counts rows matching this query with its scopes applied. This total goes into the
            // result.
            long count = Count<long>(null, transaction, timeout);

            // The page is fetched on a clone, so this query keeps its own offset and limit. Page 3
            // with perPage 25 gives Skip(50).Take(25). With a count of zero, no page query is
            // sent.
            IEnumerable<TModel> models = count > 0
                ? Clone()
                    .ForPage(page, perPage)
                    .Get(transaction, timeout)
                : Enumerable.Empty<TModel>();

            // The result receives this query together with the total, the page number and the page
            // size.
            return new ModelPaginationResult<TModel>(this, count, models, page, perPage);
        }

        public async Task<ModelPaginationResult<TModel>> PaginateAsync(int page, int perPage = 25, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            // The token can only keep the work from starting. Once Paginate runs, the token is not
            // checked.
            return await Task.Run(() => Paginate(page, perPage, transaction, timeout), cancellationToken);
        }

        public T Count<T>(string[] columns = null, IDbTransaction transaction = null, int? timeout = null)
        {
            // Scopes are applied on a copy first, so soft-deleted rows are left out of the count
            // unless their scope was removed.
            return ToXQuery().Count<T>(columns, transaction, timeout);
        }

        public Task<T> CountAsync<T>(string[] columns = null, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().CountAsync<T>(columns, transaction, timeout);
        }

        public T Min<T>(string column, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Min<T>(column, transaction, timeout);
        }

        public Task<T> MinAsync<T>(string column = null, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().MinAsync<T>(column, transaction, timeout);
        }

        public T Max<T>(string column, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Max<T>(column, transaction, timeout);
        }

        public Task<T> MaxAsync<T>(string column = null, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().MaxAsync<T>(column, transaction, timeout);
        }

        public T Average<T>(string column, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Average<T>(column, transaction, timeout);
        }

        public Task<T> AverageAsync<T>(string column = null, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().AverageAsync<T>(column, transaction, timeout);
        }

        public T Sum<T>(string column, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Sum<T>(column, transaction, timeout);
        }

        public Task<T> SumAsync<T>(string column = null, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().SumAsync<T>(column, transaction, timeout);
        }

        public T Aggregate<T>(string aggregateOperation, string[] columns, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Aggregate<T>(aggregateOperation, columns, transaction, timeout);
        }

        public Task<T> AggregateAsync<T>(string agregateOperation, string[] columns, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().AggregateAsync<T>(agregateOperation, columns, transaction, timeout);
        }

        public int Delete(IDbTransaction transaction = null, int? timeout = null)
        {
            // Scopes are applied on a copy, so for a soft-deleting model the delete only touches
            // rows whose deleted-at column is null.
            return ToXQuery().Delete(transaction, timeout);
        }

        public Task DeleteAsync(IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().DeleteAsync(transaction, timeout);
        }

        public T InsertGetId<T>(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null)
        {
            // ToDictionary throws ArgumentException when the sequence holds a key twice, so
            // duplicate column names fail before anything is sent.
            return ToXQuery().InsertGetId<T>(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public T InsertGetId<T>(object data, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().InsertGetId<T>(data, transaction, timeout);
        }

        public Task<T> InsertGetIdAsync<T>(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().InsertGetIdAsync<T>(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public Task<T> InsertGetIdAsync<T>(object data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().InsertGetIdAsync<T>(data, transaction, timeout);
        }

        public int Insert(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null)
        {
            // Duplicate keys throw while the dictionary is built, as in InsertGetId.
            return ToXQuery().Insert(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public int Insert(object data, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Insert(data, transaction, timeout);
        }

        public Task<int> InsertAsync(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().InsertAsync(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public Task<int> InsertAsync(object data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().InsertAsync(data, transaction, timeout);
        }

        public int Update(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null)
        {
            // The update carries this query's Where clauses and scopes. For a soft-deleting model
            // it leaves deleted rows untouched unless WithTrashed was called, as Restore does.
            return ToXQuery().Update(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public int Update(object data, IDbTransaction transaction = null, int? timeout = null)
        {
            return ToXQuery().Update(data, transaction, timeout);
        }

        public Task<int> UpdateAsync(IEnumerable<KeyValuePair<string, object>> data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().UpdateAsync(data.ToDictionary(x => x.Key, x => x.Value), transaction, timeout);
        }

        public Task<int> UpdateAsync(object data, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return ToXQuery().UpdateAsync(data, transaction, timeout);
        }

        public bool Exists(IDbTransaction transaction = null, int? timeout = null)
        {
            // Uses a full count, so the database counts every matching row even though only zero
            // versus non-zero matters here.
            return Count<long>(null, transaction, timeout) > 0;
        }

        public bool NotExist(IDbTransaction transaction = null, int? timeout = null)
        {
            return !Exists(transaction, timeout);
        }

        public Task<bool> ExistsAsync(IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            // The token is passed only to Task.Run. It can keep the count from starting but cannot
            // stop one in progress.
            return Task.Run(() => Exists(transaction, timeout), cancellationToken);
        }

        public Task<bool> NotExistsAsync(IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => NotExist(transaction, timeout), cancellationToken);
        }

        public void Chunk(int chunkSize, Func<IEnumerable<TModel>, int, bool> func, IDbTransaction transaction = null, int? timeout = null)
        {
            // The callback runs for page 1 even when nothing matches, receiving an empty list.
            // Returning false stops before any further page is fetched.
            var result = Paginate(1, chunkSize, transaction, timeout);

            //as long as true continue, else exit
            if (!func(result.List, 1)) return;

            while (result.HasNext)
            {
                // Each further page comes from the pagination result's Next, called with the
                // transaction. The loop ends when HasNext is false or the callback returns false.
                result = result.Next(transaction);

                if (!func(result.List, result.Page)) return;
            }
        }

        public void Chunk(int chunkSize, Action<IEnumerable<TModel>, int> action, IDbTransaction transaction = null, int? timeout = null)
        {
            var result = Paginate(1, chunkSize, transaction, timeout);

            // Pages the same way as the Func overload, but the action cannot stop early, so every
            // page is visited.
            action(result.List, 1);

            while (result.HasNext)
            {
                result = result.Next(transaction);

                action(result.List, result.Page);
            }
        }

        public Task ChunkAsync(int chunkSize, Func<IEnumerable<TModel>, int, bool> func, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            // Runs the synchronous Chunk on a thread-pool thread, so the callbacks run there too.
            return Task.Run(() => Chunk(chunkSize, func, transaction, timeout), cancellationToken);
        }

        public Task ChunkAsync(int chunkSize, Action<IEnumerable<TModel>, int> action, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => Chunk(chunkSize, action, transaction, timeout), cancellationToken);
        }

        public int Increment(string column, int value = 1, IDbTransaction transaction = null, int? timeout = null)
        {
            // AsIncrement sets this query's Method to "update" and its update clause, and both
            // remain after the call. Any Where clauses already on the query, plus the scopes,
            // limit which rows change.
            return model.GetQueryFactory().Execute(AsIncrement(column, value).ToXQuery(), transaction, timeout);
        }

        public Task<int> IncrementAsync(string column, int value = 1, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => Increment(column, value, transaction, timeout), cancellationToken);
        }

        public int Decrement(string column, int value = 1, IDbTransaction transaction = null, int? timeout = null)
        {
            // Negates value, so Decrement("stock", 2) runs the same update as Increment("stock",
            // -2).
            return Increment(column, -value, transaction, timeout);
        }

        public Task<int> DecrementAsync(string column, int value = 1, IDbTransaction transaction = null, int? timeout = null, CancellationToken cancellationToken = default)
        {
            return Task.Run(() => Decrement(column, value, transaction, timeout), cancellationToken);
        }

        public bool HasOffset(string engineCode = null)
        {
            // A missing offset reads as 0, so an explicit Offset(0) and no offset both give false.
            return GetOffset(engineCode) > 0;
        }

        public bool HasLimit(string engineCode = null)
        {
            // A missing limit reads as 0, so Limit(0) and no limit both give false.
            return GetLimit(engineCode) > 0;
        }

        internal int GetOffset(string engineCode = null)
        {
            // Falls back to the engine scope set by For, so inside a For callback the
            // engine-specific offset is read.
            engineCode = engineCode ?? EngineScope;

            return GetOneComponent<SqlKata.OffsetClause>("offset", engineCode)?.Offset ?? 0;
        }

        public ModelQuery<TModel> As(string alias)
        {
            // Mutates this instance; With(alias, query) relies on this.
            QueryAlias = alias;

            return this;
        }

        public ModelQuery<TModel> For(string engine, Func<ModelQuery<TModel>, ModelQuery<TModel>> fn)
        {
            // While EngineScope is set, components that fn adds through the SqlKata base methods
            // are tied to that engine.
            EngineScope = engine;
            var query = fn(this);
            // Reset to null rather than to any engine set before the call, so a nested For clears
            // the outer engine. If fn throws, the engine stays set.
            EngineScope = null;
            return query;
        }

        /// <summary>
        /// Sets a limit to this query, if there is an exist limit it replaces it.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Limit(int value)
        {
            var limitClause = new SqlKata.LimitClause { Limit = value };

            // Replacing rather than adding keeps one limit clause per engine scope, so Take(10)
            // followed by Take(5) leaves 5.
            return AddOrReplaceComponent("limit", limitClause);
        }

        /// <summary>
        /// Sets an offset to this query. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Offset(int value)
        {
            var offsetClause = new SqlKata.OffsetClause { Offset = value };

            // Replaces any earlier offset the same way Limit does.
            return AddOrReplaceComponent("offset", offsetClause);
        }

        /// <inheritdoc cref="Limit(int)"/>
        public ModelQuery<TModel> Take(int limit)
        {
            return Limit(limit);
        }

        /// <inheritdoc cref="Offset(int)"/>
        public ModelQuery<TModel> Skip(int offset)
        {
            return Offset(offset);
        }

        /// <summary>
        /// set the limit and offset for a given page.
        /// </summary>
        /// <param name="page">the page number, starts from 1.</param>
        /// <param name="perPage">number of records per page. Default 15.</param>
        /// <returns></returns>
        public ModelQuery<TModel> ForPage(int page, int perPage = 15)
        {
            // Offset is (page - 1) * perPage: page 3 with perPage 15 skips 30 rows and takes 15.
            // page is not checked here, so page 0 gives an offset of -perPage.
            return Skip((page - 1) * perPage).Take(perPage);
        }

        internal int GetLimit(string engineCode = null)
        {
            // Falls back to the engine scope set by For, and reads 0 when no limit exists.
            engineCode = engineCode ?? EngineScope;

            return GetOneComponent<SqlKata.LimitClause>("limit", engineCode)?.Limit ?? 0;
        }

        /// <summary>
        /// Apply a given callback if condition is true 
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="whenTrue">Callback to execute if condition is true</param>
        /// <param name="whenFalse">Callback to execute if condition is false</param>
        /// <returns></returns>
        public ModelQuery<TModel> When
        (
            bool condition,
            Func<ModelQuery<TModel>, ModelQuery<TModel>> whenTrue,
            Func<ModelQuery<TModel>, ModelQuery<TModel>> whenFalse = null
        )
        {
            // A null callback for the chosen branch is skipped, and the query is returned
            // unchanged. A callback may return a different query, and that is what the caller
            // gets.
            if (condition && whenTrue != null)
                return whenTrue(this);
            else if (!condition && whenFalse != null)
                return whenFalse(this);

            return this;
        }

        /// <summary>
        /// Apply a given callback if condition is false 
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="callback">Callback to execute if condition is false</param>
        /// <returns></returns>
        public ModelQuery<TModel> WhenNot
        (
            bool condition,
            Func<ModelQuery<TModel>, ModelQuery<TModel>> callback
        )
        {
            // callback is not null-checked, so a null callback throws NullReferenceException when
            // condition is false.
            if (!condition)
                return callback(this);

            return this;
        }

        public ModelQuery<TModel> OrderBy(params string[] columns)
        {
            foreach (var column in columns)
            {
                // Each call appends, so OrderBy("a").OrderByDesc("b") sorts by a, then b. Earlier
                // orderings are never cleared.
                AddComponent("order", new SqlKata.OrderBy { Column = column, Ascending = true });
            }

            return this;
        }

        /// <summary>
        /// Sort the query by the given columns in a descending order.
        /// </summary>
        /// <param name="columns">Column names</param>
        /// <returns></returns>
        public ModelQuery<TModel> OrderByDesc(params string[] columns)
        {
            foreach (var column in columns)
            {
                AddComponent("order", new SqlKata.OrderBy { Column = column, Ascending = false });
            }

            return this;
        }

        public ModelQuery<TModel> OrderByRaw(string expression, params object[] bindings)
        {
            // SqlKata's Flatten expands enumerable bindings into separate values, so an array
            // passed as one binding fills several placeholders.
            return AddComponent("order", new SqlKata.RawOrderBy
            {
                Expression = expression,
                Bindings = SqlKata.Helper.Flatten(bindings).ToArray(),
            });
        }

        public ModelQuery<TModel> OrderByRandom()
        {
            return AddComponent("order", new SqlKata.OrderByRandom());
        }

        /// <summary>
        /// Add a "select" clause to the query
        /// </summary>
        /// <param name="columns">Aliased columns are supported using the "As" keyword or using "column alias" expression. E.g. "users.id As UserId" or "users.id UserId"</param>
        /// <returns></returns>
        public ModelQuery<TModel> Select(params string[] columns)
        {
            return Select(columns.AsEnumerable());
        }

        /// <inheritdoc cref="Select(string[])"/>
        public ModelQuery<TModel> Select(IEnumerable<string> columns)
        {
            // Sets Method to "select", overriding an earlier AsDelete, AsUpdate or aggregate setup
            // on this query.
            Method = "select";
            // SqlKata's ExpandExpression splits brace lists into separate columns, so "users.{id,
            // name}" becomes users.id and users.name. Plain names pass through as one column.
            columns = columns
                .Select(x => SqlKata.Helper.ExpandExpression(x))
                .SelectMany(x => x)
                .ToArray();

            foreach (var column in columns)
            {
                var trimmed = column;

                AddComponent("select", new SqlKata.Column { Name = trimmed });
            }

            return this;
        }

        /// <summary>
        /// Add a raw "select" clause to the query
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="bindings"></param>
        /// <returns></returns>
        public ModelQuery<TModel> SelectRaw(string sql, params object[] bindings)
        {
            Method = "select";
            // Bindings are stored as given, without the flattening OrderByRaw applies.
            AddComponent("select", new SqlKata.RawColumn { Expression = sql, Bindings = bindings });

            return this;
        }

        /// <summary>
        /// Add a sub-query on the select clause
        /// </summary>
        /// <param name="query"></param>
        /// <param name="alias"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Select(SqlKata.Query query, string alias)
        {
            Method = "select";
            // The subquery is cloned, so setting its alias does not change the caller's query
            // object.
            query = query.Clone();

            AddComponent("select", new SqlKata.QueryColumn { Query = query.As(alias) });

            return this;
        }

        public ModelQuery<TModel> Select(Func<SqlKata.Query, SqlKata.Query> callback, string alias)
        {
            // The callback starts from a plain SqlKata query on this model's table, without this
            // model's scopes.
            var query = callback(new SqlKata.Query(model.Prototype.TableName));
            return Select(query, alias);
        }

        /// <summary>
        /// Combine two select statements using union
        /// </summary>
        /// <param name="operation">The combine operation to perform </param>
        /// <param name="all">Should perform operation on all columns or distinct ones</param>
        /// <param name="query"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Combine(string operation, bool all, ModelQuery<TModel> query)
        {
            // Both this query and the other must be selects. An AsDelete or aggregate setup on
            // either throws InvalidOperationException.
            if (Method != "select" || query.Method != "select")
            {
                throw new InvalidOperationException("Only select queries can be combined.");
            }

            // query.ToXQuery() snapshots the other query with its scopes applied and its clauses
            // copied, so later changes to that query are not seen here.
            return AddComponent(
                    "combine",
                    new SqlKata.Combine
                    {
                        Query = query.ToXQuery(), // combining shuold always be the last operation
                        Operation = operation,
                        All = all
                    }
             );
        }

        public ModelQuery<TModel> CombineRaw(string sql, params object[] bindings)
        {
            // Only this query's Method is checked, since a raw combine has no query object of its
            // own.
            if (Method != "select")
            {
                throw new InvalidOperationException("Only select queries can be combined.");
            }

            // No operation keyword is stored, so UnionRaw, ExceptRaw and IntersectRaw all produce
            // the same clause; the SQL text itself decides the operation.
            return AddComponent(
                       "combine",
                       new SqlKata.RawCombine
                       {
                           Expression = sql,
                           Bindings = bindings
                       }
                );
        }

        public ModelQuery<TModel> Union(ModelQuery<TModel> query, bool all = false)
        {
            return Combine("union", all, query);
        }

        public ModelQuery<TModel> UnionAll(ModelQuery<TModel> query)
        {
            return Union(query, true);
        }

        /// <summary>
        /// Combine two select statements using union
        /// </summary>
        /// <param name="all">Should perform operation on all columns or distinct ones</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Union(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback, bool all = false)
        {
            // The callback receives a NewQuery on the same model with default scopes, so the
            // combined query also filters soft-deleted rows.
            var query = callback(NewQuery());
            return Union(query, all);
        }

        public ModelQuery<TModel> UnionAll(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback)
        {
            return Union(callback, true);
        }

        public ModelQuery<TModel> UnionRaw(string sql, params object[] bindings)
        {
            // Identical to CombineRaw: the raw SQL must spell out the union itself.
            return CombineRaw(sql, bindings);
        }

        /// <summary>
        /// Combine two select statements using except
        /// </summary>
        /// <param name="all">Should perform operation on all columns or distinct ones</param>
        /// <param name="query"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Except(ModelQuery<TModel> query, bool all = false)
        {
            return Combine("except", all, query);
        }

        public ModelQuery<TModel> ExceptAll(ModelQuery<TModel> query)
        {
            return Except(query, true);
        }

        public ModelQuery<TModel> Except(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback, bool all = false)
        {
            var query = callback(NewQuery());
            return Except(query, all);
        }

        public ModelQuery<TModel> ExceptAll(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback)
        {
            return Except(callback, true);
        }

        public ModelQuery<TModel> ExceptRaw(string sql, params object[] bindings)
        {
            // Identical to UnionRaw and IntersectRaw; only the SQL text differs between them.
            return CombineRaw(sql, bindings);
        }

        /// <summary>
        /// Combine two select statements using intersect
        /// </summary>
        /// <param name="all">Should perform operation on all columns or distinct ones</param>
        /// <param name="query"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Intersect(ModelQuery<TModel> query, bool all = false)
        {
            return Combine("intersect", all, query);
        }

        public ModelQuery<TModel> IntersectAll(ModelQuery<TModel> query)
        {
            return Intersect(query, true);
        }

        /// <summary>
        /// Combine two select statements using intersect
        /// </summary>
        /// <param name="all">Should perform operation on all columns or distinct ones</param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public ModelQuery<TModel> Intersect(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback, bool all = false)
        {
            var query = callback(NewQuery());
            return Intersect(query, all);
        }

        public ModelQuery<TModel> IntersectAll(Func<ModelQuery<TModel>, ModelQuery<TModel>> callback)
        {
            return Intersect(callback, true);
        }

        public ModelQuery<TModel> IntersectRaw(string sql, params object[] bindings)
        {
            return CombineRaw(sql, bindings);
        }

        private ModelQuery<TModel> Join(Func<SqlKata.Join, SqlKata.Join> callback)
        {
            // The join starts as an inner join. The public overloads then call AsType or AsCross
            // inside their callbacks, and that call decides the final type.
            var join = callback(new SqlKata.Join().AsInner());

            return AddComponent("join", new SqlKata.BaseJoin { Join = join });
        }

        public ModelQuery<TModel> Join(
            string table, string first, string second,
            string op = "=",
            string type = "inner join"
        )
        {
            // first and second are compared with op in the ON condition, as in Join("posts",
            // "users.id", "posts.user_id").
            return Join(j => j.JoinWith(table).WhereColumns(first, op, second).AsType(type));
        }

        public ModelQuery<TModel> Join(
            string table,
            Func<SqlKata.Join, SqlKata.Join> callback,
            string type = "inner join"
        )
        {
            return Join(j => j.JoinWith(table).Where(callback).AsType(type));
        }

        public ModelQuery<TModel> Join(
            ModelQuery<TModel> query,
            Func<SqlKata.Join, SqlKata.Join> onCallback,
            string type = "inner join"
        )
        {
            // The joined query is snapshotted through ToXQuery, with its scopes applied, at the
            // moment of this call.
            return Join(j => j.JoinWith(query.ToXQuery()).Where(onCallback).AsType(type));
        }

        public ModelQuery<TModel> LeftJoin(string table, string first, string second, string op = "=")
        {
            return Join(table, first, second, op, type: "left join");
        }

        public ModelQuery<TModel> LeftJoin(
            string table,
            Func<SqlKata.Join, SqlKata.Join> callback
        )
        {
            return Join(table, callback, type: "left join");
        }

        public ModelQuery<TModel> LeftJoin(
            ModelQuery<TModel> query,
            Func<SqlKata.Join, SqlKata.Join> onCallback
        )
        {
            return Join(query, onCallback, type: "left join");
        }

        public ModelQuery<TModel> RightJoin(string table, string first, string second, string op = "=")
        {
            return Join(table, first, second, op, type: "right join");
        }

        public ModelQuery<TModel> RightJoin(
            string table,
            Func<SqlKata.Join, SqlKata.Join> callback
        )
        {
            return Join(table, callback, type: "right join");
        }

        public ModelQuery<TModel> RightJoin(
            ModelQuery<TModel> query,
            Func<SqlKata.Join, SqlKata.Join> onCallback
        )
        {
            return Join(query, onCallback, type: "right join");
        }

        public ModelQuery<TModel> CrossJoin(string table)
        {
            // A cross join has no ON condition, so no callback is taken.
            return Join(j => j.JoinWith(table).AsCross());
        }

        /// <summary>
        /// Start building a Common Table Expression query
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public ModelQuery<TModel> With(ModelQuery<TModel> query)
        {
            // The alias is checked before cloning. A missing, empty or whitespace-only alias
            // throws InvalidOperationException.
            if (string.IsNullOrWhiteSpace(query.QueryAlias))
            {
                throw new InvalidOperationException("No Alias found for the CTE query");
            }

            // Cloned so that clearing the alias below leaves the caller's query untouched.
            query = query.Clone();
            
            string alias = query.QueryAlias.Trim();
            // The trimmed name goes onto the CTE clause, and the embedded query's own alias is
            // cleared so the query itself carries none.
            query.QueryAlias = null;

            return AddComponent(
                        "cte", 
                        new SqlKata.QueryFromClause { Query = (SqlKata.Query)query.ToXQuery(), Alias = alias }
                    );
        }

        /// <summary>
        /// Start building a Common Table Expression query
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public ModelQuery<TModel> With(Func<ModelQuery<TModel>, ModelQuery<TModel>> fn)
        {
            // The callback gets a NewQuery on the same model and must give it an alias with As, or
            // the call throws.
            return With(fn(NewQuery()));
        }

        /// <summary>
        /// Start building a Common Table Expression query
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public ModelQuery<TModel> With(string alias, ModelQuery<TModel> query)
        {
            // As sets the alias on the caller's own query object before it is cloned, so that
            // object keeps the alias afterwards.
            return With(query.As(alias));
        }

        /// <summary>
        /// Start building a Common Table Expression query
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="fn"></param>
        /// <returns></returns>
        public ModelQuery<TModel> With(string alias, Func<ModelQuery<TModel>, ModelQuery<TModel>> fn)
        {
            return With(alias, fn(NewQuery()));
        }

        /// <summary>
        /// Start building a Common Table Expression query
        /// </summary>
        /// <param name="alias"></param>
        /// <param name="sql"></param>
        /// <param name="bindings"></param>
        /// <returns></returns>
        public ModelQuery<TModel> WithRaw(string alias, string sql, params object[] bindings)
        {
            // Unlike With, the alias is neither checked nor trimmed, and the bindings are stored
            // unflattened.
            return AddComponent(
                        "cte",
                        new SqlKata.RawFromClause { Alias = alias, Expression = sql, Bindings = bindings }
                    );
        }
    }
}
