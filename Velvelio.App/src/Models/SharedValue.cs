using Velvelio.App.Services;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Velvelio.App.Models
{
    /// <summary>
    /// A named setting shared by every workstation of the database. Values read through the static
    /// getters are cached until <see cref="ClearCache"/> or a save of the same key.
    /// </summary>
    [Model("SharedValues")]
    public class SharedValue : Model<SharedValue>
    {
        private const string BusinessNameKey = "BUSINESS_NAME";
        private const string ClientMinVersionKey = "CLIENT_MIN_VERSION";

        private static readonly Dictionary<string, string?> cache = new Dictionary<string, string?>();

        [PrimaryKey(AutoIncrement = false)] public string Key { get; set; } = string.Empty;

        [Column] public string Value { get; set; } = string.Empty;

        /// <summary>
        /// Saves the row and keeps the cache in step with it.
        /// </summary>
        public override bool Save()
        {
            var saved = base.Save();
            cache[Key] = Value;

            return saved;
        }

        /// <summary>
        /// Creates or updates the row of the key.
        /// </summary>
        public static bool Save(string key, string value)
        {
            var record = Find(key) ?? new SharedValue { Key = key };
            record.Value = value;

            return record.Save();
        }

        /// <summary>
        /// Null when the key has no row.
        /// </summary>
        private static string? Get(string key)
        {
            if (!cache.TryGetValue(key, out var value))
            {
                value = Find(key)?.Value;
                cache[key] = value;
            }

            return value;
        }

        public static void ClearCache()
        {
            cache.Clear();
        }

        /// <summary>
        /// Empty when no business name was set yet.
        /// </summary>
        public static string GetBusinessName()
        {
            return Get(BusinessNameKey) ?? "";
        }

        /// <summary>
        /// "0.0.0", which disables the version check, when the database sets no minimum.
        /// </summary>
        public static string GetClientMinVersion()
        {
            return Get(ClientMinVersionKey) ?? "0.0.0";
        }

        public static void UpdateClientMinVersion(string version)
        {
            Save(ClientMinVersionKey, version);
        }

        /// <summary>
        /// The preferences of the current user, new ones when none were saved.
        /// </summary>
        public static UserPrefs GetUserPreferences()
        {
            var json = Get(GetUserPreferencesKey());

            return json is null ? new UserPrefs() : JsonSerializer.Deserialize<UserPrefs>(json) ?? new UserPrefs();
        }

        /// <summary>
        /// Applies the change to the current user's preferences and saves them.
        /// </summary>
        public static void UpdateUserPreferences(Action<UserPrefs> update)
        {
            var prefs = GetUserPreferences();
            update(prefs);

            Save(GetUserPreferencesKey(), JsonSerializer.Serialize(prefs));
        }

        private static string GetUserPreferencesKey()
        {
            return "USER_PREFS_" + Auth.UserId();
        }
    }
}
