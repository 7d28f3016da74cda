using Humanizer;

namespace Velvelio.Database.Schema
{
    /// <summary>
    /// Fluent description of one column; setters return this so calls can be chained on a
    /// blueprint.
    /// </summary>
    public class ColumnDefinition
    {
        protected TableBlueprint blueprint;
        
        public ColumnDefinition(TableBlueprint blueprint, string type, string name)
        {
            this.blueprint = blueprint;
            Type = type;
            Name = name;
        }

        internal bool IsNullable { get; set; }
        
        internal bool IsAutoincrement { get; set; }
        
        internal bool IsUnsigned { get; set; }
      
        /// <summary>
        /// Marks the column to be altered rather than added.
        /// </summary>
        internal bool IsChange { get; set; }
        
        internal string Type { get; set; }
        
        internal string Name { get; set; }
        
        internal object DefaultValue { get; set; }
        
        internal int? LengthValue { get; set; }
        
        internal int? DecimalPlaces { get; set; }
        
        internal IndexDefinition IndexDefinition { get; set; }


        public ColumnDefinition Nullable(bool value = true)
        {
            IsNullable = value;

            return this;
        }
        public ColumnDefinition Default(object value)
        {
            // Null is stored as DBNull so an explicit null default can be told apart from no
            // default, which leaves DefaultValue null.
            DefaultValue = value ?? System.DBNull.Value;

            return this;
        }
        public ColumnDefinition Length(int value)
        {
            LengthValue = value;

            return this;
        }

        public ColumnDefinition Autoincrements(bool value = true)
        {
            IsAutoincrement = value;

            return this;
        }

        public ColumnDefinition Unsigned(bool value = true)
        {
            IsUnsigned = value;

            return this;
        }

        /// <summary>
        /// Change an existing column
        /// </summary>
        /// <returns>The modified <see cref="ColumnDefinition"/></returns>
        public ColumnDefinition Change()
        {
            IsChange = true;
            return this;
        }

        /// <summary>
        /// Create a simple index on the given columns
        /// </summary>
        /// <param name="name">Optional custom index name</param>
        /// <returns></returns>
        public ColumnDefinition Index(string name = null)
        {
            // The index is registered on the blueprint, not on this column.
            this.blueprint.Index(new[] { Name }, name);

            return this;
        }

        /// <summary>
        /// Create a new primary index on the given columns
        /// </summary>
        /// <param name="name">Optional custom index name</param>
        /// <returns></returns>
        public ColumnDefinition Primary(string name = null)
        {
            this.blueprint.Primary(new[] { Name }, name);

            return this;
        }

        /// <summary>
        /// Create a new unique index on the given columns
        /// </summary>
        /// <param name="name">Optional custom index name</param>
        /// <returns></returns>
        public ColumnDefinition Unique(string name = null)
        {
            this.blueprint.Unique(new[] { Name }, name);

            return this;
        }

        /// <summary>
        /// ForeignKey ColumnName, optional referenceTable
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public ForeignKeyDefinition Constrained(string tableName = null, string columnName = "Id")
        {
            // The table name is derived from the column name; e.g. "UserId" with column "Id" gives
            // "User", pluralized to "Users".
            if (tableName == null)
            {
                tableName = StrBeforeLast(Name, columnName).Pluralize(true);
            }

            // A null name is passed, so the foreign key name is left for later code to decide.
            return blueprint.Foreign(Name, null).References(columnName).On(tableName);
        }


        private string StrBeforeLast(string str, string substring)
        {
            var index = str.LastIndexOf(substring);

            // Cuts at the last occurrence; if the substring is absent the whole name is kept.
            return (index == -1) ? str : str.Substring(0, index);
        }
    }
}
