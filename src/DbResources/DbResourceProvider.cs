/*
 * Adapts the database resources to ASP.NET's IResourceProvider contract for one resource set.
 * Lookups go through a DbResourceManager that the provider creates lazily and keeps for its own
 * lifetime, separate from the cache in DbRes. The reader exposes only the set's invariant-culture
 * rows.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Web.Compilation;

namespace Selrira.Globalization.Mvc.DbResources
{
    public class DbResourceProvider : IResourceProvider
    {
        IResourceReader resourceReader;
        ResourceManager resourceManager;
        readonly object resourceManagerSyncLock;

        public string ResourceSet { get; private set; }

        public bool IgnoreCase { get; private set; }

        public DbResourceProvider(string resourceSet, bool ignoreCase = false)
        {
            ResourceSet = resourceSet;
            IgnoreCase = ignoreCase;
            resourceManagerSyncLock = new object();
        }

        /// <summary>
        /// Built on first access and then reused; it always reads the invariant culture, whatever
        /// the request culture is.
        /// </summary>
        public IResourceReader ResourceReader { get { return resourceReader ?? (resourceReader = new DbResourceReader(ResourceSet, CultureInfo.InvariantCulture)); } }

        public ResourceManager ResourceManager
        {
            get
            {
                if (resourceManager == null)
                {
                    lock (resourceManagerSyncLock)
                    {
                        // Re-checked inside the lock so that concurrent first calls build only one
                        // manager.
                        if (resourceManager == null)
                        {
                            // The set name is passed as given; unlike DbRes.GetResourceManager, it
                            // is not upper-cased when IgnoreCase is on.
                            resourceManager = new DbResourceManager(ResourceSet)
                            {
                                IgnoreCase = IgnoreCase
                            };
                        }
                    }
                }

                return resourceManager;
            }
        }


        public object GetObject(string resourceKey, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new ArgumentNullException("resourceKey");
            }

            // A null culture means the current UI culture.
            if (culture == null)
            {
                culture = CultureInfo.CurrentUICulture;
            }

            return ResourceManager.GetObject(resourceKey, culture);
        }
    }
}
