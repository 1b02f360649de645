/*
 * Registers a configuration source built from a caller-supplied string dictionary and returns the
 * builder so further registrations can be chained.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;

namespace valdetor.Configuration.Helpers
{
    public static class CustomConfigurationExtensions
    {
        public static IConfigurationBuilder AddValdetorSecretConfiguration(this IConfigurationBuilder builder, Dictionary<string, string> secrets)
        {
            return builder.Add(new ValdetorSecretConfigurationSource(secrets));
        }
    }
}
