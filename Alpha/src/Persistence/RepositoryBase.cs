/*
 * Base repository whose Provider and Logger properties ask ProviderFactory and LogManager on every
 * read rather than keeping a reference. Its virtual data methods do nothing, and GetList returns
 * null, until a subclass overrides them.
 */
using System.Collections.Generic;
using Alpha.DataBase;
using Alpha.Log;

namespace Alpha.Persistence
{
    public class RepositoryBase<T>
        where T : class
    {
        public DBProvider Provider
        {
            get
            {
                return ProviderFactory.GetProvider();
            }
        }

        public ILog Logger
        {
            get
            {
                return LogManager.GetLog();
            }
        }
        public virtual void Add(T item) {}
        public virtual void Remove(T item) { }
        public virtual List<T> GetList() { return null; }
        public virtual void CleanUp() { }
        public virtual void Update(T item) { }
    }
}
