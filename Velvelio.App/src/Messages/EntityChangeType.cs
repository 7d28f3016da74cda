/*
 * Kind of change an entity-changed message reports: created, updated or deleted.
 */
using Velvelio.App.Models;

namespace Velvelio.App.Messages
{
    public enum EntityChangeType
    {
        Created,
        Updated,
        Deleted,
    }
}
