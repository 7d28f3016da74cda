using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Velvelio.Database.Eloquent.Relations;

namespace Velvelio.Database.Eloquent
{
    /// <summary>
    /// Base of every model: static query entry points on the table of T, and per instance the
    /// saving, deleting and relation loading. Two models are equal when they have the same type
    /// and the same, non-default, primary key.
    /// </summary>
    public abstract class Model<T> : IModel where T : Model<T>, new()
    {
        private static ModelPrototype prototype;

        private readonly Dictionary<string, object[]> relations = new Dictionary<string, object[]>();

        /// <summary>
        /// Column values as last read from or written to the database.
        /// </summary>
        private Dictionary<string, object> original = new Dictionary<string, object>();

        private Dictionary<string, object> changed = new Dictionary<string, object>();

        public ModelPrototype Prototype => GetPrototype();

        /// <summary>
        /// False for a new instance, true once it was read from the database or inserted.
        /// </summary>
        public bool ExistsInDB { get; protected set; }

        public static ModelPrototype GetPrototype()
        {
            return prototype ??= new ModelPrototype(typeof(T));
        }

        public static ModelQuery<T> NewQuery()
        {
            return new ModelQuery<T>(new T());
        }

        public static ModelQuery<T> Select(params string[] columns)
        {
            return NewQuery().Select(columns);
        }

        public static ModelQuery<T> Where(string column, object value)
        {
            return NewQuery().Where(column, value);
        }

        public static ModelQuery<T> Where(string column, string op, object value)
        {
            return NewQuery().Where(column, op, value);
        }

        public static IEnumerable<T> All()
        {
            return NewQuery().Get().ToList();
        }

        /// <summary>
        /// Null when no row has this key.
        /// </summary>
        public static T Find(object id)
        {
            return NewQuery().Find(id);
        }

        public virtual void OnRetrievedFromDatabase()
        {
            ExistsInDB = true;
            SyncOriginal();
        }

        public QueryFactory GetQueryFactory()
        {
            return DB.Connection(Prototype.ConnectionName);
        }

        public string GetKeyName()
        {
            return Prototype.PrimaryKey?.ColumnName;
        }

        public object GetAttribute(string name)
        {
            return Prototype.GetColumn(name)?.GetValue(this);
        }

        public void SetRelation(string relationName, object[] relatedModels)
        {
            relations[relationName] = relatedModels;
        }

        public void UnsetRelation(string relationName)
        {
            relations.Remove(relationName);
        }

        /// <summary>
        /// Inserts a new model (stamping both timestamps and writing a generated key back) or
        /// updates the changed columns of an existing one (stamping UpdatedAt). Soft-deleted rows
        /// are updated too.
        /// </summary>
        public virtual bool Save()
        {
            var proto = Prototype;
            var now = Now();

            if (!ExistsInDB)
            {
                proto.CreatedAtColumn?.SetValue(this, now);
                proto.UpdatedAtColumn?.SetValue(this, now);

                var data = proto.Columns
                    .Where(c => c.ShouldBeStored && !(c == proto.PrimaryKey && proto.IncrementsKey))
                    .ToDictionary(c => c.ColumnName, c => c.GetValue(this));

                if (proto.PrimaryKey != null && proto.IncrementsKey)
                {
                    var id = NewQuery().InsertGetId<object>(data);
                    var keyType = proto.PrimaryKey.Type;
                    proto.PrimaryKey.SetValue(this, Convert.ChangeType(id, Nullable.GetUnderlyingType(keyType) ?? keyType));
                }
                else
                {
                    NewQuery().Insert(data);
                }

                ExistsInDB = true;
                changed = new Dictionary<string, object>();
                SyncOriginal();
                return true;
            }

            changed = GetDirty();

            if (changed.Count == 0)
            {
                return true;
            }

            if (proto.UpdatedAtColumn != null)
            {
                changed.TryAdd(proto.UpdatedAtColumn.ColumnName, proto.UpdatedAtColumn.GetValue(this));
                proto.UpdatedAtColumn.SetValue(this, now);
            }

            var values = changed.Keys.ToDictionary(name => name, name => proto.GetColumn(name).GetValue(this));
            NewQuery().WithoutScopes().WhereKey(GetKey()).Update(values);

            SyncOriginal();
            return true;
        }

        /// <summary>
        /// Sets DeletedAt where the model soft deletes, else deletes the row by key.
        /// </summary>
        public virtual bool Delete()
        {
            var proto = Prototype;

            if (proto.SoftDeletes)
            {
                var now = Now();
                var values = new Dictionary<string, object> { [proto.DeletedAtColumn.ColumnName] = now };
                proto.DeletedAtColumn.SetValue(this, now);

                if (proto.UpdatedAtColumn != null)
                {
                    values[proto.UpdatedAtColumn.ColumnName] = now;
                    proto.UpdatedAtColumn.SetValue(this, now);
                }

                int updated = NewQuery().WithoutScopes().WhereKey(GetKey()).Update(values);
                SyncOriginal();
                return updated > 0;
            }

            int deleted = NewQuery().WithoutScopes().WhereKey(GetKey()).Delete();
            ExistsInDB = false;
            return deleted > 0;
        }

