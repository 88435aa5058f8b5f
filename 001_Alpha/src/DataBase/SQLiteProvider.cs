using System.Data.Common;

namespace Alpha.DataBase
{
    /// <summary>
    /// Declares no members of its own; everything it has comes from DBProvider.
    /// </summary>
    class SQLiteProvider : DBProvider
    {
        public SQLiteProvider()
        {
        }
    }
}
