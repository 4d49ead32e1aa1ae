/*
 * Tests that a resource writer, once closed, leaves its own set and culture holding exactly the
 * entries added to it, while other cultures and sets keep their texts. It also tests that a writer
 * refuses values that are not strings. The tests share the Database collection's fixture, so each
 * one uses set names of its own.
 */
using System.Collections.Generic;
using System.Globalization;
using Selrira.Globalization.Mvc.DbResources;
using Xunit;

namespace Selrira.Globalization.Mvc.Tests
{
    [Collection("Database")]
    public class DbResourceWriterTests
    {
        readonly StandInFixture database;

        public DbResourceWriterTests(StandInFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void CloseMakesTheStoredSetAndCultureEqualToTheEntries()
        {
            // Seeds fr with Kept and Removed and it with Removed, so the writer has to update
            // Kept, drop Removed, add Added and leave it as it was.
            database.Repository.SynchronizeResources(new Dictionary<string, string> { { "Kept", "k" }, { "Removed", "r" } }, "Writer", "fr");
            database.Repository.SynchronizeResources(new Dictionary<string, string> { { "Removed", "r" } }, "Writer", "it");

            var writer = new DbResourceWriter("Writer", new CultureInfo("fr"));
            writer.AddResource("Kept", "k2");
            // The apostrophe checks that a quote inside a value comes back from the database
            // unchanged.
            writer.AddResource("Added", "O'Neil");
            writer.Close();

            Assert.Equal(new Dictionary<string, string> { { "Kept", "k2" }, { "Added", "O'Neil" } }, database.Repository.GetResources("Writer", "fr"));
            Assert.Equal(new Dictionary<string, string> { { "Removed", "r" } }, database.Repository.GetResources("Writer", "it"));
            // The fixture's sample data must come through the writer's Close untouched.
            Assert.Equal("Hallo Welt!", database.Repository.GetResource("HelloWorld", "Home", "de"));
        }

        [Fact]
        public void WriterWithNoEntriesEmptiesTheSetAndCulture()
        {
            database.Repository.SynchronizeResources(new Dictionary<string, string> { { "Key", "v" } }, "Emptied", "fr");
            database.Repository.SynchronizeResources(new Dictionary<string, string> { { "Key", "v" } }, "Emptied", "it");

            new DbResourceWriter("Emptied", new CultureInfo("fr")).Close();

            Assert.Empty(database.Repository.GetResources("Emptied", "fr"));
            Assert.Single(database.Repository.GetResources("Emptied", "it"));
        }

        [Fact]
        public void NonStringValuesAreRejected()
        {
            var writer = new DbResourceWriter("Writer", CultureInfo.InvariantCulture);
            // Neither a boxed int nor a byte array is accepted.
            Assert.Throws<UnsupportedResourceType>(() => writer.AddResource("Number", (object)1));
            Assert.Throws<UnsupportedResourceType>(() => writer.AddResource("Icon", new byte[1]));
        }
    }
}
