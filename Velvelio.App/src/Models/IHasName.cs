/*
 * Contract for models exposing a read-only display name.
 */
namespace Velvelio.App.Models
{
    public interface IHasName
    {
        public string Name { get; }
    }
}
