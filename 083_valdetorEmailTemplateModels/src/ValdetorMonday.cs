/*
 * Bundles one tenant's alert highlights, alerts, an interesting insight and a root-cause section
 * into one email template model.
 */
using valdetor.Email.Alert.Dto;

namespace valdetor.Email.TemplateModels
{
    public class ValdetorMonday
    {
        public string TenantName { get; set; }
        /// <summary>
        /// No section is created here, so each one starts null until set.
        /// </summary>
        public AlertHighlightSection AlertHighlights { get; set; }
        public AlertSection Alerts { get; set; }
        public InsightSection InterestingInsight { get; set; }
        public RootCauseSection RootCause { get; set; }


    }
}
