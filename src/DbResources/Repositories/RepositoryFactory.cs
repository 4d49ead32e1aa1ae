/*
 * Builds the storage repository from configuration. CreateRepository() reads the connection string
 * name, table name and ignoreCase flag from the selrira section and looks up the named connection
 * string. It then passes everything to the overload that picks a repository class by ADO.NET
 * provider name. Each call returns a new repository.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Runtime.Serialization;

namespace Selrira.Globalization.Mvc.DbResources.Repositories
{
    public interface IRepositoryFactory
    {
        RepositoryBase CreateRepository();

        RepositoryBase CreateRepository(ConnectionStringSettings connectionStringSettings, string resourceTable, bool ignoreCase = false);
    }

    public class RepositoryFactory : IRepositoryFactory
    {
        public RepositoryBase CreateRepository()
        {
            var configSection = SelriraConfigSection.Instance.DbResources;

            // The indexer returns null when no connection string has that name, and the next
            // overload reports that as an error.
            var connectionStringSettings = ConfigurationManager.ConnectionStrings[configSection.ConnectionStringName];
            var resourceTable = configSection.ResourceTableName;
            var ignoreCase = configSection.IgnoreCase;

            return CreateRepository(connectionStringSettings, resourceTable, ignoreCase);
        }

        public RepositoryBase CreateRepository(ConnectionStringSettings connectionStringSettings, string resourceTable, bool ignoreCase = false)
        {
            // Missing settings and an empty table name are both reported as NullReferenceException
            // with a message.
            if (connectionStringSettings == null)
            {
                throw new NullReferenceException("The connection string settings cannot be null.");
            }

            if (string.IsNullOrEmpty(resourceTable))
            {
                throw new NullReferenceException("The resource table name cannot be null or empty.");
            }

            // Only "System.Data.SqlClient" maps to a repository; any other provider name raises
            // UnsupportedProviderException.
            switch (connectionStringSettings.ProviderName)
            {
                case "System.Data.SqlClient":
                    return new SqlServerRepository
                    {
                        ConnectionString = connectionStringSettings.ConnectionString,
                        ResourceTable = resourceTable,
                        IgnoreCase = ignoreCase
                    };

                default:
                    throw new UnsupportedProviderException(string.Format("The '{0}' provider is not supported. Please go to the documentation for a list of all supported providers.", connectionStringSettings.ProviderName));
            }
        }
    }

    /// <summary>
    /// Follows the standard exception pattern, including the serialization constructor that a
    /// [Serializable] exception needs.
    /// </summary>
    [Serializable]
    public class UnsupportedProviderException : Exception
    {
        public UnsupportedProviderException() : base() { }
        public UnsupportedProviderException(string message) : base(message) { }
        public UnsupportedProviderException(string message, Exception innerException) : base(message, innerException) { }
        protected UnsupportedProviderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
