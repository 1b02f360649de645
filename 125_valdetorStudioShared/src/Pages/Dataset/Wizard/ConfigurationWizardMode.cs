using valdetor.Engine.Project;
using valdetor.Studio.Shared.Services;

namespace valdetor.Studio.Shared.Pages.Dataset.Wizard
{
    /// <summary>
    /// Wizard Display Mode
    /// </summary>
    public enum ConfigurationWizardMode
    {
        /// <summary>
        /// Select sections
        /// </summary>
        ChoiceScreen,
        /// <summary>
        /// Setting up sections
        /// </summary>
        FullSetupMode
    }
}
