/*
 * Reads configuration values that must exist, throwing MissingConfigurationKeyException when a
 * lookup yields null; the service-provider form resolves IConfiguration and delegates to the
 * direct form.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Confi
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// An empty string is returned, not rejected; only null throws.
        /// </summary>
        public static string GetRequiredValue(
            this IConfiguration configuration,
            string key
        ) =>
            configuration[key] ?? throw new MissingConfigurationKeyException(key);

        public static string GetRequiredConfigurationValue(
            this IServiceProvider serviceProvider,
            string configurationKey
        ) =>
            serviceProvider
                .GetRequiredService<IConfiguration>()
                .GetRequiredValue(configurationKey);
    }
}
