/*
 * Holds NetSuite sign-in values: email, password, role key and account, plus Tba consumer and
 * token key and secret pairs.
 */
namespace valdetor.Gateway.Models.Options.NetSuite
{
    public class NetSuiteLoginOptions
    {        
        public string Email { get; set; }
        public string Password { get; set; }
        public string RoleNSKey { get; set; }
        public string Acct { get; set; }

        /// <summary>
        /// Defaults to true, so an instance whose UseTba is never set keeps Tba on.
        /// </summary>
        public bool UseTba { get; set; } = true;
        public string TbaConsumerKey { get; set; }
        public string TbaConsumerSecret { get; set; }
        public string TbaTokenId { get; set; }
        public string TbaTokenSecret { get; set; }
    }
}
