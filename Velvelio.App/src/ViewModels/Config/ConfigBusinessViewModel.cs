/*
 * Edits the business name. BusinessName is checked as required and updates whether saving is
 * allowed each time it changes. OnNavigatedTo loads the stored name and keeps it as the baseline.
 * Save stores the trimmed name under a shared key, sends a change message with the old and new
 * names, sends a notification, and then moves the baseline forward so the save command is disabled
 * again.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Models;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigBusinessViewModel : ObservableValidator, INavigationPage
    {
        public string Title => "Empresa";
        public IconChar Icon => IconChar.Briefcase;

        public IRelayCommand SaveCommand { get; }

        [Required(ErrorMessage = "El campo {0} es requerido")]
        [Display(Name = "Nombre de empresa")]
        public string BusinessName
        {
            get => businessName;
            set
            {
                // The third argument validates on every set, so errors show while the user types,
                // and CanExecute is queried again only when the value really changed.
                if (SetProperty(ref businessName, value, true))
                {
                    SaveCommand.NotifyCanExecuteChanged();
                }
            }
        }

        private string originalName = string.Empty;
        private string businessName = string.Empty;

        public ConfigBusinessViewModel()
        {
            // Saving is enabled only when the trimmed text differs from the baseline, so "Shop "
            // typed over a saved "Shop" leaves it disabled.
            SaveCommand = new RelayCommand(Save, () => BusinessName.Trim() != originalName);
        }

        private void Save()
        {
            ValidateAllProperties();
            if (HasErrors)
            {
                return;
            }

            var newName = BusinessName.Trim();
            if (newName != originalName)
            {
                SharedValue.Save("BUSINESS_NAME", newName);
                WeakReferenceMessenger.Default.Send(new BusinessNameChangedMessage(originalName, newName));
                WeakReferenceMessenger.Default.Send(new NotificationMessage("El nombre de la empresa ha sido actualizado correctamente."));
                originalName = newName;
                SaveCommand.NotifyCanExecuteChanged();
            }
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            BusinessName = SharedValue.GetBusinessName();
            this.originalName = BusinessName;
        }
    }
}
