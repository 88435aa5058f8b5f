using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace Alpha.DataBase
{
    /// <summary>
    /// Runs commands against an SQLite database file through Mono.Data.Sqlite. Each call opens its
    /// own connection, except for the reader overloads.
    /// </summary>
    class SQLiteProvider : DBProvider
    {
        public SQLiteProvider()
        {
        }

        /// <summary>
        /// SQLite takes "@name" parameters, not "?name".
        /// </summary>
        public override string ParameterPrefix
        {
            get { return "@"; }
        }

        public override DataAdapter BuildAdapter()
        {
            return new SqliteDataAdapter();
        }

        public override DbConnection BuildConnection(string conn)
        {
            return new SqliteConnection(conn);
        }

        public override DbCommand BuildCommand()
        {
            return new SqliteCommand();
        }

        /// <summary>
        /// The '@' prefix is added here, so callers pass bare names such as "dbName".
        /// </summary>
        public override DbParameter BuildParameter(string parameterName, object value)
        {
            return new SqliteParameter(ParameterPrefix + parameterName, value);
        }

        public override DbParameter BuildParameter()
        {
            return new SqliteParameter();
        }

        public override DbParameter BuildParameter(string parameterName, DbType type)
        {
            return new SqliteParameter(ParameterPrefix + parameterName, type);
        }

        public override DbDataReader ExecuteDataReader(string sql)
        {
            // Passes CloseConnection, so closing the reader closes the connection that this call
            // opens.
            return ExecuteDataReader(this.ConnectionString, sql, null, CommandBehavior.CloseConnection);
        }

        public override DbDataReader ExecuteDataReader(string sql, DbParameter[] paramters)
        {
            return ExecuteDataReader(this.ConnectionString, sql, paramters, CommandBehavior.CloseConnection);
        }

        public override DbDataReader ExecuteDataReader(string connectionString, string sql, CommandBehavior behavior)
        {
            return ExecuteDataReader(connectionString, sql, null, behavior);
        }

        /// <summary>
        /// The connection stays open after this returns; with CommandBehavior.CloseConnection,
        /// closing the reader also closes it.
        /// </summary>
        public override DbDataReader ExecuteDataReader(string connectionString, string sql, DbParameter[] paramters, CommandBehavior behavior)
        {
            var conn = new SqliteConnection(connectionString);
            try
            {
                // OpenCommand runs inside the try, so a failing Open and a failing ExecuteReader
                // both reach the catch, which disposes the connection.
                return OpenCommand(conn, sql, paramters).ExecuteReader(behavior);
            }
            catch
            {
                // Nothing will dispose a reader, so the opened connection is closed here.
                conn.Dispose();
                throw;
            }
        }

        public override int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(this.ConnectionString, sql, null);
        }

        public override int ExecuteNonQuery(string sql, DbParameter[] parameters)
        {
            return ExecuteNonQuery(this.ConnectionString, sql, parameters);
        }

        public override int ExecuteNonQuery(string sql, DbParameter parameter)
        {
            // Wraps the single parameter in a one-element array so that the array overload does
            // the work.
            return ExecuteNonQuery(this.ConnectionString, sql, new DbParameter[] { parameter });
        }

        public override int ExecuteNonQuery(string connectionString, string sql)
        {
            return ExecuteNonQuery(connectionString, sql, null);
        }

        public override int ExecuteNonQuery(string connectionString, string sql, DbParameter[] parameters)
        {
            using (var conn = new SqliteConnection(connectionString))
            {
                // The using block disposes the connection after ExecuteNonQuery returns its
                // affected-row count.
                return OpenCommand(conn, sql, parameters).ExecuteNonQuery();
            }
        }

        public override int ExecuteNonQueryByTransaction(List<string> sql)
        {
            // Pairs each statement with a null parameter array, keeping list order, for the base
            // ExecuteInTransaction.
            return ExecuteInTransaction(sql.Select(statement => new KeyValuePair<string, DbParameter[]>(statement, null)));
        }

        public override int ExecuteNonQueryByTransaction(Dictionary<string, DbParameter[]> sqlInfo)
        {
            return ExecuteInTransaction(sqlInfo);
        }

        public override DataTable ExecuteDataTable(string sql)
        {
            return ExecuteDataTable(this.ConnectionString, sql, null);
        }

        public override DataTable ExecuteDataTable(string sql, DbParameter[] parameters)
        {
            return ExecuteDataTable(this.ConnectionString, sql, parameters);
        }

        public override DataTable ExecuteDataTable(string connectionString, string sql)
        {
            return ExecuteDataTable(connectionString, sql, null);
        }

        public override DataTable ExecuteDataTable(string connectionString, string sql, DbParameter[] parameters)
        {
            DataTable result = new DataTable();
            using (var conn = new SqliteConnection(connectionString))
            {
                // The command's connection is already open, and Fill leaves an open connection
                // open, so it is the using block that closes it.
                var da = new SqliteDataAdapter(OpenCommand(conn, sql, parameters));
                da.Fill(result);
            }
            return result;
        }

        public override object ExecuteScalar(string sql)
        {
            return ExecuteScalar(this.ConnectionString, sql, null);
        }

        public override object ExecuteScalar(string sql, DbParameter[] parameters)
        {
            return ExecuteScalar(this.ConnectionString, sql, parameters);
        }

        public override object ExecuteScalar(string sql, DbParameter parameter)
        {
            return ExecuteScalar(this.ConnectionString, sql, new DbParameter[] { parameter });
        }

        public override object ExecuteScalar(string connectionString, string sql)
        {
            return ExecuteScalar(connectionString, sql, null);
        }

        /// <summary>
        /// DBNull and "no rows" both come back as null.
        /// </summary>
        public override object ExecuteScalar(string connectionString, string sql, DbParameter[] parameters)
        {
            object result = null;
            using (var conn = new SqliteConnection(connectionString))
            {
                result = OpenCommand(conn, sql, parameters).ExecuteScalar();
                if (result == null || result == DBNull.Value) return null;
            }
            return result;
        }

        public override uint ExecuteAndReturnID(string sql, DbParameter[] parameters)
        {
            return ExecuteAndReturnID(this.ConnectionString, sql, parameters);
        }

        /// <summary>
        /// Runs the statement and then reads last_insert_rowid() on the same open connection,
        /// which keeps that value. Returns 0 when the value does not fit in a uint.
        /// </summary>
        public override uint ExecuteAndReturnID(string connectionString, string sql, DbParameter[] parameters)
        {
            uint result;

            using (var conn = new SqliteConnection(connectionString))
            {
                var cmd = OpenCommand(conn, sql, parameters);
                cmd.ExecuteNonQuery();

                // Only CommandText changes, on the same command and open connection.
                // last_insert_rowid() is kept per connection and would read 0 on a new one.
                cmd.CommandText = "select last_insert_rowid()";
                object id = cmd.ExecuteScalar();
                // For example, rowid 7 comes back as 7 and parses to 7u. A null result skips
                // straight to returning 0.
                if (id != null && uint.TryParse(id.ToString(), out result))
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// SQLite keeps integers as 64-bit values; one that does not fit throws OverflowException.
        /// </summary>
        public override uint GetUInt32(DbDataReader reader, int column)
        {
            return Convert.ToUInt32(reader.GetInt64(column));
        }

        /// <summary>
        /// The schema names attached to the connection: main, temp and any attached databases.
        /// </summary>
        public override List<string> GetDatabases()
        {
            List<string> result = new List<string>();
            // Column 0 of each row is the schema name. The query runs on a fresh connection built
            // from ConnectionString.
            foreach (DataRow row in ExecuteDataTable("select name from pragma_database_list").Rows)
            {
                result.Add((string)row[0]);
            }
            return result;
        }

        /// <summary>
        /// Tables of the named schema, without views and SQLite's own tables.
        /// </summary>
        public override List<string> GetTablesInDatabase(string dbName)
        {
            List<string> result = new List<string>();
            // The escape clause makes '_' literal, so only names starting with "sqlite_" are
            // dropped. For example, sqlite_sequence is left out, but a table named sqlitedata
            // stays in.
            string sql = "select name from pragma_table_list where schema = @dbName and type = 'table' and name not like 'sqlite\\_%' escape '\\'";
            // BuildParameter adds the '@', which matches @dbName in the SQL.
            foreach (DataRow row in ExecuteDataTable(sql, new DbParameter[] { BuildParameter("dbName", dbName) }).Rows)
            {
                result.Add((string)row[0]);
            }
            return result;
        }

        public override void GenEntity(string objName, string filePath, string nameSpace)
        {
            // This provider has no entity generation, so every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens the connection and gives a command on it carrying the parameters; a null array is
        /// taken as none.
        /// </summary>
        static SqliteCommand OpenCommand(SqliteConnection conn, string sql, DbParameter[] parameters)
        {
            // The connection is opened before the command is built, so the caller must dispose
            // conn, including when a later step fails.
            conn.Open();
            var cmd = new SqliteCommand(sql, conn);

            if (parameters != null)
            {
                cmd.Parameters.AddRange(parameters);
            }

            return cmd;
        }
    }
}
