/*
 * Generic asynchronous create, update and delete calls, plus a list call with an optional filter,
 * for one entity type.
 */
namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IApiConnector<T>
{
    Task<T> Create(T entity);
    Task<T> Update(T entity);
    Task<List<T>> GetAll(string filter = null);
    Task Delete(T entity);
}
