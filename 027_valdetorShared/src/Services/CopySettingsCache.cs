/*
 * Keeps, per user id, the latest serialized copy of each settings object, keyed by the id GetKey
 * gives. Subclasses supply the conversions: T to string when copying, string back to T when
 * pasting, and string to ICopy when listing. CopySetting stores and returns the string,
 * GetUserCopyCache lists a user's copies newest first, and the two Clear methods drop one or all
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Shared.Services.Copy;

namespace valdetor.Shared.Services
{
    public abstract class CopySettingsCache<T>
    {
        /// <summary>
        /// The outer key is the user id and the inner key is the settings key from GetKey, and the
        /// values are the serialized strings.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<Guid, string>> _cache;

        protected abstract T CreateSettings(string setting);

        protected abstract string CreateSettings(T setting);

        protected abstract ICopy CreateCopySettings(string setting);

        protected abstract Guid GetKey(T setting);

        public CopySettingsCache()
        {
            _cache = new Dictionary<Guid, Dictionary<Guid, string>>();
        }

        public string CopySetting(Guid userId, T settings)
        {
            var setting = CreateSettings(settings);
            var key = GetKey(settings);

            if (!_cache.ContainsKey(userId))
            {
                _cache.Add(userId, new Dictionary<Guid, string>());
            }

            // Removing first lets a new copy of the same settings replace the old one instead of
            // making Add throw on a duplicate key.
            if (_cache[userId].ContainsKey(key))
            {
                _cache[userId].Remove(key);
            }

            _cache[userId].Add(key, setting);
            return setting;
        }

        public T PasteFromString(string setting) => CreateSettings(setting);

        public Dictionary<ICopy, string> GetUserCopyCache(Guid userId)
        {
            if (_cache.ContainsKey(userId))
            {
                var settings = new Dictionary<ICopy, string>();
                foreach (var item in _cache[userId])
                {
                    settings.Add(CreateCopySettings(item.Value), item.Value);
                }

                return settings.OrderByDescending(x => x.Key.CopiedOn).ToDictionary(x => x.Key, x => x.Value);
            }

            // A user with nothing copied yet gets null, not an empty dictionary.
            return null;
        }

        public bool ClearCopyFromCache(Guid userId, Guid copyId)
        {
            if (_cache.ContainsKey(userId))
            {
                if (_cache[userId].ContainsKey(copyId))
                {
                    _cache[userId].Remove(copyId);
                }
                // Returns true whenever the user has a cache, even if copyId was not in it.
                return true;
            }
            return false;
        }

        public bool ClearAllFromCache(Guid userId)
        {
            if (_cache.ContainsKey(userId))
            {
                _cache.Remove(userId);
                return true;
            }
            return false;
        }
    }
}
