/*
 * Reads the default DotNetNuke data provider settings once, in the constructor, into read-only
 * fields. It normalizes the qualifier and owner so they can be joined directly. NamePrefix
 * combines them with the module qualifier to form a prefix for database object names.
 */
using System;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin.Data
{
    public class SqlDataProvider : DataProvider
    {
        private const string ProviderType = "data";
        private const string ModuleQualifier = "CustomerPortalAdmin_";
        private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
        private readonly string _connectionString;
        private readonly string _providerPath;
        private readonly string _objectQualifier;
        private readonly string _databaseOwner;
        public SqlDataProvider()
        {
            // Read the configuration specific information for this provider
            var objProvider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

            // Read the attributes for this provider

            //Get Connection string from web.config
            _connectionString = Config.GetConnectionString();

            // if no connection string set then use the connection string from the provider
            if (string.IsNullOrEmpty(_connectionString))
            {
                // This fallback applies only when Config.GetConnectionString returned null or
                // empty.
                _connectionString = objProvider.Attributes["connectionString"];
            }

            _providerPath = objProvider.Attributes["providerPath"];
            _objectQualifier = objProvider.Attributes["objectQualifier"];

            // Appends a trailing underscore if one is absent, so "xyz" becomes "xyz_"; "xyz_" and
            // an empty value stay unchanged. The owner below gets a trailing dot the same way.
            if (!string.IsNullOrEmpty(_objectQualifier) && !_objectQualifier.EndsWith("_", StringComparison.Ordinal))
            {
                _objectQualifier += "_";
            }

            _databaseOwner = objProvider.Attributes["databaseOwner"];

            if (!string.IsNullOrEmpty(_databaseOwner) && !_databaseOwner.EndsWith(".", StringComparison.Ordinal))
            {
                _databaseOwner += ".";
            }
        }

        public string ConnectionString => _connectionString;

        public string ProviderPath => _providerPath;

        public string ObjectQualifier => _objectQualifier;

        public string DatabaseOwner => _databaseOwner;

        /// <summary>
        /// With owner "dbo." and qualifier "xyz_" this gives "dbo.xyz_CustomerPortalAdmin_". With
        /// both empty or null it is just "CustomerPortalAdmin_".
        /// </summary>
        private string NamePrefix => DatabaseOwner + ObjectQualifier + ModuleQualifier;

        /// <summary>
        /// Returns DBNull.Value when Null.GetNull finds that the field holds the DNN null marker
        /// for its type; otherwise it returns the field unchanged.
        /// </summary>
        private static object GetNull(object field)
        {
            return Null.GetNull(field, DBNull.Value);
        }
    }
}
