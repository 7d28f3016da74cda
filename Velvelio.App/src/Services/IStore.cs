/*
 * Persists a single reference-type object through load, save and reset operations.
 */
namespace Velvelio.App.Services
{
    public interface IStore<T> where T : class
    {
        T Load();
        void Save(T data);
        void Reset();
    }
}
