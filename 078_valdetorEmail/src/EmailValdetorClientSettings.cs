/*
 * Record holding the API username, password and base URL; equality compares all three values.
 */
namespace valdetor.Email
{
    public record EmailValdetorClientSettings
    {
        public string ApiAuthUsername { get; set; }

        public string ApiAuthPassword { get; set; }

        public string ApiBaseUrl { get; set; }
    }
}
