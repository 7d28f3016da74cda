/*
 * Base for builders of T through Create; the messenger falls back to the shared weak-reference
 * messenger when none is passed.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Velvelio.App.Builders;

public abstract class Builder<T> : IBuilder<T>
{
    public IMessenger Messenger
    {
        get; set;
    }

    protected Builder(IMessenger? messenger = null)
    {
        Messenger = messenger ?? WeakReferenceMessenger.Default;
    }

    public abstract T Create();
}
