/*
 * Records which drop command to run and the name it applies to; both are fixed at construction.
 */
namespace Velvelio.Database.Schema
{
    public class DropCommandDefinition
    {
        public DropCommandDefinition(CommandType command, string name)
        {
            this.Type = command;
            this.Name = name;
        }

        public CommandType Type { get; }
        public string Name { get; }
    }
}
