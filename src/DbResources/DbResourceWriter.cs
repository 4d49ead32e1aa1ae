/*
 * Collects string resources for one set and culture in memory and writes them to the database in
 * one step. The entries held at Close become the complete contents of that set and culture.
 * Generate hands them to the repository's SynchronizeResources, which also deletes stored rows
 * that are not in the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using Selrira.Globalization.Mvc.DbResources.Repositories;

namespace Selrira.Globalization.Mvc.DbResources
{
    public class DbResourceWriter : IResourceWriter
    {
        readonly string baseName;
        readonly CultureInfo cultureInfo;
        IDictionary<string, string> resources;
        RepositoryBase resourceRepositoryField;

        private RepositoryBase resourceRepository { get { return resourceRepositoryField ?? (resourceRepositoryField = new RepositoryFactory().CreateRepository()); } }

        public DbResourceWriter(string baseName, CultureInfo cultureInfo)
        {
            this.baseName = baseName;
            this.cultureInfo = cultureInfo;
            resources = new Dictionary<string, string>();
        }

        public DbResourceWriter(IResourceReader resourceReader, string baseName, CultureInfo cultureInfo)
            : this(baseName, cultureInfo)
        {
            // Seeds the collection from an existing reader; a non-string key or value fails the
            // cast.
            foreach (DictionaryEntry resource in resourceReader)
            {
                resources.Add((string)resource.Key, (string)resource.Value);
            }
        }

        public void AddResource(string name, string value)
        {

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            // Dictionary.Add throws on a repeated name, so each name can be added only once per
            // writer.
            resources.Add(name, value);
        }

        public void AddResource(string name, object value)
        {
            throw new UnsupportedResourceType("Resource values other than strings are not supported.");
        }

        public void AddResource(string name, byte[] value)
        {
            throw new UnsupportedResourceType("Resource values other than strings are not supported.");
        }

        public void Close()
        {
            // Generate must run before Dispose, because Dispose drops the collected entries.
            Generate();
            Dispose();
        }

        public void Dispose()
        {
            resources = null;
        }

        public void Generate()
        {
            // An empty collection deletes every row of this set and culture.
            resourceRepository.SynchronizeResources(resources, baseName, cultureInfo.Name);
        }
    }
}
