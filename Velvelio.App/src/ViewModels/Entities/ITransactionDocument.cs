/*
 * Exposes an optional document image, its display name and an optional command to open it.
 */
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.Entities
{
    public interface ITransactionDocument
    {
        string? DocumentImage { get; }
        string DocumentDisplayName { get; }
        IRelayCommand? OpenDocumentCommand { get; }
    }
}
