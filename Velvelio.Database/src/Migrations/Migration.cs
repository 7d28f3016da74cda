/*
 * Base for a schema change: Up applies it, Down reverses it, and Name is the key written to the
 * log.
 */
using Velvelio.Database.Schema;

namespace Velvelio.Database.Migrations
{
    public abstract class Migration
    {
        public string Connection { get; } = null;
        public abstract string Name { get; }

        public abstract void Up(SchemaQuery schema);
        public abstract void Down(SchemaQuery schema);
    }
}
