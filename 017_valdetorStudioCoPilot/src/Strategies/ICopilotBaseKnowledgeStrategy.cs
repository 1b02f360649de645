/*
 * Declares how a Copilot loads its base knowledge as a list of knowledge segments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using valdetor.Engine.FilterAndCalculator;
using valdetor.Studio.SettingService.Settings;


namespace valdetor.Studio.CoPilot.Strategies
{
    public interface ICopilotBaseKnowledgeStrategy
    {
        /// <summary>
        /// contextData is typed as object, so it is not type-checked when compiled.
        /// </summary>
        Task<List<KnowledgeSegment>> GetBaseKnowledgeAsync(
            object contextData,
            CoPilotSettingsEnum copilotLevel,
            TenantSetting languageSettings,
            TenantSetting extraInstructions);
    }
}
