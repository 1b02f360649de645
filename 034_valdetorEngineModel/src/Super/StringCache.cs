namespace valdetor.Engine.Model.Super
{
    using valdetor.Types;
    using valdetor.SuperWriter;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Implements the String Cache which is used by the Super Log object to keep track of the Strings used inside
    /// the column cache
    /// </summary>
    [Serializable]
    public sealed class StringCache
    {
        /// <summary>
        /// Keys are compared ordinally under the invariant culture, so two texts that differ only
        /// by case get separate indexes.
        /// </summary>
        private readonly Dictionary<string, int> _intLookup = new Dictionary<string, int>(StringComparer.InvariantCulture);
        private readonly List<string> _list = new List<string>();

        /// <summary>
        /// Gets the number of items in the String Cache.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Adds a new string to the String Cache.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The index of the string entry.</returns>
        private int AddNew(string text)
        {
            // Null, empty and whitespace-only text is never stored; -1 is the shared marker for
            // "no text", and GetText maps it back to null.
            if (string.IsNullOrWhiteSpace(text))
            {
                return -1;
            }
            if (_intLookup.TryGetValue(text, out int value))
            {
                return value;
            }
            // Indexes are positions in the list, so entries must never be removed or reordered, or
            // every stored index would point at the wrong text.
            var index = _list.Count;
            _list.Add(text);
            _intLookup.Add(text, index);
            return index;
        }

        /// <summary>
        /// Finds the index of a string and returns the index number. If the string entry is not found, it is added to the cache.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The cache index number.</returns>
        public int FindIndexOrAdd(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return -1;
            }
            if (_intLookup.TryGetValue(text, out int value))
            {
                return value;
            }
            // AddNew repeats the blank and lookup checks, so this path only ever appends a new
            // entry.
            return AddNew(text);
        }

        /// <summary>
        /// Finds the index of a string and returns the index number. If the text is not found in the Cache, an exception is thrown.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>The cache index number.</returns>
        public int FindIndex(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return -1;
            }
            if (_intLookup.TryGetValue(text, out int value))
            {
                return value;
            }
            // Unlike FindIndexOrAdd, a lookup miss here is an error, so this is only for texts
            // already known to be cached.
            throw new ValdetorEngineException("Text entry '" + text + "' cannot be found");
        }

        /// <summary>
        /// Gets the text from the String Cache based upon the index number input parameter.
        /// </summary>
        /// <param name="index">The index number.</param>
        /// <returns>A text string</returns>
        public string GetText(int index)
        {
            // -1 is the marker for blank text and returns null rather than throwing; every other
            // negative index is out of range.
            if (index == -1)
            {
                return null;
            }
            if (index < 0 || index >= _list.Count)
            {
                throw new ArgumentOutOfRangeException("index", "Index " + index + " is out of range");
            }
            return _list[index];
        }

        /// <summary>
        /// Saves that string cache to stream.
        /// </summary>
        /// <param name="saveStream">The save stream.</param>
        public void SaveToStream(Stream saveStream)
        {
            var writer = new SuperBinaryWriter(saveStream);
            // The leading integer is a format version; LoadFromStream reads it but does not branch
            // on it yet.
            writer.Write(1);
            writer.Write(_list.Count);
            for (int i = 0; i < _list.Count; i++)
            {
                // Strings are written in list order, which is what keeps saved indexes valid after
                // loading.
                writer.Write(_list[i]);
            }
        }

        /// <summary>
        /// Loads the string cache from a stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);
            int version = reader.ReadInt32();

            var count = reader.ReadInt32();
            // Every entry goes into the list, even blank or duplicate ones, so positions match the
            // saved order exactly.
            for (int i = 0; i < count; i++)
            {
                var text = reader.ReadString();
                _list.Add(text);
                // For a duplicate text the first position stays in the lookup, so FindIndex
                // returns the earliest index.
                if (!string.IsNullOrWhiteSpace(text) && !_intLookup.ContainsKey(text))
                {
                    _intLookup.Add(text, _list.Count - 1);
                }
            }
        }

        /// <summary>
        /// Gets the estimated memory usage in bytes for this StringCache.
        /// Calculates: strings in lookup dictionary + strings in list + overhead.
        /// </summary>
        /// <returns>Estimated memory usage in bytes.</returns>
        internal long GetEstimatedMemoryUsage()
        {
            // Each entry is counted twice, once for the list and once as a dictionary key, plus 4
            // bytes for the value; a 10-character string adds 40 + 44 = 84 bytes.
            long totalBytes = 0;

            // Strings in list (which are also used as lookup dictionary keys)
            foreach (string s in _list)
            {
                // String object overhead + characters (UTF-16)
                totalBytes += 20 + (2 * s.Length);

                // Dictionary: string key (shared reference) + int value + overhead
                totalBytes += 20 + (2 * s.Length) + 4; // Same string key as in list + int value
            }

            return totalBytes;
        }
    }
}
