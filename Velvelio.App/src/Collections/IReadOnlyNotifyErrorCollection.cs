/*
 * Read-only notifying collection that also reports validation errors and one summary message.
 */
using System.ComponentModel;

namespace Velvelio.App.Collections
{
    public interface IReadOnlyNotifyErrorCollection<out T> : IReadOnlyNotifyCollection<T>, INotifyDataErrorInfo
    {
        string ErrorMessage { get; }
    }
}
