/*
 * Collects one foreign key's column, optional name, referenced table and column, and its update
 * and delete actions. Each fluent setter returns the same instance, so calls such as
 * References(...).On(...) chain. The values are only stored; nothing here checks them or builds
 * SQL.
 */
namespace Velvelio.Database.Schema
{
    public class ForeignKeyDefinition
    {
        public ForeignKeyDefinition(string column, string name)
        {
            ColumnName = column;

            Name = name;
        }
        public string OnDeleteValue { get; set; }
        public string OnUpdateValue { get; set; }
        public string Name { get; set; }
        public string ColumnName { get; set; }
        public string ReferencedColumnName { get; set; }
        public string ReferencedTableName { get; set; }

        public ForeignKeyDefinition On(string tableName)
        {
            ReferencedTableName = tableName;

            return this;
        }
        public ForeignKeyDefinition References(string columnName)
        {
            ReferencedColumnName = columnName;

            return this;
        }

        /// <summary>
        /// The action text is stored verbatim; the helpers below supply "cascade", "restrict" and
        /// "set null".
        /// </summary>
        public ForeignKeyDefinition OnUpdate(string action)
        {
            OnUpdateValue = action;

            return this;
        }
        /// <summary>
        /// A later call replaces the earlier delete action.
        /// </summary>
        public ForeignKeyDefinition OnDelete(string action)
        {
            OnDeleteValue = action;

            return this;
        }
        public ForeignKeyDefinition CascadeOnUpdate()
        {
            return OnUpdate("cascade");
        }
        public ForeignKeyDefinition CascadeOnDelete()
        {
            return OnDelete("cascade");
        }
        public ForeignKeyDefinition RestrictOnDelete()
        {
            return OnDelete("restrict");
        }
        public ForeignKeyDefinition NullOnDelete()
        {
            return OnDelete("set null");
        }
    }
}
