using System;

namespace Alpha.DataBase
{
    /// <summary>
    /// Creates the DBProvider that alpha.config names, falling back to the default provider and
    /// assembly when the config leaves them empty, and hands it the config's connection string.
    /// </summary>
    public static class ProviderFactory
    {
        public static DBProvider GetProvider()
        {
            AlphaConfiguration config = AlphaConfiguration.GetConfigInstance();
            if (config == null)
            {
                throw new ConfigurationNotFoundException();
            }

            string providerName = string.IsNullOrEmpty(config.DBProvider) ? AlphaConfiguration.DefualtProvider : config.DBProvider;
            string assemblyName = string.IsNullOrEmpty(config.DBProviderAssembly) ? AlphaConfiguration.DefualtProviderAssembly : config.DBProviderAssembly;

            DBProvider provider = (DBProvider)Activator.CreateInstance(assemblyName, providerName).Unwrap();
            provider.ConnectionString = config.ConnectionString;
            return provider;
        }
    }
}
