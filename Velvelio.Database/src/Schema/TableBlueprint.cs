/*
 * Records a table's schema changes as plain data for a SchemaCompiler to turn into SQL. New
 * columns, indexes, foreign keys and drop commands each go into their own list in call order and
 * are exposed read-only. Most column helpers create a ColumnDefinition tied to this blueprint and
 * return it, so callers can chain modifiers such as Nullable. Index and foreign-key names are
 * derived from Table at the moment they are added, and drop requests are stored as
 * DropCommandDefinition entries rather than executed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Velvelio.Database.Schema
{
    public class TableBlueprint
    {
        public string Table { get; set; }

        public bool IsCreating { get; set; }

        /// <summary>
        /// Static, so it is shared by every blueprint: changing it affects all later Char and
        /// String calls that omit a length. With the value left as is, String("Name") gets
        /// Length(255).
        /// </summary>
        public static int DefaultStringLength { get; set; } = 255;

        private readonly List<ColumnDefinition> columns = new List<ColumnDefinition>();
        private readonly List<IndexDefinition> indices = new List<IndexDefinition>();
        private readonly List<ForeignKeyDefinition> foreignKeys = new List<ForeignKeyDefinition>();
        private readonly List<DropCommandDefinition> dropCommands = new List<DropCommandDefinition>();

        public TableBlueprint(string name)
        {
            this.Table = name;
        }

        /// <summary>
        /// These views wrap the live lists, so items added later show up in them.
        /// </summary>
        public IReadOnlyCollection<ColumnDefinition> Columns => columns;

        public IReadOnlyCollection<IndexDefinition> Indices => indices;

        public IReadOnlyCollection<DropCommandDefinition> DropCommands => dropCommands;

        public IReadOnlyCollection<ForeignKeyDefinition> ForeignKeys => this.foreignKeys;

        /// <summary>
        /// Neither overload checks for an existing column of the same name, so a duplicate is
        /// stored as a second definition.
        /// </summary>
        public ColumnDefinition AddColumn(string type, string name)
        {
            var column = new ColumnDefinition(this, type, name);
            columns.Add(column);
            return column;
        }

        public ColumnDefinition AddColumn(ColumnDefinition column)
        {
            columns.Add(column);
            return column;
        }

        public ColumnDefinition Char(string name, int? length = null)
        {
            return AddColumn("char", name).Length(length ?? DefaultStringLength);
        }

        public ColumnDefinition String(string name, int? length = null)
        {
            return AddColumn("string", name).Length(length ?? DefaultStringLength);
        }

        public ColumnDefinition TinyText(string name)
        {
            return AddColumn("tinyText", name);
        }

        public ColumnDefinition Text(string name)
        {
            return AddColumn("text", name);
        }

        public ColumnDefinition MediumText(string name)
        {
            return AddColumn("mediumText", name);
        }

        public ColumnDefinition LongText(string name)
        {
            return AddColumn("longText", name);
        }

        public ColumnDefinition Integer(string name, bool autoincrements = false, bool unsigned = false)
        {
            // Both flags are always passed on to the column, false included.
            return AddColumn("integer", name).Autoincrements(autoincrements).Unsigned(unsigned);
        }

        public ColumnDefinition TinyInteger(string name, bool autoincrements = false, bool unsigned = false)
        {
            return AddColumn("tinyInteger", name).Autoincrements(autoincrements).Unsigned(unsigned);
        }

        public ColumnDefinition SmallInteger(string name, bool autoincrements = false, bool unsigned = false)
        {
            return AddColumn("smallInteger", name).Autoincrements(autoincrements).Unsigned(unsigned);
        }

        public ColumnDefinition MediumInteger(string name, bool autoincrements = false, bool unsigned = false)
        {
            return AddColumn("mediumInteger", name).Autoincrements(autoincrements).Unsigned(unsigned);
        }

        public ColumnDefinition BigInteger(string name, bool autoincrements = false, bool unsigned = false)
        {
            return AddColumn("bigInteger", name).Autoincrements(autoincrements).Unsigned(unsigned);
        }

        public ColumnDefinition UnsignedInteger(string name, bool autoincrements = false)
        {
            return this.Integer(name, autoincrements, true);
        }

        public ColumnDefinition UnsignedTinyInteger(string name, bool autoincrements = false)
        {
            return this.TinyInteger(name, autoincrements, true);
        }

        public ColumnDefinition UnsignedSmallInteger(string name, bool autoincrements = false)
        {
            return this.SmallInteger(name, autoincrements, true);
        }

        public ColumnDefinition UnsignedMediumInteger(string name, bool autoincrements = false)
        {
            return this.MediumInteger(name, autoincrements, true);
        }

        public ColumnDefinition UnsignedBigInteger(string name, bool autoincrements = false)
        {
            return this.BigInteger(name, autoincrements, true);
        }

        public ColumnDefinition IntegerIncrements(string name)
        {
            return this.UnsignedInteger(name, true);
        }

        public ColumnDefinition TinyIncrements(string name)
        {
            return this.UnsignedTinyInteger(name, true);
        }

        public ColumnDefinition SmallIncrements(string name)
        {
            return this.UnsignedSmallInteger(name, true);
        }

        public ColumnDefinition MediumIncrements(string name)
        {
            return this.UnsignedMediumInteger(name, true);
        }

        public ColumnDefinition BigIncrements(string name)
        {
            return this.UnsignedBigInteger(name, true);
        }

        /// <summary>
        /// The increments helpers chain down to the signed methods with both flags true: Id() calls
        /// BigIncrements, then UnsignedBigInteger, then BigInteger(name, true, true).
        /// SqlServerSchemaCompiler maps the result to BIGINT with IDENTITY PRIMARY KEY, and
        /// SqliteSchemaCompiler maps it to INTEGER PRIMARY KEY.
        /// </summary>
        public ColumnDefinition Id(string name = "Id")
        {
            return this.BigIncrements(name);
        }

        /// <summary>
        /// Float takes non-nullable defaults of 8 and 2, set through an object initializer; neither
        /// compiler's map reads them for float, which becomes FLOAT.
        /// </summary>
        public ColumnDefinition Float(string name, int totalPlaces = 8, int decimalPlaces = 2, bool unsigned = false)
        {
            return AddColumn(new ColumnDefinition(this, "float", name)
            {
                LengthValue = totalPlaces,
                DecimalPlaces = decimalPlaces,
                IsUnsigned = unsigned
            });
        }

        /// <summary>
        /// Double leaves precision and scale null by default, while Decimal defaults to 8 and 2,
        /// which both compilers render as DECIMAL(8,2).
        /// </summary>
        public ColumnDefinition Double(string name, int? totalPlaces = null, int? decimalPlaces = null,
            bool unsigned = false)
        {
            return AddColumn(new ColumnDefinition(this, "double", name)
            {
                LengthValue = totalPlaces,
                DecimalPlaces = decimalPlaces,
                IsUnsigned = unsigned
            });
        }

        public ColumnDefinition Decimal(string name, int? totalPlaces = 8, int? decimalPlaces = 2, bool unsigned = false)
        {
            return AddColumn(new ColumnDefinition(this, "decimal", name)
            {
                LengthValue = totalPlaces,
                DecimalPlaces = decimalPlaces,
                IsUnsigned = unsigned
            });
        }

        public ColumnDefinition UnsignedFloat(string name, int totalPlaces = 8, int decimalPlaces = 2)
        {
            return Float(name, totalPlaces, decimalPlaces, true);
        }

        public ColumnDefinition UnsignedDouble(string name, int? totalPlaces = null, int? decimalPlaces = null)
        {
            return Double(name, totalPlaces, decimalPlaces, true);
        }

        public ColumnDefinition UnsignedDecimal(string name, int? totalPlaces = 8, int? decimalPlaces = 2)
        {
            return Decimal(name, totalPlaces, decimalPlaces, true);
        }

        public ColumnDefinition Boolean(string name)
        {
            return AddColumn("boolean", name);
        }

        public ColumnDefinition Date(string name)
        {
            return AddColumn("date", name);
        }

        public ColumnDefinition DateTime(string name)
        {
            return AddColumn("dateTime", name);
        }

        /// <summary>
        /// Adds CreatedAt and UpdatedAt as dateTime columns without calling Nullable;
        /// DropTimestamps removes the same two names.
        /// </summary>
        public void Timestamps()
        {
            this.DateTime("CreatedAt");
            this.DateTime("UpdatedAt");
        }

        /// <summary>
        /// Only a column is added; a ForeignKeyDefinition for it still has to be registered with
        /// Foreign.
        /// </summary>
        public ColumnDefinition ForeignId(string columnName)
        {
            return this.UnsignedBigInteger(columnName);
        }

        /// <summary>
        /// DropSoftDeletes always drops DeletedAt, so a column created here under another name has
        /// to be removed with DropColumn.
        /// </summary>
        public ColumnDefinition SoftDeletes(string name = "DeletedAt")
        {
            return this.DateTime(name).Nullable();
        }

        public IndexDefinition Index(IEnumerable<string> columns, string name = null)
        {
            return this.AddIndex(IndexType.Index, columns, name);
        }

        public IndexDefinition Primary(IEnumerable<string> columns, string name = null)
        {
            return this.AddIndex(IndexType.Primary, columns, name);
        }

        public IndexDefinition Unique(IEnumerable<string> columns, string name = null)
        {
            return this.AddIndex(IndexType.Unique, columns, name);
        }

        protected IndexDefinition AddIndex(IndexType type, IEnumerable<string> columns, string name = null)
        {
            // Without an explicit name, one is built from the table, the columns and the enum
            // member name, so Unique(new[] { "Email" }) on table users gives users_Email_Unique. A
            // given name is used as is, and duplicate names are not checked.
            var index = new IndexDefinition(type, columns, name ?? this.CreateIndexName(type.ToString(), columns));
            this.indices.Add(index);
            return index;
        }

        protected string CreateIndexName(string type, IEnumerable<string> columns)
        {
            // Composite indexes join their columns with underscores, so Index(new[] { "A", "B" })
            // on t yields t_A_B_Index. Because Table is read now, renaming the blueprint later
            // leaves existing names unchanged.
            return this.Table + "_" + string.Join("_", columns.ToArray()) + "_" + type.ToString();
        }

        protected string CreateForeignKeyName(string column)
        {
            // For example, table orders with column UserId yields orders_UserId_Foreign.
            return this.Table + "_" + column + "_Foreign";
        }

        public ForeignKeyDefinition Foreign(string column, string name = null)
        {
            // The returned definition is where the referenced table and column are set;
            // SqliteSchemaCompiler throws if either is still null when CREATE TABLE is compiled.
            var fk = new ForeignKeyDefinition(column, name ?? this.CreateForeignKeyName(column));
            this.foreignKeys.Add(fk);
            return fk;
        }

        /// <summary>
        /// Drop requests are only queued in call order, and nothing checks that the named column
        /// exists.
        /// </summary>
        public void DropColumn(string name)
        {
            dropCommands.Add(
                new DropCommandDefinition(CommandType.DropColumn, name)
            );
        }

        public void DropIndex(string name)
        {
            dropCommands.Add(
                new DropCommandDefinition(CommandType.DropIndex, name)
            );
        }

        public void DropPrimary(string name = "")
        {
            // The empty default name is what SqlServerSchemaCompiler.CompileDropPrimary treats as
            // unknown, making it look up the key's name on the server.
            dropCommands.Add(
                new DropCommandDefinition(CommandType.DropPrimary, name)
            );
        }

        public void DropForeign(string name)
        {
            dropCommands.Add(
                new DropCommandDefinition(CommandType.DropForeign, name)
            );
        }

        public void DropUnique(string name)
        {
            dropCommands.Add(
                new DropCommandDefinition(CommandType.DropUnique, name)
            );
        }

        public void DropTimestamps()
        {
            this.DropColumn("CreatedAt");
            this.DropColumn("UpdatedAt");
        }

        public void DropSoftDeletes()
        {
            this.DropColumn("DeletedAt");
        }

        public void DropColumns(params string[] columns)
        {
            // An empty call adds nothing, and a null array makes the foreach throw a
            // NullReferenceException.
            foreach (var column in columns)
            {
                this.DropColumn(column);
            }
        }
    }
}
