/*
 * Runs SQL against MySQL through MySql.Data and reads information_schema to list databases and
 * tables and to write entity classes. Shorthand overloads pass ConnectionString to the overload
 * that takes a connection string. Each query method other than the readers and the transaction
 * overloads opens its own MySqlConnection in a using block and disposes it before returning. The
 * reader overloads leave the connection open, and the returned reader owns it. GenEntity reads a
 * table's columns and turns each DATA_TYPE into a C# type through the CLRTypeMapping table that
 * the constructor fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Data.Common;
using System.Data;
using System.Data.OleDb;

namespace Alpha.DataBase
{
    /// <summary>
    /// Gets ConnectionString and ExecuteInTransaction from DBProvider. The overloads that take a
    /// connection string use only the string they are given and ignore that property.
    /// </summary>
    public class MySQLProvider : DBProvider
    {
        public MySQLProvider()
        {
            // DATA_TYPE of information_schema's columns, mapped to the full name of the CLR type
            // that GenEntity writes for it.
            CLRTypeMapping["tinyint"] = "System.SByte";
            // DATA_TYPE carries no unsigned flag, so an unsigned column gets the same signed type
            // as a signed one.
            CLRTypeMapping["smallint"] = "System.Int16";
            CLRTypeMapping["mediumint"] = "System.Int32";
            CLRTypeMapping["int"] = "System.Int32";
            CLRTypeMapping["year"] = "System.Int32";
            CLRTypeMapping["bigint"] = "System.Int64";
            CLRTypeMapping["bit"] = "System.UInt64";
            CLRTypeMapping["float"] = "System.Single";
            CLRTypeMapping["double"] = "System.Double";
            CLRTypeMapping["decimal"] = "System.Decimal";
            CLRTypeMapping["date"] = "System.DateTime";
            CLRTypeMapping["datetime"] = "System.DateTime";
            CLRTypeMapping["timestamp"] = "System.DateTime";
            CLRTypeMapping["time"] = "System.TimeSpan";
            CLRTypeMapping["char"] = "System.String";
            CLRTypeMapping["varchar"] = "System.String";
            CLRTypeMapping["tinytext"] = "System.String";
            CLRTypeMapping["text"] = "System.String";
            CLRTypeMapping["mediumtext"] = "System.String";
            CLRTypeMapping["longtext"] = "System.String";
            CLRTypeMapping["enum"] = "System.String";
            CLRTypeMapping["set"] = "System.String";
            // Binary and blob types become byte arrays, which are reference types, so GenEntity
            // never adds '?' to them.
            CLRTypeMapping["binary"] = "System.Byte[]";
            CLRTypeMapping["varbinary"] = "System.Byte[]";
            CLRTypeMapping["tinyblob"] = "System.Byte[]";
            CLRTypeMapping["blob"] = "System.Byte[]";
            CLRTypeMapping["mediumblob"] = "System.Byte[]";
            CLRTypeMapping["longblob"] = "System.Byte[]";
        }

        public override string ParameterPrefix
        {
            get { return "@"; }
        }

        /// <summary>
        /// Keyed by the lowercase DATA_TYPE text that MySQL reports. Lookups use the dictionary's
        /// default ordinal comparer, which is case-sensitive.
        /// </summary>
        Dictionary<string, string> CLRTypeMapping = new Dictionary<string, string>();
        Dictionary<string, string> DbTypeMapping = new Dictionary<string, string>();

        /// <summary>
        /// The Build methods return bare MySql.Data objects with no connection or command text, for
        /// callers that assemble commands themselves.
        /// </summary>
        public override DataAdapter BuildAdapter()
        {
            return new MySqlDataAdapter();
        }

        public override DbConnection BuildConnection(string conn)
        {
            return new MySqlConnection(conn);
        }

        public override DbCommand BuildCommand()
        {
            return new MySqlCommand();
        }

        public override DbParameter BuildParameter()
        {
            return new MySqlParameter();
        }

        public override DbParameter BuildParameter(string parameterName, object value)
        {
            return new MySqlParameter(ParameterPrefix + parameterName, value);
        }

        public override DbParameter BuildParameter(string parameterName, DbType type)
        {
            return new MySqlParameter(ParameterPrefix + parameterName, type);
        }

        public override DbDataReader ExecuteDataReader(string sql)
        {
            // CloseConnection makes closing the returned reader also close the connection that
            // this call opens.
            return ExecuteDataReader(ConnectionString, sql, CommandBehavior.CloseConnection);
        }

        public override DbDataReader ExecuteDataReader(string sql, DbParameter[] paramters)
        {
            return ExecuteDataReader(ConnectionString, sql, paramters, CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// The caller owns the returned reader and, through it, the open connection. The behavior
        /// argument decides whether closing the reader also closes the connection.
        /// </summary>
        public override DbDataReader ExecuteDataReader(string connectionString, string sql, CommandBehavior behavior)
        {
            MySqlConnection conn = new MySqlConnection(connectionString);
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            conn.Open();
            try
            {
                return cmd.ExecuteReader(behavior);
            }
            catch
            {
                // Nothing will dispose a reader, so the opened connection is closed here.
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The foreach reads paramters directly, so it must not be null. Each element must be a
        /// MySqlParameter, or the cast in the loop throws InvalidCastException.
        /// </summary>
        public override DbDataReader ExecuteDataReader(string connectionString, string sql, DbParameter[] paramters, CommandBehavior behavior)
        {
            MySqlConnection conn = new MySqlConnection(connectionString);
            MySqlCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;

            // add parameters to command
            foreach (MySqlParameter parameter in paramters)
            {
                cmd.Parameters.Add(parameter);
            }

            conn.Open();

            try
            {
                return cmd.ExecuteReader(behavior);
            }
            catch
            {
                // Nothing will dispose a reader, so the opened connection is closed here.
                conn.Dispose();
                throw;
            }
        }

        /// <summary>
        /// The ExecuteNonQuery overloads return the affected-row count that MySqlCommand reports.
        /// </summary>
        public override int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(ConnectionString, sql);
        }

        public override int ExecuteNonQuery(string sql, DbParameter[] parameters)
        {
            return ExecuteNonQuery(ConnectionString, sql, parameters);
        }

        /// <summary>
        /// The same as the array overload, but for a single parameter, and always against
        /// ConnectionString.
        /// </summary>
        public override int ExecuteNonQuery(string sql, DbParameter parameter)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // add parameters to command
                command.Parameters.Add(parameter);

                connection.Open();
                // Returning inside the using block still disposes the connection once the count
                // has been read.
                return command.ExecuteNonQuery();
            }
        }

        public override int ExecuteNonQuery(string connectionString, string sql)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// This overload has no null check, unlike ExecuteDataTable and ExecuteScalar, so
        /// parameters must be an array, which may be empty.
        /// </summary>
        public override int ExecuteNonQuery(string connectionString, string sql, DbParameter[] parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // add parameters to command
                foreach (MySqlParameter parameter in parameters)
                {
                    command.Parameters.Add(parameter);
                }

                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Pairs each statement with a null parameter array, keeping list order, and hands the
        /// pairs to the base ExecuteInTransaction.
        /// </summary>
        public override int ExecuteNonQueryByTransaction(List<string> sql)
        {
            return ExecuteInTransaction(sql.Select(statement => new KeyValuePair<string, DbParameter[]>(statement, null)));
        }

        /// <summary>
        /// The dictionary keys are the SQL texts, so a statement text can appear only once per
        /// batch. Each value holds that statement's parameters.
        /// </summary>
        public override int ExecuteNonQueryByTransaction(Dictionary<string, DbParameter[]> sqlInfo)
        {
            return ExecuteInTransaction(sqlInfo);
        }

        public override DataTable ExecuteDataTable(string sql)
        {
            return ExecuteDataTable(ConnectionString, sql, null);
        }

        public override DataTable ExecuteDataTable(string sql, DbParameter[] parameters)
        {
            return ExecuteDataTable(ConnectionString, sql, parameters);
        }

        public override DataTable ExecuteDataTable(string connectionString, string sql)
        {
            return ExecuteDataTable(connectionString, sql, null);
        }

        /// <summary>
        /// When the query matches nothing, this returns an empty DataTable rather than null.
        /// </summary>
        public override DataTable ExecuteDataTable(string connectionString, string sql, DbParameter[] parameters)
        {
            DataTable result = new DataTable();

            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                // The adapter's SelectCommand carries sql on this connection, and the parameters
                // go onto it. A null array means no parameters.
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, connection);
                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        adapter.SelectCommand.Parameters.Add(parameter);
                    }
                }
                // Fill opens the closed connection itself and closes it again afterwards, so no
                // explicit Open is needed.
                adapter.Fill(result);
            }

            return result;
        }

        public override object ExecuteScalar(string sql)
        {
            return ExecuteScalar(ConnectionString, sql, null);
        }

        public override object ExecuteScalar(string sql, DbParameter[] parameters)
        {
            return ExecuteScalar(ConnectionString, sql, parameters);
        }

        public override object ExecuteScalar(string connectionString, string sql)
        {
            return ExecuteScalar(connectionString, sql, null);
        }

        /// <summary>
        /// A NULL value and an empty result both come back as null, so callers cannot tell the two
        /// apart.
        /// </summary>
        public override object ExecuteScalar(string connectionString, string sql, DbParameter[] parameters)
        {
            object result = null;
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;

                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                }

                connection.Open();
                result = command.ExecuteScalar();
                if ((result == null) || (result == System.DBNull.Value))
                {
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// The single-parameter version, which always runs against ConnectionString.
        /// </summary>
        public override object ExecuteScalar(string sql, DbParameter parameter)
        {
            object result = null;
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.Add(parameter);

                connection.Open();
                result = command.ExecuteScalar();

                if ((result == null) || (result == System.DBNull.Value))
                {
                    return null;
                }
            }
            return result;
        }

        public override uint ExecuteAndReturnID(string sql, DbParameter[] parameters)
        {
            return ExecuteAndReturnID(ConnectionString, sql, parameters);
        }

        /// <summary>
        /// Runs the statement, then reads LAST_INSERT_ID() through the same command and connection.
        /// MySQL keeps that value per connection, so a new connection would not see this insert's
        /// ID.
        /// </summary>
        public override uint ExecuteAndReturnID(string connectionString, string sql, DbParameter[] parameters)
        {
            using (MySqlConnection connection = new MySqlConnection(connectionString))
            {
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = sql;

                if (parameters != null)
                {
                    foreach (MySqlParameter parameter in parameters)
                    {
                        command.Parameters.Add(parameter);
                    }
                }

                connection.Open();
                command.ExecuteNonQuery();

                // Only CommandText changes here. The earlier parameters stay attached, but the new
                // text does not refer to them.
                command.CommandText = "select LAST_INSERT_ID()";
                object id = command.ExecuteScalar();

                // ToString followed by TryParse narrows the value. For example, 42 gives 42u,
                // while anything above 4294967295 fails to parse and falls through to 0.
                if (id != null)
                {
                    uint rid;
                    if (uint.TryParse(id.ToString(), out rid))
                    {
                        return rid;
                    }
                }
            }
            // 0 also results when the statement inserted no auto-increment row, because
            // LAST_INSERT_ID() is still 0 on this fresh connection.
            return 0;
        }

        /// <summary>
        /// The reader must come from this provider, because the cast to MySqlDataReader throws
        /// InvalidCastException for any other reader type.
        /// </summary>
        public override uint GetUInt32(DbDataReader reader, int column)
        {
            return ((MySqlDataReader)reader).GetUInt32(column);
        }

        /// <summary>
        /// SCHEMATA is unqualified and resolves in the connection's default database, so this query
        /// runs only when ConnectionString selects information_schema. The same holds for Tables
        /// and columns below.
        /// </summary>
        public override List<string> GetDatabases()
        {
            List<string> result = new List<string>();
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                MySqlCommand command = connection.CreateCommand();
                command.CommandText = "select SCHEMA_NAME from SCHEMATA";
                MySqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
                reader.Close();
                connection.Close();
            }
            return result;
        }

        public override List<string> GetTablesInDatabase(string dbName)
        {
            List<string> result = new List<string>();
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                MySqlCommand command = connection.CreateCommand();
                // The TABLE_TYPE filter 'BASE TABLE' leaves out views. dbName is bound as a
                // parameter rather than spliced into the text.
                command.CommandText = "select TABLE_NAME from Tables where TABLE_TYPE='BASE TABLE' and TABLE_SCHEMA=@dbName";
                command.Parameters.AddWithValue("@dbName", dbName);
                MySqlDataReader reader = command.ExecuteReader();
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
                reader.Close();
                connection.Close();
            }
            return result;
        }

        /// <summary>
        /// Writes a class named objName that derives from EntityBase&lt;objName&gt; in namespace
        /// nameSpace, with one auto-property per column. The source goes to filePath and replaces
        /// any file already there.
        /// </summary>
        public override void GenEntity(string objName, string filePath, string nameSpace)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                MySqlCommand command = connection.CreateCommand();
                // objName is the table whose columns become the entity's properties.
                command.CommandText = "select IS_NULLABLE,DATA_TYPE,COLUMN_NAME from columns  where TABLE_NAME=@objName";
                command.Parameters.AddWithValue("@objName", objName);
                MySqlDataReader reader = command.ExecuteReader();
                // An unknown table, or one with no columns, returns here without writing any file.
                if (!reader.HasRows)
                {
                    reader.Close();
                    connection.Close();
                    return;
                }

                String strIsNullIdentifier = null;
                String strType = null;
                String strField = null;

                StringBuilder strCodeBuilder = new StringBuilder();

                strCodeBuilder.AppendLine("using System;");
                strCodeBuilder.AppendLine("using Alpha.DataBase.ORM;");
                strCodeBuilder.AppendLine("using MySql.Data.MySqlClient;");
                strCodeBuilder.AppendLine("namespace " + nameSpace + " {");

                // objName is used as the class name exactly as given, so the table name must also
                // be a valid C# identifier for the output to compile.
                strCodeBuilder.AppendLineWithTab("public class " + objName + " : EntityBase<" + objName + ">");
                strCodeBuilder.AppendLineWithTab("{");

                while (reader.Read())
                {
                    strIsNullIdentifier = reader.GetString(0);
                    strType = reader.GetString(1);
                    strField = reader.GetString(2);

                    // An unmapped DATA_TYPE, such as json, throws KeyNotFoundException here, and
                    // no file is written.
                    string strClrType = CLRTypeMapping[strType];
                    // Only value types get '?'. For example, a nullable int column becomes
                    // "System.Int32?", while a nullable varchar stays "System.String".
                    if (strIsNullIdentifier == "YES" && Type.GetType(strClrType).IsValueType)
                    {
                        strClrType += "?";
                    }
                    // Two tab characters place each property inside the class braces, giving lines
                    // such as "public System.Int32? Id { get; set; }".
                    strCodeBuilder.AppendLineWithNTab("public " + strClrType + " " + strField + " { get; set; }", 2);
                }
                reader.Close();
                connection.Close();
                strCodeBuilder.AppendLineWithTab("}");
                strCodeBuilder.AppendLine("}");
                // WriteAllText creates or overwrites filePath with the whole source at once, after
                // the reader and connection have been closed.
                System.IO.File.WriteAllText(filePath, strCodeBuilder.ToString());
            }

        }
    }
}
