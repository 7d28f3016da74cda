using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;

namespace Velvelio.App.Builders
{
    /// <summary>
    /// Common contract for builders that create and persist a model.
    /// </summary>
    public interface IBuilder<T>
    {
        /// <summary>
        /// Used to broadcast change messages after creation.
        /// </summary>
        public IMessenger Messenger { get; set; }

        /// <summary>
        /// Creates an instance of the model.
        /// </summary>
        /// <returns>The created model.</returns>
        T Create();
    }
}
