/*
 * Serves string lookups from one process-wide cache of DbResourceManager instances, with one
 * manager per resource set name. Every GetString overload goes through GetResourceManager. On
 * first use of a set it creates a manager and then reuses it. It then asks that manager for the
 * key in the given culture, or in the current UI culture when none is given.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;

namespace Selrira.Globalization.Mvc.DbResources
{
    public static class DbRes
    {
        /// <summary>
        /// Keyed by the set name after any upper-casing, so with ignoreCase on, "Home" and "HOME"
        /// share one manager.
        /// </summary>
        static readonly ConcurrentDictionary<string, DbResourceManager> resourceManagers;

        static DbRes()
        {
            resourceManagers = new ConcurrentDictionary<string, DbResourceManager>();
        }

        public static DbResourceManager GetResourceManager(string resourceSet)
        {
            // The setting is read on every call. When it is on, the set name is upper-cased before
            // the cache lookup and before it becomes the manager's base name, e.g. "Home.Index"
            // becomes "HOME.INDEX".
            var ignoreCase = SelriraConfigSection.Instance.DbResources.IgnoreCase;
            if (ignoreCase)
            {
                resourceSet = resourceSet.ToUpperInvariant();
            }

            DbResourceManager resourceManager;

            // Double-checked creation; the concurrent dictionary lets the read outside the lock
            // overlap with an add on another thread.
            if (!resourceManagers.TryGetValue(resourceSet, out resourceManager))
            {
                lock (resourceManagers)
                {
                    if (!resourceManagers.TryGetValue(resourceSet, out resourceManager))
                    {
                        resourceManager = new DbResourceManager(resourceSet)
                        {
                            IgnoreCase = ignoreCase
                        };

                        // Only this method adds entries, and always under the lock, so after the
                        // re-check TryAdd does not meet an existing key.
                        resourceManagers.TryAdd(resourceSet, resourceManager);
                    }
                }
            }

            return resourceManager;
        }

        public static string GetString(string resourceKey, string resourceSet, CultureInfo cultureInfo = null)
        {
            // An empty key is rejected the same way as a null one.
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new ArgumentNullException("resourceKey");
            }

            var resourceManager = GetResourceManager(resourceSet);
            return resourceManager.GetString(resourceKey, cultureInfo);
        }

        /// <summary>
        /// Looks the key up in the empty set name.
        /// </summary>
        public static string GetString(string resourceKey, CultureInfo cultureInfo = null)
        {
            return GetString(resourceKey, string.Empty, cultureInfo);
        }

        /// <summary>
        /// CreateSpecificCulture turns a neutral name into a specific culture, e.g. "de" into
        /// "de-DE". The base manager then falls back from there through "de" to the invariant
        /// culture.
        /// </summary>
        public static string GetString(string resourceKey, string resourceSet, string cultureName)
        {
            return GetString(resourceKey, resourceSet, CultureInfo.CreateSpecificCulture(cultureName));
        }
    }
}
