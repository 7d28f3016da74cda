using SqlKata.Compilers;
using Dapper;
using Velvelio.Database.Schema;

namespace Velvelio.Database
{
    public class SqliteDriver : IDatabaseDriver
    {
        public Compiler Compiler { get; }
        public SchemaCompiler SchemaCompiler { get; }

        public SqliteDriver()
        {
            Compiler = new SqliteCompiler();
            SchemaCompiler = new SqliteSchemaCompiler();
            // Registers a global Dapper handler, so decimal mapping changes for every connection
            // in the process once a SQLite driver is created.
            SqlMapper.AddTypeHandler(typeof(decimal), new DecimalTypeHandler());
            // Without this, Dapper's own decimal type map binds parameters and SetValue never runs.
            SqlMapper.RemoveTypeMap(typeof(decimal));
        }

        // Sqlite gives back if it can, a BigInt datatype for decimal
        // This handler handles that problem and returns the expected value back
        private class DecimalTypeHandler : SqlMapper.TypeHandler<decimal>
        {
            /// <summary>
            /// SQLite may return decimals as integer, real or text values; each is widened to
            /// decimal here.
            /// </summary>
            public override decimal Parse(object value)
            {
                decimal parsedValue;
                if (value is int asInt)
                {
                    parsedValue = asInt;
                }
                else if (value is long asLong)
                {
                    parsedValue = asLong;
                }
                else if (value is double asDouble)
                {
                    // Casting a double outside decimal's range throws OverflowException.
                    parsedValue = (decimal)asDouble;
                }
                else if (value is float asFloat)
                {
                    parsedValue = (decimal)asFloat;
                }
                else if (value is decimal asDecimal)
                {
                    parsedValue = asDecimal;
                }
                else if (value is string asString)
                {
                    // Parsed with the invariant culture, so separators do not depend on the
                    // thread's locale.
                    parsedValue = decimal.Parse(asString, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // Null or DBNull values also land here and throw.
                    throw new System.ArgumentException("Unknown type for decimal");
                }

                return parsedValue;
            }

            // Bound as a double: SQLite gets a decimal as text, which never equals a computed value
            // such as ABS(Amount). The double type also suits MySQL, as this handler is global.
            public override void SetValue(System.Data.IDbDataParameter parameter, decimal value)
            {
                parameter.DbType = System.Data.DbType.Double;
                parameter.Value = (double)value;
            }
        }
    }
}
