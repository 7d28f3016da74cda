/*
 * One step of a stepped flow: a title, a validity check, a hook on showing.
 */
namespace Velvelio.App.Collections
{
    public interface IStep
    {
        string Title { get; }

        bool Validate();

        void OnStepShown();
    }
}
