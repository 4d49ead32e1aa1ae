using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Selrira.Globalization.Mvc.DbResources.Repositories;
using Xunit;

namespace Selrira.Globalization.Mvc.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on the port of the configured connection string, with a new
    /// SQLite file, and fills the resource table with the library's own sample data.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        readonly Process standIn;
        readonly string databaseFile = Path.Combine(Path.GetTempPath(), "selrira-tests-" + Guid.NewGuid() + ".db");

        public StandInFixture()
        {
            var dataSource = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["Resources"].ConnectionString).DataSource;
            standIn = Process.Start(new ProcessStartInfo("mono", string.Format("SqlServerStub.exe {0} \"{1}\"", dataSource.Split(',')[1], databaseFile))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            // The stand-in prints one line once it listens.
            standIn.StandardOutput.ReadLine();

            Repository = new RepositoryFactory().CreateRepository();
            Repository.CreateResourceTable();
            Repository.InsertSampleDataToResourceTable();
        }

        public RepositoryBase Repository { get; private set; }

        public void Dispose()
        {
            standIn.Kill();
            standIn.WaitForExit();
            File.Delete(databaseFile);
        }
    }

    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<StandInFixture>
    {
    }
}
