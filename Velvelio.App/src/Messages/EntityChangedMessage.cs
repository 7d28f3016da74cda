/*
 * Generic message announcing that an entity of type TModel changed, with the kind of change.
 */
namespace Velvelio.App.Messages
{
    public class EntityChangedMessage<TModel>
    {
        public TModel Entity { get; }
        public EntityChangeType ChangeType { get; }

        public EntityChangedMessage(EntityChangeType changeType, TModel entity)
        {
            ChangeType = changeType;
            Entity = entity;
        }
    }
}
