/*
 * Gives typed access to the selrira section and its dbResources element. The resource classes read
 * it for their connection, table, case and missing-key settings. Instance loads the section
 * through ConfigurationManager on first access and keeps it for later calls.
 */
using System.Configuration;

namespace Selrira.Globalization.Mvc
{
    /// <summary>
    /// Maps the "selrira" section of the application's configuration file.
    /// </summary>
    public class SelriraConfigSection : ConfigurationSection
    {
        public const string SectionName = "selrira";
        public const string DbResourcesKey = "dbResources";

        private static SelriraConfigSection instance;

        /// <summary>
        /// If the section is absent, GetSection returns null, so nothing is cached and each access
        /// tries again.
        /// </summary>
        public static SelriraConfigSection Instance { get { return instance ?? (instance = (SelriraConfigSection)ConfigurationManager.GetSection(SectionName)); } }

        [ConfigurationProperty(DbResourcesKey)]
        public DbResourcesConfigElement DbResources { get { return (DbResourcesConfigElement)this[DbResourcesKey]; } set { this[DbResourcesKey] = value; } }
    }

    public class DbResourcesConfigElement : ConfigurationElement
    {
        public const string ConnectionStringNameKey = "connectionStringName";
        public const string ResourceTableNameKey = "resourceTableName";
        public const string IgnoreCaseKey = "ignoreCase";
        public const string CreateResourceIfNotExistsKey = "createResourceIfNotExists";
        public const string MissingResourceValueKey = "missingResourceValue";
        public const string T4_CreateResourceTableIfNotExistsKey = "T4_createResourceTableIfNotExists";
        public const string T4_ResourceClassNameKey = "T4_resourceClassName";
        public const string T4_NamespacePrefixKey = "T4_namespacePrefix";

        /// <summary>
        /// Required; the name of an entry in the connectionStrings section, which RepositoryFactory
        /// looks up.
        /// </summary>
        [ConfigurationProperty(ConnectionStringNameKey, IsRequired = true)]
        public string ConnectionStringName { get { return (string)this[ConnectionStringNameKey]; } set { this[ConnectionStringNameKey] = value; } }

        /// <summary>
        /// Used by the repository as the SQL table name.
        /// </summary>
        [ConfigurationProperty(ResourceTableNameKey, IsRequired = false, DefaultValue = "Resources")]
        public string ResourceTableName { get { return (string)this[ResourceTableNameKey]; } set { this[ResourceTableNameKey] = value; } }

        /// <summary>
        /// The default is text that the configuration system converts to the bool false.
        /// </summary>
        [ConfigurationProperty(IgnoreCaseKey, IsRequired = false, DefaultValue = "false")]
        public bool IgnoreCase { get { return (bool)this[IgnoreCaseKey]; } set { this[IgnoreCaseKey] = value; } }

        /// <summary>
        /// On by default, so a missing key is written to the database with its fallback text unless
        /// this setting is turned off.
        /// </summary>
        [ConfigurationProperty(CreateResourceIfNotExistsKey, IsRequired = false, DefaultValue = "true")]
        public bool CreateResourceIfNotExists { get { return (bool)this[CreateResourceIfNotExistsKey]; } set { this[CreateResourceIfNotExistsKey] = value; } }

        /// <summary>
        /// Besides the reserved ${Null} and ${StringEmpty}, any text is a template that may use
        /// ${ResourceSet}, ${ResourceKey} and ${CultureCode}. With the default, missing keys yield
        /// an empty string.
        /// </summary>
        [ConfigurationProperty(MissingResourceValueKey, IsRequired = false, DefaultValue = "${StringEmpty}")]
        public string MissingResourceValue { get { return (string)this[MissingResourceValueKey]; } set { this[MissingResourceValueKey] = value; } }

        [ConfigurationProperty(T4_CreateResourceTableIfNotExistsKey, IsRequired = false, DefaultValue = "true")]
        public bool T4_CreateResourceTableIfNotExists { get { return (bool)this[T4_CreateResourceTableIfNotExistsKey]; } set { this[T4_CreateResourceTableIfNotExistsKey] = value; } }

        [ConfigurationProperty(T4_ResourceClassNameKey, IsRequired = false, DefaultValue = "Resources")]
        public string T4_ResourceClassName { get { return (string)this[T4_ResourceClassNameKey]; } set { this[T4_ResourceClassNameKey] = value; } }

        [ConfigurationProperty(T4_NamespacePrefixKey, IsRequired = false)]
        public string T4_NamespacePrefix { get { return (string)this[T4_NamespacePrefixKey]; } set { this[T4_NamespacePrefixKey] = value; } }
    }
}
