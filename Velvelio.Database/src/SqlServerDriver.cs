/*
 * Supplies SqlKata's SQL Server query compiler and the matching SQL Server schema compiler, both
 * created once in the constructor and exposed read-only.
 */
using Velvelio.Database.Schema;
using SqlKata.Compilers;

namespace Velvelio.Database
{
    public class SqlServerDriver : IDatabaseDriver
    {

        public Compiler Compiler { get; }

        public SchemaCompiler SchemaCompiler { get; }

        
        public SqlServerDriver()
        {
            Compiler = new SqlServerCompiler();
            SchemaCompiler = new SqlServerSchemaCompiler();
        }
    }
}
