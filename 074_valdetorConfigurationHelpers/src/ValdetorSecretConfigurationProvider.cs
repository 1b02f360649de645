/*
 * Serves a caller-supplied string dictionary as configuration data on load.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace valdetor.Configuration.Helpers
{
    public class ValdetorSecretConfigurationProvider : ConfigurationProvider
    {
        private readonly Dictionary<string, string> secrets;

        public ValdetorSecretConfigurationProvider (Dictionary<string, string> secrets)
        {
            this.secrets = secrets;
        }

        public override void Load()
        {
            // A null or empty dictionary leaves Data as the base class set it, so this provider
            // adds no keys.
            if ( secrets != null && secrets.Count > 0 )
            {
                Data = secrets;
            }
        }
    }
}
