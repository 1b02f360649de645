/*
 * Stores one block's cached AI answers: a hash of the settings that produced them, and for each
 * case id the classification, explanation and UTC store time.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Enrichment.Operators.AI
{
    public class LLMPredictionCache
    {
        public string SettingsHash { get; set; } = string.Empty;
        public Dictionary<string, LLMCacheEntry> Entries { get; set; } = new();
    }

    public class LLMCacheEntry
    {
        public string Classification { get; set; }
        public string Explanation { get; set; }
        public DateTime CachedAt { get; set; }
    }
}
