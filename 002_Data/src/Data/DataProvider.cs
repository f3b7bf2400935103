/*
 * Supplies one shared DataProvider, created by reflection from the SqlDataProvider type, and a
 * static helper that opens a SQL Server connection from the DotNetNuke data provider
 * configuration.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin.Data
{
    public abstract class DataProvider
    {
        #region Singleton Implementation

        private static DataProvider provider;

        /// <summary>
        /// Creates the instance only on the first call. Type.GetType runs with throwOnError and
        /// ignoreCase set, so a missing type throws rather than giving null. The new instance is
        /// also cached under the type's full name.
        /// </summary>
        public static DataProvider Instance()
        {
            if (provider == null)
            {
                var objectType = Type.GetType("CustomerPortalAdmin.Modules.CustomerPortalAdmin.Data.SqlDataProvider,CustomerPortalAdmin", true, true);
                provider = (DataProvider)Activator.CreateInstance(objectType);
                DataCache.SetCache(objectType.FullName, provider);
            }

            return provider;
        }

        #endregion
        public static IDbConnection GetConnection()
        {
            var providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");

            // Read the configuration specific information for this provider
            var objProvider = (Provider)providerConfiguration.Providers[providerConfiguration.DefaultProvider];
            string connectionString;
            // Uses the appSettings entry named by connectionStringName when both that name and its
            // value are non-empty; otherwise it uses the connectionString attribute.
            if (!string.IsNullOrEmpty(objProvider.Attributes["connectionStringName"]) && !string.IsNullOrEmpty(ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]))
            {
                connectionString = ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];
            }
            else
            {
                connectionString = objProvider.Attributes["connectionString"];
            }

            var objConnection = new SqlConnection { ConnectionString = connectionString.ToString() };
            // The connection is opened before it is returned, so the caller owns it and must
            // dispose it.
            objConnection.Open();

            return objConnection;
        }
    }
}
