/*
 * Marks a class, at most once, with the name of the table it maps to and an AutoMatch flag. The
 * flag stays false unless the two-argument constructor or the property sets it.
 */
using System;

namespace Alpha.DataBase.ORM.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class TableAttribute : System.Attribute
    {
        private string _tableName;
        private bool _autoMatch;

        public string TableName
        {
            get { return _tableName; }
            set { _tableName = value; }
        }
        public bool AutoMatch
        {
            get { return _autoMatch; }
            set { _autoMatch = value; }
        }


        public TableAttribute(string tableName)
        {
            this._tableName = tableName;
        }

        public TableAttribute(string tableName, bool autoMatch)
        {
            this._tableName = tableName;
            this._autoMatch = autoMatch;
        }
    }
}
