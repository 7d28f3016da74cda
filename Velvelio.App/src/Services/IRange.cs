/*
 * Describes a generic range with start and end, and containment tests for single values or whole
 * ranges.
 */
using Velvelio.App.ViewModels.Controls;

namespace Velvelio.App.Services
{
    public interface IRange<T>
    {
        T Start { get; }
        T End { get; }

        bool Includes(T value);
        bool Includes(IRange<T> range);
    }
}