        /// <summary>
        /// Reads the row again by key, soft-deleted or not, and copies its stored columns here.
        /// </summary>
        public void Refresh(bool unsetRelations = false)
        {
            var fresh = NewQuery().WithoutScopes().Find(GetKey());

            foreach (var column in Prototype.Columns.Where(c => c.ShouldBeStored))
            {
                column.SetValue(this, column.GetValue(fresh));
            }

            if (unsetRelations)
            {
                relations.Clear();
            }

            ExistsInDB = true;
            SyncOriginal();
        }

        /// <summary>
        /// Eager-loads the given relations, dotted paths included, onto this model.
        /// </summary>
        public void Load(params string[] relations)
        {
            new ModelQuery<T>(this).WithRelation(relations).EagerLoadRelations(new IModel[] { this });
        }

        public bool Is(T other)
        {
            return other != null && Equals(other);
        }

        /// <summary>
        /// The columns written by the last Save, each with the value it had before.
        /// </summary>
        public Dictionary<string, object> GetChanged()
        {
            return changed;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj == null || obj.GetType() != GetType() || IsDefaultKey(GetKey()))
            {
                return false;
            }

            return GetKey().Equals(((T)obj).GetKey());
        }

        public override int GetHashCode()
        {
            var key = GetKey();

            return IsDefaultKey(key) ? RuntimeHelpers.GetHashCode(this) : key.GetHashCode();
        }

        /// <summary>
        /// The foreign key defaults to this model's name plus "Id", the local key to the primary
        /// key.
        /// </summary>
        protected HasMany<R> HasMany<R>(string foreignKey = null, string localKey = null) where R : Model<R>, new()
        {
            return new HasMany<R>(this, foreignKey ?? typeof(T).Name + "Id", localKey);
        }

        protected HasOne<R> HasOne<R>(string foreignKey = null, string localKey = null) where R : Model<R>, new()
        {
            return new HasOne<R>(this, foreignKey ?? typeof(T).Name + "Id", localKey);
        }

        /// <summary>
        /// The foreign key defaults to the related model's name plus "Id", the owner key to its
        /// primary key.
        /// </summary>
        protected BelongsTo<R> BelongsTo<R>(string foreignKey = null, string ownerKey = null) where R : Model<R>, new()
        {
            return new BelongsTo<R>(this, foreignKey ?? typeof(R).Name + "Id",
                ownerKey ?? Model<R>.GetPrototype().PrimaryKey.ColumnName);
        }

        /// <summary>
        /// The pivot table defaults to both model names in alphabetical order, e.g.
        /// "CashClosureMovement"; pivot keys to each model's name plus "Id".
        /// </summary>
        protected BelongsToMany<R> BelongsToMany<R>(string table = null, string foreignPivotKey = null,
            string relatedPivotKey = null, string parentKey = null, string relatedKey = null) where R : Model<R>, new()
        {
            return new BelongsToMany<R>(this,
                table ?? string.Concat(new[] { typeof(T).Name, typeof(R).Name }.OrderBy(n => n, StringComparer.Ordinal)),
                foreignPivotKey ?? typeof(T).Name + "Id",
                relatedPivotKey ?? typeof(R).Name + "Id",
                parentKey ?? GetKeyName(),
                relatedKey ?? Model<R>.GetPrototype().PrimaryKey.ColumnName);
        }

        /// <summary>
        /// The relation name is the method name less "Relation". A loaded relation is returned
        /// as it is; otherwise it is read now and kept.
        /// </summary>
        protected IList<R> GetManyRelated<R>(Func<Relation<R>> relation) where R : Model<R>, new()
        {
            string name = ModelPrototype.RelationName(relation.Method.Name);

            if (!relations.TryGetValue(name, out var models))
            {
                models = relation().GetResults();
                SetRelation(name, models);
            }

            return models.Cast<R>().ToList();
        }

        protected R GetRelated<R>(Func<Relation<R>> relation) where R : Model<R>, new()
        {
            return GetManyRelated(relation).FirstOrDefault();
        }

        private object GetKey()
        {
            return Prototype.PrimaryKey?.GetValue(this);
        }

        private static bool IsDefaultKey(object key)
        {
            return key == null || (key.GetType().IsValueType && key.Equals(Activator.CreateInstance(key.GetType())));
        }

        /// <summary>
        /// The current time in whole seconds, as DATETIME columns keep it.
        /// </summary>
        private static DateTime Now()
        {
            var now = DateTime.Now;
            return now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
        }

        private void SyncOriginal()
        {
            original = Prototype.Columns.Where(c => c.ShouldBeStored).ToDictionary(c => c.ColumnName, c => c.GetValue(this));
        }

        /// <summary>
        /// Stored columns whose value differs from the original, with the original value.
        /// </summary>
        private Dictionary<string, object> GetDirty()
        {
            return Prototype.Columns
                .Where(c => c.ShouldBeStored && !object.Equals(c.GetValue(this), original.GetValueOrDefault(c.ColumnName)))
                .ToDictionary(c => c.ColumnName, c => original.GetValueOrDefault(c.ColumnName));
        }
    }

    /// <summary>
    /// Non-generic entry points for code that names the model only as a type argument.
    /// </summary>
    public static class Model
    {
        public static IEnumerable<T> All<T>() where T : Model<T>, new()
        {
            return Model<T>.All();
        }
    }
}
