/*
 * Runs MySQLProvider against a live server whose connection string comes from ALPHA_MYSQL. The
 * tests cover plain and parameterized statements, the two transaction overloads, schema listing
 * through information_schema, and GenEntity's generated class, which is compiled in memory and
 * inspected by reflection. The tests drop and create their own tables, so they need rights to do
 * that in the named database and in alpha_entity.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Alpha.DataBase;
using Alpha.DataBase.ORM;
using Microsoft.CSharp;
using MySql.Data.MySqlClient;
using Xunit;

namespace Alpha.Tests
{
    /// <summary>
    /// Runs against the MariaDB that scripts/mariadb.sh starts; ALPHA_MYSQL holds its connection
    /// string.
    /// </summary>
    public class MySQLProviderTests
    {
        static MySqlConnectionStringBuilder Setting()
        {
            string setting = Environment.GetEnvironmentVariable("ALPHA_MYSQL");
            // A missing variable fails the test with a message instead of trying to reach no
            // server.
            Assert.False(string.IsNullOrEmpty(setting), "ALPHA_MYSQL is not set; scripts/run-tests.sh sets it");
            return new MySqlConnectionStringBuilder(setting);
        }

        static MySQLProvider Provider(string database = null)
        {
            MySqlConnectionStringBuilder builder = Setting();
            // A null argument keeps the database from the connection string; a name switches to
            // that database on the same server.
            builder.Database = database ?? builder.Database;
            return new MySQLProvider { ConnectionString = builder.ConnectionString };
        }

        [Fact]
        public void RunsStatementsWithParameters()
        {
            MySQLProvider provider = Provider();
            provider.ExecuteNonQuery("drop table if exists post");
            provider.ExecuteNonQuery("create table post (id int unsigned not null auto_increment primary key, title varchar(100) not null)");

            // ExecuteAndReturnID gives the new auto_increment key as an unsigned value, and the
            // first row of the freshly created table is 1; the Chinese title checks that non-ASCII
            // text is stored and read back unchanged.
            Assert.Equal(1u, provider.ExecuteAndReturnID("insert into post (title) values (@title)", new[] { provider.BuildParameter("title", "第一") }));
            Assert.Equal(1, provider.ExecuteNonQuery("insert into post (title) values (@title)", new[] { provider.BuildParameter("title", "two") }));
            Assert.Equal("two", provider.ExecuteScalar("select title from post where id = @id", new[] { provider.BuildParameter("id", 2) }));
            // A single parameter can be passed without an array; a query that finds no row gives
            // null.
            Assert.Null(provider.ExecuteScalar("select title from post where id = @id", provider.BuildParameter("id", 9)));

            DataTable table = provider.ExecuteDataTable("select title from post where id > @id order by id", new[] { provider.BuildParameter("id", 0) });
            Assert.Equal(new object[] { "第一", "two" }, table.Rows.Cast<DataRow>().Select(row => row[0]));
            using (DbDataReader reader = provider.ExecuteDataReader("select id from post where title = @title", new[] { provider.BuildParameter("title", "two") }))
            {
                Assert.True(reader.Read());
                // GetUInt32 reads the unsigned id column of the second row as 2.
                Assert.Equal(2u, provider.GetUInt32(reader, 0));
            }
        }

        [Fact]
        public void TransactionsCommitAllOrNothing()
        {
            MySQLProvider provider = Provider();
            provider.ExecuteNonQuery("drop table if exists tag");
            // The table uses InnoDB because the rollback checks below need a transactional engine.
            provider.ExecuteNonQuery("create table tag (name varchar(20) not null) engine=InnoDB");

            Assert.Equal(2, provider.ExecuteNonQueryByTransaction(new List<string> { "insert into tag values ('a')", "insert into tag values ('b')" }));
            // The dictionary overload runs each statement with its own parameters, and the result
            // is the number of rows affected.
            Assert.Equal(1, provider.ExecuteNonQueryByTransaction(new Dictionary<string, DbParameter[]> { { "insert into tag values (@name)", new[] { provider.BuildParameter("name", "c") } } }));
            // The null insert breaks the column's not null rule, so the whole batch fails and the
            // 'd' row must be rolled back with it.
            Dictionary<string, DbParameter[]> failing = new Dictionary<string, DbParameter[]>
            {
                { "insert into tag values (@name)", new[] { provider.BuildParameter("name", "d") } },
                { "insert into tag values (null)", null },
            };
            Assert.Throws<MySqlException>(() => provider.ExecuteNonQueryByTransaction(failing));
            // A statement on a table that does not exist fails the list overload in the same way
            // and takes 'e' with it.
            Assert.Throws<MySqlException>(() => provider.ExecuteNonQueryByTransaction(new List<string> { "insert into tag values ('e')", "insert into missing values (1)" }));
            // Only a, b and c remain; count(*) is converted to long before it is compared.
            Assert.Equal(3L, Convert.ToInt64(provider.ExecuteScalar("select count(*) from tag")));
        }

        [Fact]
        public void ListsDatabasesAndTheirTables()
        {
            MySQLProvider provider = Provider();
            provider.ExecuteNonQuery("create table if not exists board (id int not null)");
            // The view sits beside the table so that the test can show GetTablesInDatabase lists
            // base tables only.
            provider.ExecuteNonQuery("create or replace view board_view as select id from board");

            MySQLProvider schema = Provider("information_schema");
            Assert.Contains(Setting().Database, schema.GetDatabases());
            List<string> tables = schema.GetTablesInDatabase(Setting().Database);
            Assert.Contains("board", tables);
            Assert.DoesNotContain("board_view", tables);
        }

        [Fact]
        public void GenEntityWritesAnEntityClassThatCompiles()
        {
            MySQLProvider entitySchema = Provider("alpha_entity");
            entitySchema.ExecuteNonQuery("drop table if exists article");
            entitySchema.ExecuteNonQuery("create table article (id int not null primary key, title varchar(100) not null, views bigint null, posted datetime null, body blob null)");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".cs");

            // The provider is opened on information_schema and writes the class for table article
            // into the temp file under namespace Generated.
            Provider("information_schema").GenEntity("article", file, "Generated");

            // Besides System, the compile references the assembly that holds EntityBase and the
            // MySQL client assembly, so the generated code can use both.
            CompilerParameters options = new CompilerParameters { GenerateInMemory = true };
            options.ReferencedAssemblies.Add("System.dll");
            options.ReferencedAssemblies.Add(typeof(EntityBase<>).Assembly.Location);
            options.ReferencedAssemblies.Add(typeof(MySqlConnection).Assembly.Location);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromFile(options, file);
            File.Delete(file);
            // Compiler errors are joined into the failure message so that a broken class shows why
            // it failed.
            Assert.False(results.Errors.HasErrors, string.Join("\n", results.Errors.Cast<CompilerError>()));

            Type entity = results.CompiledAssembly.GetType("Generated.article");
            Assert.Equal(typeof(EntityBase<>).MakeGenericType(entity), entity.BaseType);
            Assert.Equal(typeof(int), entity.GetProperty("id").PropertyType);
            Assert.Equal(typeof(string), entity.GetProperty("title").PropertyType);
            // The nullable bigint and datetime columns map to nullable value types, the not null
            // int maps to plain int, and the blob maps to byte[].
            Assert.Equal(typeof(long?), entity.GetProperty("views").PropertyType);
            Assert.Equal(typeof(DateTime?), entity.GetProperty("posted").PropertyType);
            Assert.Equal(typeof(byte[]), entity.GetProperty("body").PropertyType);
        }
    }
}
