/*
 * Small generic contracts for paged retrieval with or without a search object, counting by a key
 * and checking existence by a key; startRowIndex and maxNum select the page.
 */
namespace Alpha.DataBase
{
    public interface IPageRetrieveWithDTO<TResult, TRetrieveInfo>
    {
        TResult Retrieve(TRetrieveInfo retrieveInfo , int startRowIndex,int maxNum);
    }

    public interface IPageRetrieve<TResult>
    {
        TResult Retrieve(int startRowIndex, int maxNum);
    }

    public interface ICountByParameter<TKey>
    {
        int Count(TKey key);
    }

    public interface IExits<TResult,TKey>
    {
       TResult Exits(TKey key);
    }
}
