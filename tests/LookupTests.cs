/*
 * Tests reading texts through the library's lookup paths: the DbRes methods, the HtmlHelper
 * extensions, the providers made by the provider factory, and resource readers. They run against
 * the fixture's sample data and check culture fallback, the template that is returned and stored
 * for a missing key, and that cached texts are read again only after the resource manager is
 * released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using Selrira.Globalization.Mvc.DbResources;
using Xunit;

namespace Selrira.Globalization.Mvc.Tests
{
    [Collection("Database")]
    public class LookupTests
    {
        readonly StandInFixture database;

        public LookupTests(StandInFixture database)
        {
            this.database = database;
        }

        [Fact]
        public void DbResGetStringFallsBackToNeutralThenInvariantCulture()
        {
            Assert.Equal("Hallo Welt!", DbRes.GetString("HelloWorld", "Home", new CultureInfo("de-DE")));
            // Neither fr-FR nor fr has a HelloWorld text in the sample data, so the lookup ends at
            // the invariant text.
            Assert.Equal("Hello World!", DbRes.GetString("HelloWorld", "Home", new CultureInfo("fr-FR")));
            Assert.Equal("Hallo Welt!", DbRes.GetString("HelloWorld", "Home", "de"));
        }

        [Fact]
        public void HtmlGetStringReturnsTheTextOfSetAndCulture()
        {
            // A view's HtmlHelper needs a running ASP.NET host; the extension methods never use it.
            HtmlHelper html = null;
            Assert.Equal("Hola Mundo!", html.GetString("HelloWorld", "Home", "es-ES"));
            Assert.Equal("Index Titel", html.GetString("IndexTitle", "Home.Index", new CultureInfo("de")));

            var uiCulture = Utils.CurrentUICulture;
            // The current UI culture is shared by every test, so finally puts the old one back.
            Utils.CurrentUICulture = new CultureInfo("es-ES");
            try
            {
                Assert.Equal("About título", html.GetString("AboutTitle", "Home.About"));
            }
            finally
            {
                Utils.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void ProviderFactoryReadsGlobalAndLocalSets()
        {
            var factory = new DbResourceProviderFactory();
            var global = factory.CreateGlobalResourceProvider("Home");
            Assert.Equal("Hola Mundo!", global.GetObject("HelloWorld", new CultureInfo("es-ES")));

            // The local provider is asked for /app/Views/Home.cshtml while the text is stored
            // under Views/Home.cshtml, so the test expects the path's leading application folder
            // to be dropped from the set name.
            database.Repository.AddResource("Title", "Local title", "Views/Home.cshtml");
            var local = factory.CreateLocalResourceProvider("/app/Views/Home.cshtml");
            Assert.Equal("Local title", local.GetObject("Title", CultureInfo.InvariantCulture));

            // An empty key is refused with ArgumentNullException, not with a plain
            // ArgumentException.
            Assert.Throws<ArgumentNullException>(() => global.GetObject(string.Empty, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void MissingKeyGivesTheTemplateAndStoresItOnceUnderInvariantCulture()
        {
            Assert.Equal("[Missing.NoSuchKey.de-DE]", DbRes.GetString("NoSuchKey", "Missing", new CultureInfo("de-DE")));
            // The fr-FR miss still gets a template naming fr-FR, yet the stored entry keeps the
            // de-DE text, so the entry is written only on the first miss.
            Assert.Equal("[Missing.NoSuchKey.fr-FR]", DbRes.GetString("NoSuchKey", "Missing", new CultureInfo("fr-FR")));

            Assert.Equal(new Dictionary<string, string> { { "NoSuchKey", "[Missing.NoSuchKey.de-DE]" } }, database.Repository.GetResources("Missing"));
            // Nothing is stored under the culture that was asked for.
            Assert.Empty(database.Repository.GetResources("Missing", "de-DE"));
        }

        [Fact]
        public void ReadersEnumerateTheEntriesOfSetAndCulture()
        {
            var reader = new DbResourceReader("Home.Index", new CultureInfo("de"));
            Assert.Equal(new[] { new DictionaryEntry("IndexTitle", "Index Titel") }, reader.Cast<DictionaryEntry>());

            var provider = new DbResourceProviderFactory().CreateGlobalResourceProvider("Home.About");
            Assert.Equal(new[] { new DictionaryEntry("AboutTitle", "About Title") }, provider.ResourceReader.Cast<DictionaryEntry>());
        }

        [Fact]
        public void ReleaseAllResourcesRereadsTheTable()
        {
            database.Repository.AddResource("Text", "old", "Release");
            Assert.Equal("old", DbRes.GetString("Text", "Release", CultureInfo.InvariantCulture));

            database.Repository.SynchronizeResources(new Dictionary<string, string> { { "Text", "new" } }, "Release");
            // Changing the table alone leaves the answer as it was, since the manager still holds
            // the text it read before.
            Assert.Equal("old", DbRes.GetString("Text", "Release", CultureInfo.InvariantCulture));

            // Releasing this set's manager drops what it holds, so the next lookup reads the new
            // text.
            DbRes.GetResourceManager("Release").ReleaseAllResources();
            Assert.Equal("new", DbRes.GetString("Text", "Release", CultureInfo.InvariantCulture));
        }
    }
}
