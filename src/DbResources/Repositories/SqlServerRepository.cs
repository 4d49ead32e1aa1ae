/*
 * Implements resource storage on SQL Server in one table, named by ResourceTable, with a row per
 * set, key and culture code. Each public method opens its own connection and closes it before
 * returning. Reads and AddResource pass values as command parameters. SynchronizeResources instead
 * builds one MERGE statement from escaped literals. The table name is always written into the
 * statement text inside brackets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Selrira.Globalization.Mvc.DbResources.Repositories
{
    public class SqlServerRepository : RepositoryBase
    {
        public override string GetResource(string resourceKey, string resourceSet, string cultureCode = "")
        {
            // Empty keys are rejected, but an empty set name is allowed.
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new ArgumentNullException("resourceKey");
            }

            if (resourceSet == null)
            {
                throw new ArgumentNullException("resourceSet");
            }

            if (cultureCode == null)
            {
                throw new ArgumentNullException("cultureCode");
            }

            // A table made by CreateResourceTable compares Set and Key case-sensitively, so
            // ignoring case means upper-casing both sides; a stored "Home" then matches "HOME".
            // CultureCode is compared as is, under its case-insensitive collation.
            var resourceSetCondition = IgnoreCase ? "UPPER([Set]) = UPPER(@ResourceSet)" : "[Set] = @ResourceSet";
            var resourceKeyCondition = IgnoreCase ? "UPPER([Key]) = UPPER(@ResourceKey)" : "[Key] = @ResourceKey";

            // A table name cannot be a command parameter, so it is formatted into the text. TOP 1
            // keeps ExecuteScalar to one value even if several rows match.
            var query = string.Format("SELECT TOP 1 [Value] FROM [{0}] WHERE {1} AND {2} AND [CultureCode] = @ResourceCultureCode;",
                ResourceTable, resourceSetCondition, resourceKeyCondition);

            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                var sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@ResourceSet", resourceSet);
                sqlCommand.Parameters.AddWithValue("@ResourceKey", resourceKey);
                sqlCommand.Parameters.AddWithValue("@ResourceCultureCode", cultureCode);
                sqlConnection.Open();

                // ExecuteScalar returns null when no row matches, so the cast yields null for a
                // missing resource. DbResourceManager relies on that null before adding a row.
                return (string)sqlCommand.ExecuteScalar();
            }
        }

        public override IDictionary<string, string> GetResources(string resourceSet, string cultureCode = "")
        {
            if (resourceSet == null)
            {
                throw new ArgumentNullException("resourceSet");
            }

            if (cultureCode == null)
            {
                throw new ArgumentNullException("cultureCode");
            }

            // Stays empty when the set has no rows in this culture.
            var resources = new Dictionary<string, string>();

            var resourceSetCondition = IgnoreCase ? "UPPER([Set]) = UPPER(@ResourceSet)" : "[Set] = @ResourceSet";

            var query = string.Format("SELECT [Key], [Value] FROM [{0}] WHERE {1} AND [CultureCode] = @ResourceCultureCode;",
                ResourceTable, resourceSetCondition);

            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                var sqlCommand = new SqlCommand(query, sqlConnection);
                sqlCommand.Parameters.AddWithValue("@ResourceSet", resourceSet);
                sqlCommand.Parameters.AddWithValue("@ResourceCultureCode", cultureCode);
                sqlConnection.Open();

                using (var sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        var resourceKey = sqlDataReader.GetString(0);
                        var resourceValue = sqlDataReader.GetString(1);

                        // Add throws if the query returns the same key twice.
                        resources.Add(resourceKey, resourceValue);
                    }
                }
            }

            return resources;
        }

        public override void SynchronizeResources(IDictionary<string, string> resources, string resourceSet, string cultureCode = "")
        {
            if (resources == null)
            {
                throw new ArgumentNullException("resources");
            }

            if (resourceSet == null)
            {
                throw new ArgumentNullException("resourceSet");
            }

            if (cultureCode == null)
            {
                throw new ArgumentNullException("cultureCode");
            }

            // An empty collection means the set and culture should hold nothing, and a VALUES list
            // cannot be empty, so the rows are deleted directly.
            if (resources.Count == 0)
            {
                var deleteQuery = string.Format("DELETE FROM [{0}] WHERE [Set] = {1} AND [CultureCode] = {2};", ResourceTable, toSqlLiteral(resourceSet), toSqlLiteral(cultureCode));
                executeNonQuery(deleteQuery);
                return;
            }

            // Builds one row constructor per entry. For entries A=x and B=y in set Home, culture
            // de, this gives "(N'Home', N'A', N'de', N'x'), (N'Home', N'B', N'de', N'y')".
            var values = string.Empty;
            var resourceCounter = 1;
            foreach (var resource in resources)
            {
                values += string.Format("({0}, {1}, {2}, {3})", toSqlLiteral(resourceSet), toSqlLiteral(resource.Key), toSqlLiteral(cultureCode), toSqlLiteral(resource.Value));
                // The counter starts at 1, so a separator follows every entry except the last.
                if (resourceCounter < resources.Count)
                {
                    values += ", ";
                }
                resourceCounter++;
            }

            // Matched rows get the new value and new keys are inserted. Stored rows of this same
            // set and culture whose key is absent from the collection are deleted. The extra
            // condition on the delete clause leaves other sets and cultures untouched.
            var query = string.Format("MERGE INTO [{0}] AS T USING (VALUES {1}) AS S ([Set], [Key], [CultureCode], [Value]) ON T.[Set] = S.[Set] AND T.[Key] = S.[Key] AND T.[CultureCode] = S.[CultureCode] WHEN MATCHED THEN UPDATE SET T.[Value] = S.[Value] WHEN NOT MATCHED BY TARGET THEN INSERT ([Set], [Key], [CultureCode], [Value]) VALUES (S.[Set], S.[Key], S.[CultureCode], S.[Value]) WHEN NOT MATCHED BY SOURCE AND T.[Set] = {2} AND T.[CultureCode] = {3} THEN DELETE;",
                ResourceTable, values, toSqlLiteral(resourceSet), toSqlLiteral(cultureCode));

            executeNonQuery(query);
        }

        public override void AddResource(string resourceKey, string resourceValue, string resourceSet, string cultureCode = "")
        {
            if (string.IsNullOrEmpty(resourceKey))
            {
                throw new ArgumentNullException("resourceKey");
            }

            if (resourceSet == null)
            {
                throw new ArgumentNullException("resourceSet");
            }

            if (cultureCode == null)
            {
                throw new ArgumentNullException("cultureCode");
            }

            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                // Both inserts share this one open connection.
                sqlConnection.Open();

                // For a specific culture, an invariant-culture row is added first if none exists,
                // with the same value, so the key has a fallback text.
                if (cultureCode != CultureInfo.InvariantCulture.Name)
                {
                    var sqlCommandNoCulture = new SqlCommand(string.Format("IF NOT EXISTS (SELECT * FROM [{0}] WHERE [Set] = @ResourceSet AND [Key] = @ResourceKey AND [CultureCode] = @ResourceCultureCode) INSERT INTO [{0}] ([Set], [Key], [CultureCode], [Value]) VALUES (@ResourceSet, @ResourceKey, @ResourceCultureCode, @ResourceValue);", ResourceTable), sqlConnection);
                    sqlCommandNoCulture.Parameters.AddWithValue("@ResourceSet", resourceSet);
                    sqlCommandNoCulture.Parameters.AddWithValue("@ResourceKey", resourceKey);
                    sqlCommandNoCulture.Parameters.AddWithValue("@ResourceCultureCode", CultureInfo.InvariantCulture.Name);
                    sqlCommandNoCulture.Parameters.AddWithValue("@ResourceValue", resourceValue);
                    sqlCommandNoCulture.ExecuteNonQuery();
                }

                // This insert always runs. If the row already exists, the primary key of a table
                // made by CreateResourceTable rejects it with a SqlException. For the invariant
                // culture, only this insert runs.
                var sqlCommand = new SqlCommand(string.Format("INSERT INTO [{0}] ([Set], [Key], [CultureCode], [Value]) VALUES(@ResourceSet, @ResourceKey, @ResourceCultureCode, @ResourceValue);", ResourceTable), sqlConnection);
                sqlCommand.Parameters.AddWithValue("@ResourceSet", resourceSet);
                sqlCommand.Parameters.AddWithValue("@ResourceKey", resourceKey);
                sqlCommand.Parameters.AddWithValue("@ResourceCultureCode", cultureCode);
                sqlCommand.Parameters.AddWithValue("@ResourceValue", resourceValue);
                sqlCommand.ExecuteNonQuery();
            }
        }

        public override IDictionary<string, IList<string>> GetAllResourceKeys()
        {
            var result = new Dictionary<string, IList<string>>();

            // Grouping by set and key collapses the per-culture rows to one entry per key, and the
            // ordering returns sets and their keys sorted.
            var query = string.Format("SELECT [Set], [Key] FROM [{0}] GROUP BY [Set], [Key] ORDER BY [SET], [KEY];", ResourceTable);

            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                var sqlCommand = new SqlCommand(query, sqlConnection);
                sqlConnection.Open();

                using (var sqlDataReader = sqlCommand.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        var resourceSet = sqlDataReader.GetString(0);
                        var resourceKey = sqlDataReader.GetString(1);

                        // Example: rows (Home, A), (Home, B) and (Home.Index, C) become Home → [A,
                        // B] and Home.Index → [C].
                        if (result.ContainsKey(resourceSet))
                        {
                            result[resourceSet].Add(resourceKey);
                        }
                        else
                        {
                            result.Add(resourceSet, new List<string> { resourceKey });
                        }
                    }
                }
            }

            return result;
        }

        public override bool CheckIfResourceTableExists()
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                sqlConnection.Open();

                // GetSchema("Tables") returns one row per table with table_name and table_type
                // columns. The name must equal ResourceTable exactly, and "BASE TABLE" excludes
                // views. The schema owner is not checked.
                var tables = sqlConnection.GetSchema("Tables");
                foreach (DataRow row in tables.Rows)
                {
                    var tableName = (string)row["table_name"];
                    var tableType = (string)row["table_type"];

                    if (tableName == ResourceTable && tableType == "BASE TABLE")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void CreateResourceTable()
        {
            // Set, Key and Value use a case-sensitive collation, and CultureCode uses a
            // case-insensitive one. The primary key over Set, Key and CultureCode allows one value
            // per key, set and culture. Set and key names are limited to 100 characters and
            // culture codes to 14.
            var query = string.Format("CREATE TABLE [{0}]([Set] NVARCHAR(100) COLLATE SQL_Latin1_General_CP1_CS_AS NOT NULL, [Key] NVARCHAR(100) COLLATE SQL_Latin1_General_CP1_CS_AS NOT NULL, [CultureCode] NVARCHAR(14) COLLATE SQL_Latin1_General_CP1_CI_AS NOT NULL, [Value] NVARCHAR(MAX) COLLATE SQL_Latin1_General_CP1_CS_AS NOT NULL, CONSTRAINT [PK_{0}] PRIMARY KEY ([Set], [Key], [CultureCode]));", ResourceTable);
            executeNonQuery(query);
        }

        public override void InsertSampleDataToResourceTable()
        {
            // Inserts sample rows for three sets, each in three culture codes; it fails on the
            // primary key if they are already present.
            var query = string.Format("INSERT INTO [{0}] ([Set], [Key], [CultureCode], [Value]) VALUES (N'Home', N'HelloWorld', N'', N'Hello World!'), (N'Home', N'HelloWorld', N'de', N'Hallo Welt!'), (N'Home', N'HelloWorld', N'es-ES', N'Hola Mundo!'), (N'Home.Index', N'IndexTitle', N'', N'Index Title'), (N'Home.Index', N'IndexTitle', N'de', N'Index Titel'), (N'Home.Index', N'IndexTitle', N'es-ES', N'Index título'), (N'Home.About', N'AboutTitle', N'', N'About Title'), (N'Home.About', N'AboutTitle', N'de', N'About Titel'), (N'Home.About', N'AboutTitle', N'es-ES', N'About título')", ResourceTable);
            executeNonQuery(query);
        }

        private static string toSqlLiteral(string value)
        {
            // Produces a Unicode string literal with single quotes doubled, e.g. O'Neil becomes
            // N'O''Neil'. Null becomes the SQL keyword NULL.
            return value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";
        }

        private int executeNonQuery(string query)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                var sqlCommand = new SqlCommand(query, sqlConnection);
                sqlConnection.Open();

                // Returns the affected row count, which the callers here do not use.
                return sqlCommand.ExecuteNonQuery();
            }
        }
    }
}
