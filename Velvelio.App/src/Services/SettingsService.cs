using System.Collections.Generic;

#nullable enable
namespace Velvelio.App.Services
{
    /// <summary>
    /// Local settings of this computer kept in one JSON file: the saved database connection and
    /// each user's preferences.
    /// </summary>
    public class SettingsService : IStore<ConnectionInfo>
    {
        private readonly JsonStore<Settings> store;
        private readonly Settings settings;

        public SettingsService(string path)
        {
            store = new JsonStore<Settings>(path);
            settings = store.Load() ?? new Settings();
        }

        public Preferences Preferences => settings.Preferences;

        public void Save()
        {
            store.Save(settings);
        }

        public ConnectionInfo? Load()
        {
            return settings.ConnectionInfo;
        }

        public void Save(ConnectionInfo data)
        {
            settings.ConnectionInfo = data;
            Save();
        }

        /// <summary>
        /// Forgets the saved connection only; the preferences stay.
        /// </summary>
        public void Reset()
        {
            settings.ConnectionInfo = null;
            Save();
        }

        public class Settings
        {
            public ConnectionInfo? ConnectionInfo { get; set; }
            public Preferences Preferences { get; set; } = new();
        }
    }

    public class Preferences
    {
        public Dictionary<long, LocalUserPrefs> Users { get; set; } = new();

        /// <summary>
        /// The user's preferences, added with the defaults if the user has none yet.
        /// </summary>
        public LocalUserPrefs GetOrNewUserPrefs(long userId)
        {
            if (!Users.TryGetValue(userId, out var prefs))
            {
                prefs = new LocalUserPrefs();
                Users[userId] = prefs;
            }
            return prefs;
        }
    }

    /// <summary>
    /// Per-user preferences kept on this computer (not the database UserPrefs).
    /// </summary>
    public class LocalUserPrefs
    {
        public ZenroVelTheme Theme { get; set; } = ZenroVelTheme.Light;
    }
}
