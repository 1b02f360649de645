/*
 * Holds the text fields of one tenant alert for an email: title, message, importance and a link.
 */
namespace valdetor.Email.TemplateModels
{
    public class SingleAlert
    {
        public string TenantName { get; set; }
        public string AlertTitle { get; set; }
        public string AlertMessage { get; set; }

        public string Importance { get; set; }
        public string AlertURL { get; set; }

    }
}
