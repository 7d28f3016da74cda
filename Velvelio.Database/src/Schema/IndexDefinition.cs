/*
 * Holds an index's type, optional name and column sequence, which MySqlSchemaCompiler reads to
 * build its ALTER TABLE ADD statement.
 */
using System.Collections.Generic;

namespace Velvelio.Database.Schema
{
    public class IndexDefinition
    {
        public IEnumerable<string> Columns { get; set; }
        public string Name { get; set; }
        public IndexType Type { get; set; }


        public IndexDefinition(IndexType type, IEnumerable<string> columns, string name)
        {
            Columns = columns;
            Name = name;
            Type = type;
        }
    }
}
