/*
 * Gives the module one lazily created data provider and a helper that opens SQL Server
 * connections. Instance() loads SqlDataProvider by name from this assembly on the first call and
 * returns that same object afterwards. GetConnection() picks a connection string from the default
 * "data" provider settings and returns a connection that is already open.
 */
using System;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace CustomerPortal.Modules.CustomerPortal.Data
{
	/// -----------------------------------------------------------------------------
	/// <summary>
	/// An abstract class for the data access layer.
	/// </summary>
	/// -----------------------------------------------------------------------------
	public abstract class DataProvider
	{
		#region "Singleton"

		private static DataProvider provider;

		public static DataProvider Instance()
		{
			if (provider == null)
			{
                var providerType = typeof (DataProvider);
			    // Qualifies the type with the text before the first comma of the assembly's
			    // FullName, its simple name; throwOnError is true, so a missing type throws
			    // instead of returning null, and ignoreCase is true.
			    var objectType = Type.GetType("CustomerPortal.Modules.CustomerPortal.Data.SqlDataProvider" + "," + providerType.Assembly.FullName.Split(',')[0], true, true);

                provider = (DataProvider)Activator.CreateInstance(objectType);

                // Also stored in DataCache under the type's full name; later calls return the
                // static field, not the cached entry.
                DataCache.SetCache(objectType.FullName, provider);
			}
			return provider;
		}

        public static IDbConnection GetConnection()
        {
            ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
            Provider objProvider = (Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]);
            string _connectionString;
            // The appSettings entry named by connectionStringName is used only when both that
            // attribute and the entry are non-empty; otherwise the provider's connectionString
            // attribute is taken as is.
            if (!string .IsNullOrEmpty(objProvider.Attributes["connectionStringName"]) && !
                String.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]]))
            {
                _connectionString = System.Configuration.ConfigurationManager.AppSettings[objProvider.Attributes["connectionStringName"]];
            }
            else
            {
                _connectionString = objProvider.Attributes["connectionString"];
            }
            // Opened before it is returned, so the caller owns the connection and must close or
            // dispose it.
            IDbConnection connection = new System.Data.SqlClient.SqlConnection();
            connection.ConnectionString = _connectionString;
            connection.Open();
            return connection;
        }
		#endregion

        #region Public Methods


        #endregion

        #region CP_Admin Methods


        #endregion

        #region Abstract methods



        #endregion
    }
}
