/*
 * Lets the logged-in user choose a light, dark or automatic theme. OnNavigatedTo loads that user's
 * stored preference into CurrentTheme. Each command goes through SetTheme, which writes and saves
 * the preference and updates CurrentTheme. SetTheme then raises change notices for the three flags
 * bound to the buttons and broadcasts a theme-changed message.
 */
using FontAwesome.Sharp;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Velvelio.App.Messages;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Velvelio.App.ViewModels.Config
{
    public class ConfigInterfaceViewModel : ObservableValidator, INavigationPage
    {
        public string Title => "Interfaz";
        public IconChar Icon => IconChar.MugSaucer;

        public IRelayCommand SetLightThemeCommand { get; }

        public IRelayCommand SetDarkThemeCommand { get; }

        public IRelayCommand SetAutoThemeCommand { get; }

        /// <summary>
        /// Raises no change notice of its own, so the view sees updates only through the three flag
        /// properties.
        /// </summary>
        public ZenroVelTheme CurrentTheme { get; private set; }

        private readonly SettingsService settingsService;

        public ConfigInterfaceViewModel(SettingsService settingsService)
        {
            this.settingsService = settingsService;
            this.SetLightThemeCommand = new RelayCommand(SetLightTheme);
            this.SetDarkThemeCommand = new RelayCommand(SetDarkTheme);
            this.SetAutoThemeCommand = new RelayCommand(SetAutoTheme);
        }

        private void SetTheme(ZenroVelTheme theme)
        {
            // The preference is keyed by the logged-in user's id and created if missing. It is
            // saved to storage before any notice or message goes out.
            this.settingsService.Preferences.GetOrNewUserPrefs(Auth.UserId()).Theme = theme;
            this.settingsService.Save();
            this.CurrentTheme = theme;

            OnPropertyChanged(nameof(this.AutoThemeIsEnabled));
            OnPropertyChanged(nameof(this.LightThemeIsEnabled));
            OnPropertyChanged(nameof(this.DarkThemeIsEnabled));

            WeakReferenceMessenger.Default.Send(new ThemeChangedMessage(theme));
        }

        public ZenroVelTheme GetTheme()
        {
            return settingsService.Preferences.GetOrNewUserPrefs(Auth.UserId()).Theme;
        }

        private void SetAutoTheme()
        {
            this.SetTheme(ZenroVelTheme.Automatic);
        }

        private void SetDarkTheme()
        {
            this.SetTheme(ZenroVelTheme.Dark);
        }

        private void SetLightTheme()
        {
            this.SetTheme(ZenroVelTheme.Light);
        }

        public bool DarkThemeIsEnabled => this.CurrentTheme == ZenroVelTheme.Dark;
        public bool LightThemeIsEnabled => this.CurrentTheme == ZenroVelTheme.Light;
        public bool AutoThemeIsEnabled => this.CurrentTheme == ZenroVelTheme.Automatic;

        public void OnNavigatedTo(NavigationEvent e)
        {
            // Reloaded from the stored preferences on every visit, so it follows whichever user is
            // logged in at that time.
            CurrentTheme = GetTheme();
        }
    }
}
