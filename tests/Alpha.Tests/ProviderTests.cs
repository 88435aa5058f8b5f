/*
 * Checks ProviderFactory and the providers it builds from alpha.config: the example program
 * storing posts in SQLite across two runs, the fallback to MySQLProvider when the provider fields
 * are empty, the exception when no config exists, SQLite transactions and schema listing, and how
 * SqlServerProvider names parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text;
using Alpha.DataBase;
using Alpha.Log;
using Xunit;

namespace Alpha.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// 'QuaraTra' is the assembly that ProviderFactory passes to Activator.CreateInstance
        /// together with the provider's type name.
        /// </summary>
        static readonly AlphaConfiguration SQLiteConfig = new AlphaConfiguration { ConnectionString = "Data Source=tags.db", DBProvider = "Alpha.DataBase.SQLiteProvider", DBProviderAssembly = "QuaraTra" };

        /// <summary>
        /// The README's example: its repository reaches the SQLite database through alpha.config and
        /// ProviderFactory, and logs each post it adds.
        /// </summary>
        [Fact]
        public void ExampleStoresPostsInSQLiteAndLogsThem()
        {
            using (new WorkingFolder())
            {
                // The folder starts with no config, so Main writes one for SQLite, and the two
                // posts get IDs 1 and 2.
                Assert.Equal(new[] { "1: First", "2: 第二篇" }, RunExample("First", "第二篇"));
                // The second run reuses the config and blog.db, so it prints both earlier posts as
                // well as the new one with ID 3.
                Assert.Equal(new[] { "1: First", "2: 第二篇", "3: Third" }, RunExample("Third"));
                Assert.True(File.Exists("blog.db"));
                // The log is closed first so that its text is in the file before the file is read.
                LogManager.GetLog().Close();
                string log = File.ReadAllText("app.log", Encoding.GetEncoding("gb2312"));
                Assert.Contains("Added post 2: 第二篇", log);
                Assert.Contains("Added post 3: Third", log);
            }
        }

        static string[] RunExample(params string[] titles)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Main prints to Console, so its output is captured by swapping Console.Out; the
            // finally block restores it even when Main throws.
            Console.SetOut(output);
            try
            {
                Example.Program.Main(titles);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Splitting on both '\r' and '\n' and dropping empty entries handles either line
            // ending.
            return output.ToString().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void EmptyProviderFieldsGiveTheMySQLProvider()
        {
            // Only the connection string is set, so the provider name and its assembly both fall
            // back to the defaults, which the assertion expects to be MySQLProvider.
            using (new WorkingFolder(new AlphaConfiguration { ConnectionString = "Server=db.invalid;Database=blog;" }))
            {
                DBProvider provider = ProviderFactory.GetProvider();
                Assert.IsType<MySQLProvider>(provider);
                Assert.Equal("Server=db.invalid;Database=blog;", provider.ConnectionString);
            }
        }

        [Fact]
        public void NoConfigFileThrows()
        {
            using (new WorkingFolder())
            {
                // With no alpha.config present, GetProvider throws ConfigurationNotFoundException
                // rather than returning a provider.
                Assert.Throws<ConfigurationNotFoundException>(() => ProviderFactory.GetProvider());
            }
        }

        [Fact]
        public void SQLiteTransactionsCommitAllOrNothing()
        {
            using (new WorkingFolder(SQLiteConfig))
            {
                DBProvider provider = ProviderFactory.GetProvider();
                provider.ExecuteNonQuery("create table Tag (Name text not null)");
                // The view lets the last assertion show that only the table Tag is listed.
                provider.ExecuteNonQuery("create view TagView as select Name from Tag");
                Assert.Equal(2, provider.ExecuteNonQueryByTransaction(new List<string> { "insert into Tag values ('a')", "insert into Tag values ('b')" }));

                Dictionary<string, DbParameter[]> failing = new Dictionary<string, DbParameter[]>
                {
                    { "insert into Tag values (@Name)", new[] { provider.BuildParameter("Name", "c") } },
                    { "insert into Tag values (null)", null },
                };
                // ThrowsAny accepts any subclass of DbException, whatever exact type the SQLite
                // driver throws.
                Assert.ThrowsAny<DbException>(() => provider.ExecuteNonQueryByTransaction(failing));
                // The 'c' insert was rolled back along with the failing one, which leaves only a
                // and b.
                Assert.Equal(2L, provider.ExecuteScalar("select count(*) from Tag"));

                Assert.Contains("main", provider.GetDatabases());
                Assert.Equal(new List<string> { "Tag" }, provider.GetTablesInDatabase("main"));
            }
        }

        [Fact]
        public void SqlServerParametersTakeTheAtPrefix()
        {
            Assert.Equal("@id", new SqlServerProvider().BuildParameter("id", 1).ParameterName);
        }
    }
}
