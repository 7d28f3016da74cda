// Stand-in for HandyControl (not served by any registry here): resources that follow the application theme.
using System.Windows;

namespace HandyControl.Themes
{
    /// <summary>
    /// Merges in the Light or the Dark dictionary, whichever matches ThemeManager's current theme, and
    /// swaps them when the theme changes.
    /// </summary>
    public class ThemeResources : ResourceDictionary
    {
        private ResourceDictionary light;
        private ResourceDictionary dark;

        public ThemeResources()
        {
            ThemeManager.Current.ApplicationThemeChanged += (s, e) => Apply();
        }

        public ResourceDictionary Light
        {
            get => light;
            set { light = value; Apply(); }
        }

        public ResourceDictionary Dark
        {
            get => dark;
            set { dark = value; Apply(); }
        }

        private void Apply()
        {
            var current = ThemeManager.Current.ApplicationTheme == ApplicationTheme.Dark ? dark : light;
            if (current is null || MergedDictionaries.Contains(current)) return;

            MergedDictionaries.Clear();
            MergedDictionaries.Add(current);
        }
    }
}
