/*
 * Tests the repository and its factory: lookups that ignore case, the invariant fallback that
 * AddResource writes, creating and filling a resource table, and the factory's checks on its
 * settings. Most tests use the fixture's repository; the others build their own from the Resources
 * connection string.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using Selrira.Globalization.Mvc.DbResources.Repositories;
using Xunit;

namespace Selrira.Globalization.Mvc.Tests
{
    [Collection("Database")]
    public class RepositoryTests
    {
        static readonly ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["Resources"];
        readonly StandInFixture database;

        public RepositoryTests(StandInFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void IgnoreCaseFindsTextsWhateverTheCaseOfSetAndKey()
        {
            // The third argument turns on ignoring case; the fixture's repository, built without
            // it, misses the same key.
            var ignoringCase = new RepositoryFactory().CreateRepository(settings, "Resources", true);
            Assert.Equal("Hallo Welt!", ignoringCase.GetResource("helloWORLD", "HOME", "de"));
            Assert.Null(database.Repository.GetResource("helloWORLD", "HOME", "de"));
        }

        [Fact]
        public void AddResourceAddsInvariantFallbackForSpecificCultureOnce()
        {
            // The invariant fallback is written only by the first AddResource for a key, so after
            // es is added the invariant text is still Hallo.
            database.Repository.AddResource("Greeting", "Hallo", "Added", "de");
            database.Repository.AddResource("Greeting", "Hola", "Added", "es");

            Assert.Equal("Hallo", database.Repository.GetResource("Greeting", "Added"));
            Assert.Equal("Hallo", database.Repository.GetResource("Greeting", "Added", "de"));
            Assert.Equal("Hola", database.Repository.GetResource("Greeting", "Added", "es"));
            // A second text for the same key, set and culture fails in the database and reaches
            // the caller as a SqlException.
            Assert.Throws<SqlException>(() => database.Repository.AddResource("Greeting", "Hola", "Added", "es"));
        }

        [Fact]
        public void TableSetUpCreatesTheTableAndListsEachKeyOnce()
        {
            // The second argument names a table the fixture never created, so the check starts out
            // false.
            var repository = new RepositoryFactory().CreateRepository(settings, "SetUp");
            Assert.False(repository.CheckIfResourceTableExists());

            repository.CreateResourceTable();
            repository.InsertSampleDataToResourceTable();

            Assert.True(repository.CheckIfResourceTableExists());
            var keys = repository.GetAllResourceKeys();
            // The sets come back in this order, and HelloWorld is listed once under Home, although
            // the sample data holds it in several cultures.
            Assert.Equal(new[] { "Home", "Home.About", "Home.Index" }, keys.Keys);
            Assert.Equal(new[] { "HelloWorld" }, keys["Home"]);
        }

        [Fact]
        public void FactoryRejectsOtherProvidersAndMissingSettings()
        {
            var factory = new RepositoryFactory();
            Assert.Throws<UnsupportedProviderException>(() => factory.CreateRepository(new ConnectionStringSettings("Other", "Data Source=resources.db", "System.Data.SQLite"), "Resources"));
            Assert.Throws<NullReferenceException>(() => factory.CreateRepository(null, "Resources"));
        }
    }
}
