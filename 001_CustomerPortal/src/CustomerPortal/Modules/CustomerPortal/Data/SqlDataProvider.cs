/*
 * Builds the SQL Server provider for the module from the default "data" provider settings. The
 * constructor reads the connection string, provider path, object qualifier and database owner once
 * into readonly fields, normalizing the last two so they can be joined directly. NamePrefix then
 * combines owner, qualifier and the fixed module prefix into the start of a database object name.
 */
using System;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace CustomerPortal.Modules.CustomerPortal.Data
{
	/// -----------------------------------------------------------------------------
	/// <summary>
	/// An SQL Server DotNetNuke Provider.
	/// 
	/// This class provides the Sql Data access methods for this module.
	/// 
	/// </summary>
	/// -----------------------------------------------------------------------------

	public class SqlDataProvider : DataProvider
	{
		#region Private Members

		private const string ProviderType = "data";
		private const string ModuleQualifier = "CustomerPortal_";

		/// <summary>
		/// A field initializer, so it is already set when the constructor body reads the default
		/// provider from it.
		/// </summary>
		private readonly ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
		private readonly string _connectionString;
		private readonly string _providerPath;
		private readonly string _objectQualifier;
		private readonly string _databaseOwner;

		#endregion

		#region Constructors

		public SqlDataProvider()
		{
			// Read the configuration specific information for this provider
			var objProvider = (Provider)_providerConfiguration.Providers[_providerConfiguration.DefaultProvider];

		    // Config.GetConnectionString() wins; the provider's connectionString attribute is used
		    // only when that is null or empty.
		    _connectionString = Config.GetConnectionString();
            if (string.IsNullOrEmpty(_connectionString))
            {
                _connectionString = objProvider.Attributes["connectionString"];
            }
			
			_providerPath = objProvider.Attributes["providerPath"];
			_objectQualifier = objProvider.Attributes["objectQualifier"];

			// Adds a trailing underscore when missing, so "dnn" becomes "dnn_"; an empty or null
			// qualifier stays as is.
			if (!string.IsNullOrEmpty(_objectQualifier) && _objectQualifier.EndsWith("_", StringComparison.Ordinal) == false)
			{
				_objectQualifier += "_";
			}

			_databaseOwner = objProvider.Attributes["databaseOwner"];

			// Adds a trailing dot when missing, so "dbo" becomes "dbo."; an empty or null owner
			// stays as is.
			if (!string.IsNullOrEmpty(_databaseOwner) && _databaseOwner.EndsWith(".", StringComparison.Ordinal) == false)
			{
				_databaseOwner += ".";
			}
		}

		#endregion

		#region Properties

		public string ConnectionString
		{
			get { return _connectionString; }
		}

		public string ProviderPath
		{
			get { return _providerPath; }
		}

		public string ObjectQualifier
		{
			get { return _objectQualifier; }
		}

		public string DatabaseOwner
		{
			get { return _databaseOwner; }
		}

		private string NamePrefix
		{
			// With owner "dbo." and qualifier "dnn_" this gives "dbo.dnn_CustomerPortal_"; with
			// both empty it is just "CustomerPortal_".
			get { return DatabaseOwner + ObjectQualifier + ModuleQualifier; }
		}

		#endregion


		#region Private Methods

		private static object GetNull(object field)
		{
			// Returns DBNull.Value when DotNetNuke's Null helper treats field as its null value,
			// otherwise field itself.
			return Null.GetNull(field, DBNull.Value);
		}

		#endregion

        #region "Private Functions"



	

        #endregion

		#region PopModel_Physical_Model Methods

		#endregion
	}
}
