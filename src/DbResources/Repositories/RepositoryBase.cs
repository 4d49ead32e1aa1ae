/*
 * Defines the storage operations the resource classes need. These cover reading one value or all
 * values of a set in a culture, adding or synchronizing rows, listing keys, and creating or
 * seeding the resource table. RepositoryFactory fills in the three properties before the
 * repository is used.
 */
using System.Collections.Generic;

namespace Selrira.Globalization.Mvc.DbResources.Repositories
{
    public abstract class RepositoryBase
    {
        public string ConnectionString { get; set; }

        public string ResourceTable { get; set; }

        /// <summary>
        /// SqlServerRepository uses this flag to compare set and key names regardless of case when
        /// reading.
        /// </summary>
        public bool IgnoreCase { get; set; }

        public abstract string GetResource(string resourceKey, string resourceSet, string cultureCode = "");

        public abstract IDictionary<string, string> GetResources(string resourceSet, string cultureCode = "");

        public abstract void SynchronizeResources(IDictionary<string, string> resources, string resourceSet, string cultureCode = "");

        public abstract void AddResource(string resourceKey, string resourceValue, string resourceSet, string cultureCode = "");

        public abstract IDictionary<string, IList<string>> GetAllResourceKeys();

        public abstract bool CheckIfResourceTableExists();

        public abstract void CreateResourceTable();

        public abstract void InsertSampleDataToResourceTable();
    }
}
