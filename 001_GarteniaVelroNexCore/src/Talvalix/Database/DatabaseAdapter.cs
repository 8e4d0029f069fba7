/*
 * Runs Talvalix commands on one shared connection and turns their results or failures into the
 * form callers expect. A transaction opened by BeginTransaction is attached to every later command
 * until it is committed or rolled back. Insert, Update, Delete and ReadFirstResultColumn rethrow
 * failures as TalvalixDBException. Read and Count log failures through the optional dispatcher and
 * return what they collected. Read hands each row to an IResultBuilder, which builds and then
 * validates the entity.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System;
using System.Collections.Generic;
using System.Data;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

public abstract class DatabaseAdapter<TEntity> : IDatabaseAdapter<IDbCommand, TEntity>
{
    /// <summary>
    /// This is resolved as optional, and when none is registered every log event raised here is
    /// dropped.
    /// </summary>
    private readonly IEventDispatcher<LogEvent> logEventDispatcher;
    protected IDbConnection connection;
    /// <summary>
    /// This is null outside a transaction. SetTransactionToCommand copies it onto each command, so
    /// commands run without a transaction while it is null.
    /// </summary>
    protected IDbTransaction transaction;

    protected DatabaseAdapter(IDbConnection connection)
    {
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        this.connection = connection;
    }

    public void BeginTransaction()
    {
        transaction = connection.BeginTransaction();
    }

    public void RollbackTransaction()
    {
        // Any exception from Rollback is swallowed, and the method returns normally.
        try
        {
            transaction?.Rollback();
            transaction = null;
        }
        catch
        {
        }
    }

    public void CommitTransaction()
    {
        transaction?.Commit();
        transaction = null;
    }

    public int Insert(IDbCommand command)
    {
        SetTransactionToCommand(command);
        try
        {
            int noResult = -1;
            // A null scalar becomes -1 and is reported as nothing inserted. A non-int scalar fails
            // the cast and is also raised as a write error.
            int insertedId = (int)(command.ExecuteScalar() ?? noResult);
            if (insertedId == noResult)
            {
                throw new TalvalixDBException("Es wurden keine Daten eingefügt (" + command.CommandText + ")");
            }

            return insertedId;
        }
        catch (Exception ex)
        {
            // This also wraps the TalvalixDBException thrown above, so that message gets the
            // write-error prefix as well.
            throw new TalvalixDBException($"Fehler beim Schreibzugriff '{ex.Message}' ({command.CommandText})");
        }
    }

    public string ReadFirstResultColumn(IDbCommand command)
    {
        SetTransactionToCommand(command);
        try
        {
            // Returns null when the command yields no value; any other value is converted with
            // ToString.
            return command.ExecuteScalar()?.ToString();
        }
        catch (Exception ex)
        {
            throw new TalvalixDBException($"Fehler beim Lesezugriff: '{ex.Message}' ({command.CommandText})");
        }
    }

    public List<TEntity> Read(IDbCommand command, IResultBuilder<TEntity> resultBuilder)
    {
        List<TEntity> results = new List<TEntity>();
        SetTransactionToCommand(command);
        try
        {
            // Disposed when the rows are read, so it does not stay open on the shared connection.
            using IDataReader dataReader = command.ExecuteReader();
            while (dataReader.Read())
            {
                // A row that fails to build or validate is logged and skipped, so the remaining
                // rows are still returned.
                try
                {
                    TEntity item = resultBuilder.Build(dataReader);
                    resultBuilder.Validate(item);
                    results.Add(item);
                }
                catch (ResultValidationException validationException)
                {
                    LogError($"Aus der Datenbank ausgelesene Daten sind nicht valide. {validationException.Message}", validationException.Hint);
                }
                catch (Exception buildException)
                {
                    LogError("Fehler beim Auslesen von Daten aus der Datenbank. " + buildException.Message);
                }
            }
        }
        catch (Exception readException)
        {
            // Errors from executing or advancing the reader are logged, not thrown. The caller
            // gets the rows collected so far, which may be none.
            LogError($"Fehler beim Lesezugriff: '{readException.Message}' ({command.CommandText})");
        }

        return results;
    }

    public int Update(IDbCommand command)
    {
        SetTransactionToCommand(command);
        try
        {
            int affectedRows = command.ExecuteNonQuery();
            // Zero affected rows is only a debug entry here, unlike in Delete, which throws in
            // that case.
            if (affectedRows == 0)
            {
                LogEvent logEvent = Log.From(GetType()).As(LogLevel.Debug).Concerning("Talvalix Datenbank")
                    .Stating("Es wurden keine Daten aktualisiert (" + command.CommandText + ")")
                    .Raise();
                logEventDispatcher?.Signal(logEvent);
            }

            return affectedRows;
        }
        catch (Exception ex)
        {
            throw new TalvalixDBException($"Fehler beim Schreibzugriff: '{ex.Message}' ({command.CommandText})");
        }
    }

    public int Count(IDbCommand command)
    {
        SetTransactionToCommand(command);
        int rowCount = 0;
        try
        {
            using IDataReader dataReader = command.ExecuteReader();
            while (dataReader.Read())
            {
                // Counts rows by reading them all. On failure the error is logged and the count
                // reached so far is returned.
                rowCount++;
            }
        }
        catch (Exception ex)
        {
            LogError($"Fehler beim Lesezugriff: '{ex.Message}' ({command.CommandText})");
        }

        return rowCount;
    }

    public void Delete(IDbCommand command)
    {
        SetTransactionToCommand(command);
        try
        {
            if (command.ExecuteNonQuery() == 0)
            {
                throw new TalvalixDBException("Es waren keine Daten von der Löschoperation betroffen (" + command.CommandText + ")");
            }
        }
        catch (Exception ex)
        {
            throw new TalvalixDBException($"Fehler beim Löschen von Daten: '{ex.Message}' ({command.CommandText})");
        }
    }

    /// <summary>
    /// This is virtual, so subclasses may override how each command receives the transaction.
    /// </summary>
    protected virtual void SetTransactionToCommand(IDbCommand command)
    {
        command.Transaction = transaction;
    }

    private void LogError(string message, string reportHint = null)
    {
        // With a hint, the event is marked reportable with that hint; without one, it is a plain
        // error entry.
        LogEvent logEvent = ((reportHint == null) ? Log.From(GetType()).As(LogLevel.Error).Concerning("Talvalix Datenbank")
                .Stating(message)
                .Raise() : Log.From(GetType()).As(LogLevel.Error).Concerning("Talvalix Datenbank")
                .Stating(message)
                .AsReportableWith(reportHint)
                .Raise());
        logEventDispatcher?.Signal(logEvent);
    }
}
