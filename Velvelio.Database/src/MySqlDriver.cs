/*
 * Pairs SqlKata's MySQL query compiler with the MySQL schema compiler, both created once per
 * driver and exposed read-only.
 */
using Velvelio.Database.Schema;
using SqlKata.Compilers;

namespace Velvelio.Database
{
    public class MySqlDriver : IDatabaseDriver
    {

        public Compiler Compiler { get; }

        public SchemaCompiler SchemaCompiler { get; }

        
        public MySqlDriver()
        {
            Compiler = new MySqlCompiler();
            SchemaCompiler = new MySqlSchemaCompiler();
        }
    }
}
