using System;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
    /// <summary>
    /// Dictionary to Map an Old UniqueID to a New UniqueID within Notebook Copies
    /// </summary>
    public class GuidMapList
    {
        /// <summary>
        /// Dictionary to Map the Old Unique Identifier to a new one
        /// </summary>
        public Dictionary<Guid, Guid> GuidMap { get; set; } = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Add an Old Id and a New Id to the Map List if the Old Id does not exist alreay.
        /// </summary>
        /// <param name="oldId">Old Uniquie Identifier</param>
        /// <param name="newId">New UniqueIdentifier</param>
        public void AddIfNeeded(Guid oldId, Guid newId)
        {
            // The first mapping for an old id wins. A repeated old id keeps its original new id
            // instead of throwing or overwriting.
            if (!GuidMap.ContainsKey(oldId))
            {
                GuidMap.Add(oldId, newId);
            }
        }

        /// <summary>
        /// Add an Dictionary of Old GUID to New GUID to the list if they don't preexist
        /// </summary>
        /// <param name="valuePairs">Dictionary of Value Pairs</param>
        public void AddBlocks(Dictionary<Guid, Guid> valuePairs)
        {
            // Keys already in the map take precedence over the incoming dictionary. For example,
            // if the map holds A to B and the incoming dictionary has A to C, A still maps to B.
            foreach (var pair in valuePairs)
            {
                if (!GuidMap.ContainsKey(pair.Key))
                    GuidMap.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Lookup a Guid and turn the value back to the New Unique ID
        /// </summary>
        /// <param name="guid">Unique Identifier</param>
        /// <returns>A GUID that mapped to the input or a null if it doesn't exist</returns>
        internal Guid? LookupNewGuid(Guid guid)
        {
            // Returns null for an unknown id instead of throwing, leaving it to the caller what to
            // do with unmapped ids.
            if (GuidMap.TryGetValue(guid, out var value))
            {
                return value;
            }
            else
            {
                return null;
            }
        }
    }
}
