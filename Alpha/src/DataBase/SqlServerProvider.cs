/*
 * Implements the provider on SQL Server through SqlClient. Overloads without a connection string
 * use ConnectionString, most by forwarding to a full overload. That overload opens a fresh
 * SqlConnection, attaches the given parameters to a new SqlCommand, runs it and disposes the
 * connection in a using block before returning. ExecuteDataReader cannot dispose its connection,
 * because the rows are read after it returns, so it passes the open connection on to the reader.
 * ExecuteScalar maps both empty and SQL NULL results to null, and ExecuteAndReturnID appends an
 * identity query to the caller's statement.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Alpha.DataBase
{
    public class SqlServerProvider : DBProvider
    {
        #region IDBProvider 成员

        /// <summary>
        /// SQL Server takes "@name" parameters, not "?name".
        /// </summary>
        public override string ParameterPrefix
        {
            get { return "@"; }
        }

        public override DataAdapter BuildAdapter()
        {
            return new SqlDataAdapter();
        }

        public override DbConnection BuildConnection(string conn)
        {
            return new SqlConnection(conn);
        }

        public override DbCommand BuildCommand()
        {
            return new SqlCommand();

        }

        public override DbParameter BuildParameter(string parameterName, object value)
        {
            return new SqlParameter(ParameterPrefix + parameterName, value);
        }

        public override DbParameter BuildParameter()
        {
            // Nothing is set here; the caller supplies the full name with its @, the type and the
            // value.
            return new SqlParameter();
        }

        public override DbParameter BuildParameter(string parameterName, DbType type)
        {
            // Only the name and type are set, so the caller assigns Value before the command runs.
            var parameter = new SqlParameter();
            parameter.ParameterName = ParameterPrefix + parameterName;
            parameter.DbType = type;
            return parameter;
        }

        public override DbDataReader ExecuteDataReader(string sql)
        {
            // CloseConnection ties the connection to the reader, so disposing the reader also
            // closes the connection opened in the full overload.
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

        public override DbDataReader ExecuteDataReader(string connectionString, string sql, DbParameter[] paramters, CommandBehavior behavior)
        {
            // Not in a using block, because disposing it on return would close it before the
            // caller reads any row.
            var conn = new SqlConnection(connectionString);

            conn.Open();
            var cmd = new SqlCommand(sql, conn);

            if (paramters != null)
            {
                // Each parameter object serves one call only: SqlClient refuses to add a
                // SqlParameter that another command's collection already holds, and these commands
                // keep theirs.
                foreach (var p in paramters)
                {
                    cmd.Parameters.Add(p);
                }
            }

            try
            {
                // With a behavior that lacks CloseConnection, closing the reader leaves this
                // connection open.
                return cmd.ExecuteReader(behavior);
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
            // Runs directly on ConnectionString rather than forwarding, and adds the single
            // parameter to the command.
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                
                cmd.Parameters.Add(parameter);

                return cmd.ExecuteNonQuery();
            }
        }

        public override int ExecuteNonQuery(string connectionString, string sql)
        {
            return ExecuteNonQuery(connectionString, sql, null);
        }

        public override int ExecuteNonQuery(string connectionString, string sql, DbParameter[] parameters)
        {
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                
                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        cmd.Parameters.Add(p);
                    }
                }

                // SqlClient reports the rows changed by INSERT, UPDATE and DELETE, and -1 for
                // other statements.
                return cmd.ExecuteNonQuery();
            }
        }

        public override int ExecuteNonQueryByTransaction(List<string> sql)
        {
            throw new NotSupportedException();
        }

        public override int ExecuteNonQueryByTransaction(Dictionary<string, DbParameter[]> sqlInfo)
        {
            throw new NotSupportedException();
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
            // Declared before the using block so that the table, filled while the connection is
            // open, can be returned after the connection is disposed; a query with no rows gives
            // an empty table.
            DataTable result = new DataTable();
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                var cmd = new SqlCommand(sql, conn);

                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        cmd.Parameters.Add(p);
                    }
                }

                var da = new SqlDataAdapter(cmd);
                // Fill finds the connection already open and leaves it open; the using block then
                // closes it.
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

        public override object ExecuteScalar(string connectionString, string sql)
        {
            return ExecuteScalar(connectionString, sql, null);
        }

        public override object ExecuteScalar(string connectionString, string sql, DbParameter[] parameters)
        {
            object result = null;
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);

                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        cmd.Parameters.Add(p);
                    }
                }

                result = cmd.ExecuteScalar();
                // An empty result set gives null and an SQL NULL gives DBNull.Value; both come
                // back as null, so callers need test for null only. The early return still
                // disposes the connection.
                if (result == null || result == DBNull.Value) return null;
            }
            return result;
        }

        public override object ExecuteScalar(string sql, DbParameter parameter)
        {
            object result = null;
            using (var conn = new SqlConnection(this.ConnectionString))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);

                cmd.Parameters.Add(parameter);

                result = cmd.ExecuteScalar();
                if (result == null || result == DBNull.Value) return null;
            }
            return result;
        }


        public override uint ExecuteAndReturnID(string sql, DbParameter[] parameters)
        {
            return ExecuteAndReturnID(this.ConnectionString, sql, parameters);
        }

        /// <summary>
        /// Runs the statement and SCOPE_IDENTITY in one batch, so the identity comes from this
        /// insert's scope. Returns 0 when there is no identity or the value does not fit in a uint.
        /// </summary>
        public override uint ExecuteAndReturnID(string connectionString, string sql, DbParameter[] parameters)
        {
            uint result;

            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                var cmd = new SqlCommand(sql, conn);

                if (parameters != null)
                {
                    foreach (var p in parameters)
                    {
                        cmd.Parameters.Add(p);
                    }
                }

                // A later batch is a new scope, where SCOPE_IDENTITY() would be NULL.
                cmd.CommandText = sql + ";select SCOPE_IDENTITY()";
                // ExecuteScalar returns the first column of the first row of the first result set.
                // An INSERT produces none, so the value comes from the SELECT; if the caller's
                // statement itself returns rows, that statement supplies the value instead.
                object id = cmd.ExecuteScalar();
                if (id != null)
                {
                    // SCOPE_IDENTITY arrives as a decimal: 42 prints as "42" and parses to 42,
                    // while DBNull prints as an empty string, which fails the parse and falls
                    // through to the return of 0.
                    if (uint.TryParse(id.ToString(), out result))
                    {
                        return result;
                    }
                }
            }
            return 0;
        }

        public override uint GetUInt32(DbDataReader reader, int column)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDBProvider 成员


        public override List<string> GetDatabases()
        {
            throw new NotSupportedException();
        }

        public override List<string> GetTablesInDatabase(string dbName)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IDBProvider 成员


        public override void GenEntity(string objName, string filePath, string nameSpace)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
