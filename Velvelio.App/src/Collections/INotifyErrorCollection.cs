namespace Velvelio.App.Collections
{
    /// <summary>
    /// A notifying collection that reports validation errors; its owner edits it, others get the
    /// read-only view.
    /// </summary>
    public interface INotifyErrorCollection<T> : IReadOnlyNotifyErrorCollection<T>
    {
    }
}
