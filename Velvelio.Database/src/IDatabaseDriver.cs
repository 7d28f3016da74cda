using Velvelio.Database.Schema;
using SqlKata.Compilers;

namespace Velvelio.Database
{
    /// <summary>
    /// Supplies the query and schema compilers used to turn queries and schema definitions into SQL
    /// for one database.
    /// </summary>
    public interface IDatabaseDriver
    {
        /// <summary>
        /// The SqlKata compiler for this driver.
        /// </summary>
        Compiler Compiler { get; }

        /// <summary>
        /// The schema compiler for this driver.
        /// </summary>
        SchemaCompiler SchemaCompiler { get; }
    }
}
