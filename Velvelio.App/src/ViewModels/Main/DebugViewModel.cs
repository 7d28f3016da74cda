/*
 * Defines a debug page that lists every transaction type badge and offers a command to flip
 * IsHidden; navigating to it does no work.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velvelio.App.Navigation;
using Velvelio.App.ViewModels.Controls;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FontAwesome.Sharp;

namespace Velvelio.App.ViewModels.Main
{
    public class DebugViewModel : ObservableObject, INavigationPage
    {
        /// <summary>
        /// Starts hidden, so the first toggle reveals the content.
        /// </summary>
        private bool isHidden = true;

        public IconChar Icon => IconChar.Bug;

        public string Title => "Debug";

        public IEnumerable<TransactionTypeBadgeViewModel> BadgesList { get; set; }

        public bool IsHidden
        {
            get => isHidden;
            set => SetProperty(ref isHidden, value);
        }

        public IRelayCommand ToggleIsHiddenCommand
        {
            get;
        }

        public DebugViewModel()
        {
            // Filled once at construction and never re-notified, so the set of badges stays fixed
            // for the life of the instance.
            BadgesList = TransactionTypeBadgeViewModel.GetAllBadges();
            ToggleIsHiddenCommand = new RelayCommand(() => IsHidden = !IsHidden);
        }

        public void OnNavigatedTo(NavigationEvent e)
        {
            
        }
    }
}
