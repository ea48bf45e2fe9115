/*
 * Exception raised for absent configuration keys, carrying the key in its message.
 */
using System;

namespace Confi
{
    public class MissingConfigurationKeyException : Exception
    {
        public MissingConfigurationKeyException(string key) : base($"Unable to find configuration value by key `{key}`")
        {
        }
    }
}
