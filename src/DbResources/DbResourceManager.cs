/*
 * Extends the standard ResourceManager so that resource sets come from the database instead of
 * embedded resources. The base lookup asks InternalGetResourceSet for each culture it tries, and
 * that method builds and caches one DbResourceSet per culture name. Each set loads its rows
 * through a DbResourceReader. When no culture tried holds the key, the GetString and GetObject
 * overrides fall back to a configured text. They can also store that text in the database as a new
 * invariant-culture row.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Globalization;
using System.Resources;
using Selrira.Globalization.Mvc.DbResources.Repositories;

namespace Selrira.Globalization.Mvc.DbResources
{
    public sealed class DbResourceManager : ResourceManager
    {
        RepositoryBase resourceRepositoryField;
        /// <summary>
        /// Cache of loaded sets keyed by culture name; it is also the lock object for creating and
        /// releasing them.
        /// </summary>
        private readonly ConcurrentDictionary<string, DbResourceSet> resourceSets;
        private readonly object createResourceSyncLock;

        /// <summary>
        /// Built from configuration on first use, so the connection settings are only needed once a
        /// missing resource has to be created.
        /// </summary>
        private RepositoryBase resourceRepository { get { return resourceRepositoryField ?? (resourceRepositoryField = new RepositoryFactory().CreateRepository()); } }

        /// <summary>
        /// The base constructor with an assembly sets up the base's own cache, which
        /// base.ReleaseAllResources needs.
        /// </summary>
        public DbResourceManager(string set) : base(set, typeof(DbResourceManager).Assembly)
        {
            this.BaseNameField = set;
            resourceSets = new ConcurrentDictionary<string, DbResourceSet>();
            createResourceSyncLock = new object();
        }

        /// <summary>
        /// Tells the base class which ResourceSet type this manager produces.
        /// </summary>
        public override Type ResourceSetType { get { return typeof(DbResourceSet); } }

        /// <summary>
        /// Closes every cached set before clearing the cache, so each set's reader drops its loaded
        /// rows. The next lookup then builds fresh sets that query the database again.
        /// </summary>
        public override void ReleaseAllResources()
        {
            lock (resourceSets)
            {
                foreach (var resourceSetEntry in resourceSets)
                {
                    resourceSetEntry.Value.Close();
                }
                resourceSets.Clear();
            }
            base.ReleaseAllResources();
        }

        /// <summary>
        /// Double-checked lookup keyed by culture name. A set is always created, so the
        /// createIfNotExists and tryParents arguments have no effect here. The first read happens
        /// outside the lock, which the concurrent dictionary allows while another thread adds.
        /// </summary>
        protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
        {
            DbResourceSet resourceSet;

            if (!resourceSets.TryGetValue(culture.Name, out resourceSet))
            {
                lock (resourceSets)
                {
                    if (!resourceSets.TryGetValue(culture.Name, out resourceSet))
                    {
                        resourceSet = new DbResourceSet(BaseNameField, culture);
                        resourceSets.TryAdd(culture.Name, resourceSet);
                    }
                }
            }

            return resourceSet;
        }

        public override string GetString(string name)
        {
            // A null from the base lookup means no culture tried holds the key, and the fallback
            // then decides the returned text. Without a culture argument, the fallback reports the
            // current UI culture.
            return base.GetString(name) ?? getValueForMissingResource(name);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return base.GetString(name, culture) ?? getValueForMissingResource(name, culture);
        }

        public override object GetObject(string name)
        {
            // The base result is cast to string because the reader supplies string values and the
            // writer rejects anything else. A miss takes the same fallback as GetString.
            return (string)base.GetObject(name) ?? getValueForMissingResource(name);
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            return (string)base.GetObject(name, culture) ?? getValueForMissingResource(name, culture);
        }

        private void createResource(string name, string value)
        {
            // The lock makes the existence check and the insert one step for all threads sharing
            // this manager, so two concurrent misses for the same key add the row only once.
            lock (createResourceSyncLock)
            {
                // Missing keys are always stored under the invariant culture, whichever culture
                // was asked for.
                var cultureCode = CultureInfo.InvariantCulture.Name;
                if (resourceRepository.GetResource(name, BaseNameField, cultureCode) == null)
                {
                    resourceRepository.AddResource(name, value, BaseNameField, cultureCode);
                }
            }
        }

        private string getValueForMissingResource(string resourceKey, CultureInfo culture = null)
        {
            var configSection = SelriraConfigSection.Instance.DbResources;

            string resourceValue;
            // Two reserved values select null or an empty string; any other text is treated as a
            // template with three placeholders.
            switch (configSection.MissingResourceValue)
            {
                case "${Null}":
                    resourceValue = null;
                    break;

                case "${StringEmpty}":
                    resourceValue = string.Empty;
                    break;

                default:
                    // Example: the template "[${ResourceSet}.${ResourceKey}]" for key "Title" in
                    // set "Home" yields "[Home.Title]". ${CultureCode} uses the requested
                    // culture's name, or the current UI culture's name when none was given.
                    resourceValue = configSection.MissingResourceValue
                        .Replace("${ResourceSet}", base.BaseName)
                        .Replace("${ResourceKey}", resourceKey)
                        .Replace("${CultureCode}", (culture == null ? null : culture.Name) ?? CultureInfo.CurrentUICulture.Name);
                    break;
            }

            // The stored row gets the same text that is returned, e.g. an empty string under the
            // default settings.
            if (configSection.CreateResourceIfNotExists)
            {
                // CreateResourceTable makes the Value column NOT NULL, so this combination of
                // settings is rejected at the first missing key.
                if (resourceValue == null)
                {
                    throw new ConfigurationErrorsException("The null value is not valid if 'createResourceIfNotExists' option is active.");
                }

                createResource(resourceKey, resourceValue);
            }

            return resourceValue;
        }
    }
}
