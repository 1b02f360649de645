/*
 * Keeps a string dictionary and, when the builder asks, creates the provider that serves it.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace valdetor.Configuration.Helpers
{
    public class ValdetorSecretConfigurationSource : IConfigurationSource
    {
        private Dictionary<string, string> secrets;
        public ValdetorSecretConfigurationSource(Dictionary<string, string> secrets)
        {
            this.secrets = secrets;
        }

        public IConfigurationProvider Build (IConfigurationBuilder builder)
        {
            // Each call makes a fresh provider holding the same dictionary reference.
            return new ValdetorSecretConfigurationProvider(secrets);
        }
    }
}
