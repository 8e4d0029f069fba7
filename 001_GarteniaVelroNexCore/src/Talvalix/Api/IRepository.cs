/*
 * Per-entity storage: listing, filtered listing, lookup by string id, storing (optionally with a
 * last-export time), removal and reference unlinking.
 */
namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface IRepository<T>
{
    List<T> GetAll();
    List<T> GetAllMatching(string filter);

    List<T> GetAbandonedESalesReferences();
    T GetById(string id);
    void Store(T entity);
    void Store(T entity, DateTime setLastExportTo);
    void Remove(T entity);
    void UnlinkExternalReference(T entity);
}
