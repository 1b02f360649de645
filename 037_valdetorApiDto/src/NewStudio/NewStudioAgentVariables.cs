/*
 * Turns an agent's settings into environment-variable name and value pairs for the runtime. Of
 * builds the agent's own pairs, and ForTheCube copies that list and appends the run settings after
 * it. Both drop null or whitespace-only values and trim the rest. Numbers are written with the
 * invariant culture, and the output keeps the order of the source arrays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using valdetor.Api.Dto.NewStudio;

namespace valdetor.Api.Dto.NewStudio
{
    /// <summary>
    /// The environment-variable names valdetor.Runtime reads, kept in one place so every caller uses the
    /// same names.
    /// </summary>
    public static class NewStudioAgentVariables
    {
        public const string Model = "MZ_AGENT_PI_MODEL";
        public const string BaseUrl = "MZ_AGENT_BASE_URL";
        public const string Api = "MZ_AGENT_API";
        public const string ApiKey = "MZ_AGENT_API_KEY";
        public const string PriceInput = "MZ_AGENT_PRICE_INPUT_PER_MTOK";
        public const string PriceOutput = "MZ_AGENT_PRICE_OUTPUT_PER_MTOK";
        public const string PriceCacheRead = "MZ_AGENT_PRICE_CACHE_READ_PER_MTOK";
        public const string PriceCacheWrite = "MZ_AGENT_PRICE_CACHE_WRITE_PER_MTOK";
        public const string ContextWindow = "MZ_AGENT_CONTEXT_WINDOW";
        public const string MaxOutputTokens = "MZ_AGENT_MAX_OUTPUT_TOKENS";
        public const string SupportsVision = "MZ_AGENT_SUPPORTS_VISION";

        /// <summary>
        /// CostUnitsPerUsd is emitted by Of. MaxRunMinutes, ContextCheck, OfflineRefusedHost,
        /// AiTurnedOff and LicenseCreditsUrl are emitted only by ForTheCube.
        /// </summary>
        public const string CostUnitsPerUsd = "MZ_AGENT_COST_UNITS_PER_USD";
        public const string MaxRunMinutes = "MZ_AGENT_MAX_RUN_MINUTES";
        public const string ContextCheck = "MZ_AGENT_CONTEXT_CHECK";
        public const string OfflineRefusedHost = "MZ_AGENT_OFFLINE_REFUSED_HOST";
        public const string AiTurnedOff = "MZ_AGENT_AI_OFF";

        /// <summary>
        /// The values <see cref="AiTurnedOff"/> may carry: where the AI was turned off.
        /// </summary>
        public const string AiTurnedOffByTenant = "tenant";
        /// <summary>
        /// ForTheCube passes agent.AiTurnedOff through trimmed without checking that it is one of
        /// these three values.
        /// </summary>
        public const string AiTurnedOffByServer = "server";
        public const string AiTurnedOffOnComputer = "computer";

        /// <summary>
        /// Where to ask the licence server what is left on the tenant's credit meter. Full URL.
        /// </summary>
        public const string LicenseCreditsUrl = "MZ_AGENT_LICENSE_CREDITS_URL";

        /// <summary>
        /// The variables for one agent. Blank values are left out.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> Of(NewStudioAgentDto agent)
        {
            // A null agent throws here, before any property is read.
            ArgumentNullException.ThrowIfNull(agent);

            (string Name, string Value)[] all =
            [
                (Model, agent.Model),
                (BaseUrl, agent.BaseUrl),
                (NewStudioAgentVariables.Api, agent.Api),
                (ApiKey, agent.ApiKey),
                (PriceInput, agent.InputPricePerMillionTokens?.ToString(CultureInfo.InvariantCulture)),
                (PriceOutput, agent.OutputPricePerMillionTokens?.ToString(CultureInfo.InvariantCulture)),
                (PriceCacheRead, agent.CacheReadPricePerMillionTokens?.ToString(CultureInfo.InvariantCulture)),
                (PriceCacheWrite, agent.CacheWritePricePerMillionTokens?.ToString(CultureInfo.InvariantCulture)),
                (ContextWindow, agent.ContextWindow?.ToString(CultureInfo.InvariantCulture)),
                (MaxOutputTokens, agent.MaxOutputTokens?.ToString(CultureInfo.InvariantCulture)),
                (SupportsVision, agent.SupportsVision == null ? null : agent.SupportsVision.Value ? "true" : "false"),
                (CostUnitsPerUsd, agent.CostUnitsPerUsd?.ToString(CultureInfo.InvariantCulture))
            ];

            // By this point every number is invariant text, so 2.5m becomes "2.5" whatever the
            // thread culture. SupportsVision false becomes "false" and is kept, while null stays
            // null and is dropped.
            List<KeyValuePair<string, string>> result = [];

            foreach ((string name, string value) in all)
            {
                // Whitespace-only values, such as an ApiKey of "  ", are skipped. A kept value is
                // trimmed, so " gpt " is sent as "gpt".
                if (!string.IsNullOrWhiteSpace(value))
                    result.Add(new KeyValuePair<string, string>(name, value.Trim()));
            }

            return result;
        }

        /// <summary>
        /// What goes on the cube container: the agent's variables plus the run settings. Blank values
        /// are left out.
        /// </summary>
        public static IReadOnlyList<KeyValuePair<string, string>> ForTheCube(NewStudioAgentDto agent)
        {
            ArgumentNullException.ThrowIfNull(agent);

            // Copying Of's list puts the agent's own variables first, and the run settings follow
            // in the order of the extra array.
            List<KeyValuePair<string, string>> result = new(Of(agent));

            (string Name, string Value)[] extra =
            [
                (MaxRunMinutes, agent.MaxRunMinutes),
                (ContextCheck, agent.CheckContext ? "true" : null),
                (OfflineRefusedHost, agent.OfflineRefusedHost),
                (AiTurnedOff, agent.AiTurnedOff),
                (LicenseCreditsUrl, agent.LicenseCreditsUrl)
            ];

            // CheckContext false maps to null, so MZ_AGENT_CONTEXT_CHECK is left out entirely
            // rather than set to "false". MaxRunMinutes is a string and is passed on trimmed
            // without being parsed.
            foreach ((string name, string value) in extra)
            {
                if (!string.IsNullOrWhiteSpace(value))
                    result.Add(new KeyValuePair<string, string>(name, value.Trim()));
            }

            // No name appears in both arrays, so each variable name occurs at most once in the
            // result.
            return result;
        }
    }
}
