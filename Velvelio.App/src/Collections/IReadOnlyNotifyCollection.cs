using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Velvelio.App.Collections
{
    /// <summary>
    /// A read-only list that reports changes to its items and properties.
    /// </summary>
    public interface IReadOnlyNotifyCollection<out T> : IReadOnlyList<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
    }
}
