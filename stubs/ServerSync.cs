// Stand-in for ServerSync, which sends the server's rules to the clients over the game's network. In a game
// the player hosts, the server's rules are the local ones, so it only holds what it is given.
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        private readonly List<object> _entries = new List<object>();

        public ConfigSync(string name) => Name = name;

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> entry)
        {
            var synced = new SyncedConfigEntry<T>(entry);
            _entries.Add(synced);
            return synced;
        }

        public void AddLockingConfigEntry<T>(ConfigEntry<T> entry) => _entries.Add(entry);
    }

    public class SyncedConfigEntry<T>
    {
        public SyncedConfigEntry(ConfigEntry<T> entry) => SourceConfig = entry;

        public ConfigEntry<T> SourceConfig { get; }
        public bool SynchronizedConfig { get; set; }
    }
}
