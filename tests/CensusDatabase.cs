using System;
using System.Data.Odbc;
using System.IO;
using Xunit;

namespace MqDashBoard.Tests
{
    /// <summary>
    /// Writes the MqCenCore stand-in's database (App.config names it) from stubs/schema.sql and these rows.
    /// </summary>
    public class CensusDatabase : IDisposable
    {
        /// <summary>
        /// A relative name, so the file is created in the test run's working directory.
        /// </summary>
        private const string DatabaseFile = "census-test.db";

        public CensusDatabase()
        {
            // Starting from no file means the schema and rows go into an empty database;
            // File.Delete does nothing when the file is absent.
            File.Delete(DatabaseFile);
            using (OdbcConnection connection = new OdbcConnection("Driver=SQLite3;Database=" + DatabaseFile))
            {
                connection.Open();
                // CensusTests rely on these rows: Orders has 9 rows, 7 with Amount >= 10 and none
                // above 100; widget 3 names view 99, which Views lacks; widget 4's secondary query
                // is NULL.
                string sql = File.ReadAllText("schema.sql") + @"
                    INSERT INTO Projects VALUES (1, 'Census', 8), (2, 'Sales', 0);
                    CREATE TABLE Orders (Region TEXT, Amount INTEGER);
                    INSERT INTO Orders VALUES ('North', 10), ('North', 20), ('North', 30), ('North', 40), ('South', 5),
                        ('South', 50), ('East', 60), ('West', 70), ('West', 1);
                    INSERT INTO Queries VALUES (1, 2, 'SELECT Region, Amount FROM Orders'),
                        (2, 2, 'SELECT * FROM Orders WHERE Amount >= 10'), (3, 2, 'SELECT * FROM Orders WHERE Amount > 100');
                    INSERT INTO Fields VALUES (1, 'Region');
                    INSERT INTO Views VALUES (1, 2, 'Sales.aspx'), (2, 1, 'Census.aspx');
                    INSERT INTO Widgets VALUES (1, 'Info', 100, 'Widget.ascx', 'info.png', 'About', 0, 0, 'Welcome', 0, 0, 0, 0),
                        (2, 'Regions', 200, 'Widget.ascx', 'pie.png', 'By region', 1, 1, 'Sales', 2, 3, 1, 1),
                        (3, 'Hidden', 50, 'Widget.ascx', 'x.png', 'Unavailable view', 1, 0, '', 1, 1, 1, 99),
                        (4, 'Orders', 150, 'Widget.ascx', 'bar.png', 'Count', 1, 0, 'All', 1, NULL, 0, 2);
                    INSERT INTO Users VALUES (7, 'tester');";
                // The SQLite ODBC driver runs one statement at a time.
                foreach (string statement in sql.Split(';'))
                {
                    // The piece after the final ';' is only whitespace, so it is skipped rather
                    // than run as an empty command.
                    if (statement.Trim().Length > 0)
                    {
                        new OdbcCommand(statement, connection).ExecuteNonQuery();
                    }
                }
            }
        }

        public void Dispose()
        {
            // The session's connection list is static, so this new session closes the connections
            // of every session the tests created, before the file is removed.
            new MqCenCore.MqCensusSessionCore().CloseAllConnections();
            File.Delete(DatabaseFile);
        }
    }

    /// <summary>
    /// The name must match the [Collection("Census")] attribute on each test class that needs this
    /// database.
    /// </summary>
    [CollectionDefinition("Census")]
    public class CensusCollection : ICollectionFixture<CensusDatabase>
    {
    }
}
