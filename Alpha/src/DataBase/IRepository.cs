/*
 * Generic data-access contracts: IRepository adds listing, adding and deleting on top of IUpdate,
 * whose Update takes and returns the same type; the others retrieve by a condition, update from a
 * different input type, or count all rows.
 */
using System.Collections.Generic;

namespace Alpha.DataBase
{
    public interface IRepository<T>:IUpdate<T>
    {
        IEnumerable<T> GetAll();
        void Delete(T item);
        T Add(T item);
    }
    public interface IRetrieve<TResult, TCondition>
    {
        TResult Retrieve(TCondition condition);
    }

    public interface IUpdate<TResult>
    {
        TResult Update(TResult updateEntity);
    }

    public interface IUpdateWithDTO<TResult, TEntity>
    {
        TResult Update(TEntity updateEntity);
    }

    public interface ITotalCounter
    {
        int Counter();
    }
}
