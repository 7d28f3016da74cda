/*
 * Adds HandleExceptions, which watches an async command's ExecutionTask. When that task has
 * failed, it rethrows the task's first inner exception from the PropertyChanged handler, so the
 * error surfaces instead of staying inside the task.
 */
using CommunityToolkit.Mvvm.Input;
using System.Runtime;
using System.Runtime.ExceptionServices;

namespace Velvelio.App.ViewModels
{
    public static class VelvelioAsyncRelayCommand
    {
        public static void HandleExceptions(this IAsyncRelayCommand command)
        {
            command.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AsyncRelayCommand.ExecutionTask))
                {
                    var exception = ((AsyncRelayCommand) s!).ExecutionTask?.Exception;
                    if (exception != null)
                    {
                        throw exception.InnerException;
                    }
                }
            };
        }
    }
}
