/*
 * Enumerates the key/value rows of one resource set and culture as resource entries. The rows are
 * fetched from the repository on the first enumeration and kept until Close or Dispose drops them.
 * Any later enumeration fetches them again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using Selrira.Globalization.Mvc.DbResources.Repositories;

namespace Selrira.Globalization.Mvc.DbResources
{
    public class DbResourceReader : IResourceReader
    {
        readonly string baseName;
        readonly CultureInfo cultureInfo;
        /// <summary>
        /// Null until the first GetEnumerator call, and null again after Dispose.
        /// </summary>
        IDictionary<string, string> resources;
        readonly object resourcesSyncLock;
        RepositoryBase resourceRepositoryField;

        private RepositoryBase resourceRepository { get { return resourceRepositoryField ?? (resourceRepositoryField = new RepositoryFactory().CreateRepository()); } }

        public DbResourceReader(string baseName, CultureInfo cultureInfo)
        {
            resourcesSyncLock = new object();
            this.baseName = baseName;
            this.cultureInfo = cultureInfo;
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            if (resources == null)
            {
                lock (resourcesSyncLock)
                {
                    if (resources == null)
                    {
                        resources = resourceRepository.GetResources(baseName, cultureInfo.Name);
                    }
                }
            }

            // The cast relies on the repository's dictionary also implementing the non-generic
            // IDictionary, as Dictionary<string, string> does. Its enumerator yields the
            // DictionaryEntry items that ResourceSet reads.
            return ((IDictionary)resources).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Only forgets the cached rows; the repository opens and closes a connection per call,
            // so there is nothing else to release.
            resources = null;
        }
    }
}
