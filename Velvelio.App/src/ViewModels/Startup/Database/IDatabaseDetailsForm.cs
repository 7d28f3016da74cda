/*
 * Database connection form that validates its input and produces a ConnectionInfo.
 */
using Velvelio.App.Services;

namespace Velvelio.App.ViewModels.Startup.Database
{
    public interface IDatabaseDetailsForm
    {
        bool Validate();
        ConnectionInfo GetConnectionInfo();
    }
}
