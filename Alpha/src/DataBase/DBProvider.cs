/*
 * Defines the operations a database provider supplies: building connections, commands, parameters
 * and adapters, and running readers, non-queries, scalars, table fills and identity-returning
 * inserts. It also holds the connection string these operations share. Each operation is abstract,
 * so a subclass decides how it reaches the database. The one concrete helper,
 * ExecuteInTransaction, touches the database only through the subclass's BuildConnection and the
 * ConnectionString property, so it runs the same way for any provider that implements them.
 * ParameterPrefix defaults to "?" and a subclass overrides it to match its own parameter syntax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Alpha.DataBase
{
    public abstract class DBProvider
    {
        /// <summary>
        /// Backing field of ConnectionString; it is null until a caller sets it, and nothing here
        /// checks it.
        /// </summary>
        private string connstring;

        public abstract DataAdapter BuildAdapter();

        public abstract DbConnection BuildConnection(string conn);

        public abstract DbCommand BuildCommand();

        public abstract DbParameter BuildParameter();

        public abstract DbParameter BuildParameter(string parameterName, object value);

        public abstract DbParameter BuildParameter(string parameterName, DbType type);

        public abstract DbDataReader ExecuteDataReader(string sql);

        public abstract DbDataReader ExecuteDataReader(string sql, DbParameter[] paramters);

        public abstract DbDataReader ExecuteDataReader(string connectionString,string sql, CommandBehavior behavior);

        public abstract DbDataReader ExecuteDataReader(string connectionString, string sql, DbParameter[] paramters, CommandBehavior behavior);

        public abstract int ExecuteNonQuery(string sql);

        public abstract int ExecuteNonQuery(string sql, DbParameter[] parameters);

        public abstract int ExecuteNonQuery(string sql, DbParameter parameter);

        public abstract int ExecuteNonQuery(string connectionString, string sql);

        public abstract int ExecuteNonQuery(string connectionString,string sql, DbParameter[] parameters);

        public abstract uint ExecuteAndReturnID(string sql, DbParameter[] parameters);

        public abstract uint ExecuteAndReturnID(string connectionString, string sql, DbParameter[] parameters);

        public abstract int ExecuteNonQueryByTransaction(List<string> sql);

        public abstract int ExecuteNonQueryByTransaction(Dictionary<string, DbParameter[]> sqlInfo);

        public abstract DataTable ExecuteDataTable(string sql);

        public abstract DataTable ExecuteDataTable(string sql, DbParameter[] parameters);

        public abstract DataTable ExecuteDataTable(string connectionString, string sql);

        public abstract DataTable ExecuteDataTable(string connectionString, string sql, DbParameter[] parameters);

        public abstract object ExecuteScalar(string sql);

        public abstract object ExecuteScalar(string sql, DbParameter[] parameters);

        public abstract object ExecuteScalar(string sql, DbParameter parameter);

        public abstract object ExecuteScalar(string connectionString, string sql);

        public abstract object ExecuteScalar(string connectionString, string sql, DbParameter[] parameters);

        public abstract UInt32 GetUInt32(DbDataReader reader, int column);

        public abstract List<string> GetDatabases();

        public abstract List<string> GetTablesInDatabase(string dbName);

        public abstract void GenEntity(string objName,string filePath,string nameSpace);

        /// <summary>
        /// Runs every statement, with its parameters if it has any, on one connection inside one
        /// transaction and returns the total of rows affected. When one fails, the transaction is
        /// rolled back so that none stays, and the exception goes on to the caller.
        /// </summary>
        protected int ExecuteInTransaction(IEnumerable<KeyValuePair<string, DbParameter[]>> statements)
        {
            int result = 0;
            // Each call opens its own connection, so the transaction covers only the statements
            // passed in this call; the using block closes the connection after a commit or a
            // rethrow.
            using (DbConnection connection = BuildConnection(ConnectionString))
            {
                connection.Open();
                DbTransaction transaction = connection.BeginTransaction();
                try
                {
                    foreach (KeyValuePair<string, DbParameter[]> statement in statements)
                    {
                        // The command must carry the transaction: providers such as SqlClient
                        // refuse to run a command on a connection with a pending local transaction
                        // unless its Transaction is set.
                        DbCommand command = connection.CreateCommand();
                        command.Transaction = transaction;
                        command.CommandText = statement.Key;
                        // A null array stands for a statement without parameters; a Dictionary
                        // passes straight in as the statements, with each SQL text as a unique
                        // key.
                        if (statement.Value != null)
                        {
                            command.Parameters.AddRange(statement.Value);
                        }
                        // Counts add up across statements, e.g. an update of 2 rows followed by a
                        // delete of 3 returns 5.
                        result += command.ExecuteNonQuery();
                    }
                    // Reached only after every statement has run; an exception thrown by Commit
                    // itself is also caught below.
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Read by ExecuteInTransaction and by the subclass overloads that take no connection
        /// string.
        /// </summary>
        public string ConnectionString
        {
            get { return connstring; }
            set { connstring = value; }
        }

        /// <summary>
        /// Subclasses prepend this to bare parameter names in BuildParameter.
        /// </summary>
        public virtual string ParameterPrefix
        {
            get { return "?"; }
        }
    }
}
