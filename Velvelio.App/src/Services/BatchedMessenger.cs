/*
 * Wraps another messenger so that sent messages are held back until FlushMessages delivers them in
 * send order. Registration and unregistration pass straight through to the wrapped messenger.
 * Default lazily builds one shared instance around the default weak-reference messenger.
 */
using CommunityToolkit.Mvvm.Messaging;
using System;
using System.Collections.Generic;

namespace Velvelio.App.Services
{
    public class BatchedMessenger : IMessenger
    {
        private readonly IMessenger messenger;
        private readonly List<Action> delayedActions = new();
        private static BatchedMessenger? instance;

        public static BatchedMessenger Default => instance ??= new BatchedMessenger(WeakReferenceMessenger.Default);

        public BatchedMessenger(IMessenger messenger)
        {
            this.messenger = messenger;
        }

        public void Cleanup()
        {
            this.messenger.Cleanup();
        }

        public bool IsRegistered<TMessage, TToken>(object recipient, TToken token) where TMessage : class where TToken : IEquatable<TToken> => this.messenger.IsRegistered<TMessage, TToken>(recipient, token);

        public void Register<TRecipient, TMessage, TToken>(TRecipient recipient, TToken token, MessageHandler<TRecipient, TMessage> handler) where TRecipient : class where TMessage : class where TToken : IEquatable<TToken>
        {
            this.messenger.Register<TRecipient, TMessage, TToken>(recipient, token, handler);
        }

        public void Reset() => this.messenger.Reset();

        public TMessage Send<TMessage, TToken>(TMessage message, TToken token) where TMessage : class where TToken : IEquatable<TToken>
        {

            // Only queues the delivery and returns the same message at once, so no recipient has
            // seen it when Send returns.
            delayedActions.Add(() => this.messenger.Send<TMessage, TToken>(message, token));
            return message;
        }



        public void Unregister<TMessage, TToken>(object recipient, TToken token) where TMessage : class where TToken : IEquatable<TToken>
        {
            this.messenger.Unregister<TMessage, TToken>(recipient, token);
        }

        public void UnregisterAll(object recipient)
        {
            this.messenger.UnregisterAll(recipient);
        }

        public void UnregisterAll<TToken>(object recipient, TToken token) where TToken : IEquatable<TToken>
        {
            this.messenger.UnregisterAll(recipient, token);
        }

        public void FlushMessages()
        {
            // Count is read on every pass, so messages that handlers queue during the flush are
            // delivered in the same flush. If a delivery throws, Clear is not reached and the
            // whole list stays queued for the next flush.
            for (var i = 0; i < this.delayedActions.Count; i++)
            {
                this.delayedActions[i]();
            }
            this.delayedActions.Clear();
        }
    }
}
