/*
 * Attribute that maps one property to a database column: the constructor sets the column name,
 * while PrimaryKey, Identity and ColumnType are optional named arguments. AllowMultiple is false,
 * so a property carries at most one mapping. When ColumnType is not set it holds default(DbType),
 * which is DbType.AnsiString, and the two flags stay false.
 */
using System;
using System.Data;

namespace Alpha.DataBase.ORM.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ColumnAttribute:Attribute
    {
        bool _primaryKey;
        bool _identity;
        string _columnName;
        DbType _columnType;

        public bool PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        public DbType ColumnType
        {
            get { return _columnType; }
            set { _columnType = value; }
        }

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public bool Identity
        {
            get { return _identity; }
            set { _identity = value; }
        }

        public ColumnAttribute(string columnName)
        {
            _columnName = columnName;
        }
    }
}
