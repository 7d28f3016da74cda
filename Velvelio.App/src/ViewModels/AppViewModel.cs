/*
 * Top-level view model that decides which window view model is shown, startup or main. It switches
 * on activation, on a failed licence check, on LogoutMessage and on StartupCompletedMessage. As an
 * ObservableRecipient, it receives those messages only while IsActive is true. Each switch
 * deactivates the old window, builds the new one from Ioc.Default, activates it and announces it
 * with ChangeWindowMessage.
 */
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using Velvelio.App.Services.Licence;
using Velvelio.App.ViewModels.Main;
using Velvelio.App.ViewModels.Startup;

namespace Velvelio.App.ViewModels
{
    public class AppViewModel : ObservableRecipient, IRecipient<LogoutMessage>, IRecipient<StartupCompletedMessage>
    {
        public INavigationService CurrentWindow { get; protected set; }

        private readonly LicenceService licenceService;

        public AppViewModel(LicenceService licenceService)
        {
            this.licenceService = licenceService;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // The result is not used here, because startup is shown regardless.
            licenceService.CheckLicence();
            ChangeWindow<StartupViewModel>();
        }

        public void CheckLicence()
        {
            bool licenceIsValid = licenceService.CheckLicence();
            if (!licenceIsValid)
            {
                ChangeWindow<StartupViewModel>();
            }
        }

        public void Receive(LogoutMessage message)
        {
            ChangeWindow<StartupViewModel>();
        }

        public void Receive(StartupCompletedMessage message)
        {
            ChangeWindow<MainViewModel>();
        }

        private void ChangeWindow<T>() where T : INavigationService
        {
            // Requesting the window type already shown does nothing, so repeated messages don't
            // rebuild it.
            if (CurrentWindow is T)
            {
                return;
            }

            if (CurrentWindow is ObservableRecipient observableRecipient)
            {
                observableRecipient.IsActive = false;
            }
            
            // Constructor parameters are resolved from the Ioc.Default service provider.
            T newWindow = ActivatorUtilities.CreateInstance<T>(Ioc.Default);
            if (newWindow is ObservableRecipient recipient)
            {
                recipient.IsActive = true;
            }

            CurrentWindow = newWindow;
            WeakReferenceMessenger.Default.Send(new ChangeWindowMessage(CurrentWindow));
        }
    }
}
