/*
 * Carries root-cause strings and one URL as email template data.
 */
using System.Collections.Generic;

namespace valdetor.Email.TemplateModels
{
    public class RootCauseSection
    {
        public RootCauseSection()
        {
            // Starts empty, so new instances accept additions directly.
            RootCauseValues = new List<string>();
        }
        public List<string> RootCauseValues { get; set; }

        public string RootCauseURL { get; set; }
    }
}
