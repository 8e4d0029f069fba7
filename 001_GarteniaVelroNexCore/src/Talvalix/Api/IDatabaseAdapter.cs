/*
 * Generic database access over an IDbCommand type: explicit transaction begin, commit and
 * rollback, insert, update and count calls that return ints, delete, a single-column read, and
 * reads turned into entities by an IResultBuilder.
 */
using System.Data;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface IDatabaseAdapter<TDBCommand, TEntity> where TDBCommand : IDbCommand
{
    public void BeginTransaction();
    public void RollbackTransaction();
    public void CommitTransaction();
    int Insert(TDBCommand command);
    List<TEntity> Read(TDBCommand command, IResultBuilder<TEntity> resultBuilder);
    string ReadFirstResultColumn(TDBCommand command);
    int Update(TDBCommand command);
    int Count(TDBCommand command);
    void Delete(TDBCommand command);
}
