/*
 * Reads Talvalix weighing receipts and maintains their links to portal IDs, sending all SQL
 * through the injected database adapter on the given connection. Every statement puts the name
 * from the "DbPrincipalName" setting before its table names. The read methods share one SELECT
 * that requires order, customer, product and unit links and filters receipts by type, status and
 * unit. Store only adds a missing portal link and can also write the last export time. Failures
 * from reads and link inserts are rethrown as TalvalixException, keeping only the message.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector.Models.DisposalVerification;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gartenia.VelroNex.Core.Talvalix;

/// <summary>
/// Repository for Talvalix weighing receipts. Rows are read from Wgs, and each receipt is linked to
/// its portal ID through ExtId rows with TableName 'Wgs' and ExtBez 'ESALES.WeighingReceipt'.
/// </summary>
public class WeighingReceiptRepository : IWeighingReceiptRepository
{
    private readonly IDatabaseAdapter<IDbCommand, WeighingReceipt> databaseAdapter;
    protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
    /// <summary>
    /// This prefix goes before every table name in the SQL here and is read once from configuration
    /// in the constructor.
    /// </summary>
    protected readonly string principalCode;
    protected readonly IDbConnection connection;

    public WeighingReceiptRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, WeighingReceipt> adapter)
    {
        databaseAdapter = adapter;
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
        this.connection = connection;
    }

    public virtual List<WeighingReceipt> GetAll()
    {
        WeighingReceiptBuilder weighingReceiptBuilder = new WeighingReceiptBuilder();
        // Read logs query and row errors itself and returns whatever it collected, so the catch
        // below mainly sees errors raised while creating the command.
        string commandText = BuildDefaultSelectStatement(weighingReceiptBuilder.Fields());
        try
        {
            CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
            return databaseAdapter.Read(commandBuilder.Command, weighingReceiptBuilder);
        }
        catch (Exception ex)
        {
            // Only the message is carried over into the TalvalixException. The original exception
            // type and stack trace are dropped.
            throw new TalvalixException(ex.Message);
        }
    }

    public List<WeighingReceipt> GetAllMatching(string filter)
    {
        WeighingReceiptBuilder weighingReceiptBuilder = new WeighingReceiptBuilder();
        string commandText = BuildDefaultSelectStatement(weighingReceiptBuilder.Fields());
        // The filter is appended as raw SQL after an AND, so it must be a complete condition over
        // the joined tables. An empty filter gives the plain query, and a null one throws
        // NullReferenceException before the try.
        if (filter.Length > 0)
        {
            commandText = commandText + " AND " + filter + ";";
        }

        try
        {
            CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
            return databaseAdapter.Read(commandBuilder.Command, weighingReceiptBuilder);
        }
        catch (Exception ex)
        {
            throw new TalvalixException(ex.Message);
        }
    }

    public WeighingReceipt GetById(string id)
    {
        WeighingReceiptBuilder weighingReceiptBuilder = new WeighingReceiptBuilder();
        // The ? placeholder is bound by position, so the order of the Add calls must match the
        // order of the placeholders.
        string commandText = BuildDefaultSelectStatement(weighingReceiptBuilder.Fields()) + " AND Wgs.WgsNr = ?;";
        try
        {
            CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
            commandBuilder.AddChar("@WgsNr", id);
            // More than one matching row makes SingleOrDefault throw, and that exception comes
            // back as a TalvalixException. No match returns null.
            return databaseAdapter.Read(commandBuilder.Command, weighingReceiptBuilder).SingleOrDefault();
        }
        catch (Exception ex)
        {
            throw new TalvalixException(ex.Message);
        }
    }

    public void Store(WeighingReceipt weighingReceipt)
    {
        // Only receipts that already exist in Talvalix can be stored, because ErpId is the WgsNr
        // key.
        if (weighingReceipt.ErpId == null)
        {
            throw new NotSupportedException("Erstellen neuer Wiegescheine in Talvalix wird nicht unterstützt");
        }

        UpdateExistingWeighingReceipt(weighingReceipt);
        // This success entry is logged even when the link already existed and nothing was written.
        LogEvent logEvent = Log.From(GetType()).As(LogLevel.Debug).Concerning("Wiegescheine Talvalix")
            .Stating("Der Wiegeschein wurde in Talvalix erfolgreich aktualisiert.")
            .With("Talvalix ID", weighingReceipt.ErpId)
            .Raise();
        logEventDispatcher?.Signal(logEvent);
    }

    public void Store(WeighingReceipt weighingReceipt, DateTime setLastExportTo)
    {
        // Errors from Store propagate. Only a failure while writing the timestamp is logged and
        // swallowed, so the portal link can be saved without a new export time.
        Store(weighingReceipt);
        try
        {
            SetLastExportTimestamp(weighingReceipt, setLastExportTo);
        }
        catch (Exception ex)
        {
            LogEvent logEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Wiegescheine Talvalix")
                .Stating($"Der Exportzeitstempel konnte für den Wiegeschein mit der Wiegescheinnummer '{weighingReceipt.ErpId}' nicht in Talvalix gespeichert werden. {ex.Message}")
                .With("Talvalix ID", weighingReceipt.ErpId)
                .With("Portal ID", weighingReceipt.Id)
                .Raise();
            logEventDispatcher?.Signal(logEvent);
        }
    }

    public void Remove(WeighingReceipt weighingReceipt)
    {
        throw new NotSupportedException();
    }

    public void UnlinkExternalReference(WeighingReceipt weighingReceipt)
    {
        // Without a portal ID there is no link to delete, so TalvalixException is thrown. With
        // one, a failed delete is only logged and Id stays set.
        if (weighingReceipt.Id.HasValue)
        {
            int? portalId = weighingReceipt.Id;
            try
            {
                DeleteWeighingReceiptReference(weighingReceipt);
                // Id is cleared only after the ExtId row has been deleted.
                weighingReceipt.Id = null;
                LogEvent logEvent = Log.From(GetType()).As(LogLevel.Debug).Concerning("Auftragsdaten Talvalix")
                    .Stating("Wiegescheinreferenz in Talvalix erfolgreich gelöscht")
                    .With("Portal ID", portalId)
                    .Raise();
                logEventDispatcher?.Signal(logEvent);
            }
            catch (Exception ex)
            {
                LogEvent errorEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Auftragsdaten Talvalix")
                    .Stating($"Die Referenz des Wiegescheins mit der Portal ID '{portalId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
                    .With("Portal ID", portalId)
                    .Raise();
                logEventDispatcher?.Signal(errorEvent);
            }

            return;
        }

        throw new TalvalixException("Portal ID des Wiegescheins nicht gesetzt");
    }

    private void DeleteWeighingReceiptReference(WeighingReceipt weighingReceipt)
    {
        // This matches on TableName and the portal ID only, not on ExtBez. Delete throws when no
        // row is removed, and UnlinkExternalReference logs that.
        CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery("DELETE FROM " + principalCode + ".ExtId WHERE ExtId.TableName = 'Wgs' AND ExtId.ExtId = ?;", connection);
        commandBuilder.AddChar("@ExtId", weighingReceipt.Id.ToString());
        databaseAdapter.Delete(commandBuilder.Command);
    }

    private void UpdateExistingWeighingReceipt(WeighingReceipt weighingReceipt)
    {
        try
        {
            // A link is inserted only when none exists for this WgsNr. An existing link is left as
            // it is, even if it holds another portal ID.
            if (WeighingReceiptHasNoExternalPortalId(weighingReceipt))
            {
                InsertExternalWeighingReceiptPortalId(weighingReceipt);
            }
        }
        catch (Exception ex)
        {
            throw new TalvalixException(ex.Message);
        }
    }

    private bool WeighingReceiptHasNoExternalPortalId(WeighingReceipt weighingReceipt)
    {
        CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery("SELECT ExtId FROM " + principalCode + ".ExtId WHERE TableName = 'Wgs' AND ExtBez = 'ESALES.WeighingReceipt' AND IntId = ?;", connection);
        commandBuilder.AddChar("@IntId", weighingReceipt.ErpId);
        // Count logs a failing query and returns the rows read so far, so a failed check here can
        // report no link and lead to an insert attempt.
        return databaseAdapter.Count(commandBuilder.Command) == 0;
    }

    private void SetLastExportTimestamp(WeighingReceipt weighingReceipt, DateTime lastExport)
    {
        // The timestamp is bound first and the WgsNr second, matching the placeholders. No
        // matching row produces only a debug entry in Update.
        CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery("UPDATE " + principalCode + ".Wgs SET LastAnPortal = ? WHERE WgsNr = ?", connection);
        commandBuilder.AddDateTime("@LastAnPortal", lastExport);
        commandBuilder.AddChar("@WgsNr", weighingReceipt.ErpId);
        databaseAdapter.Update(commandBuilder.Command);
    }

    private void InsertExternalWeighingReceiptPortalId(WeighingReceipt weighingReceipt)
    {
        // Insert expects an int scalar from this command and throws TalvalixDBException when none
        // comes back. UpdateExistingWeighingReceipt turns that into a TalvalixException.
        CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build("INSERT INTO " + principalCode + ".ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('Wgs',?,?,'ESALES.WeighingReceipt');", "Id"), connection);
        commandBuilder.AddChar("@IntId", weighingReceipt.ErpId);
        commandBuilder.AddChar("@ExtId", weighingReceipt.Id.ToString());
        databaseAdapter.Insert(commandBuilder.Command);
    }

    private string BuildDefaultSelectStatement(List<string> fields)
    {
        // The inner joins drop receipts that lack an order, customer, product or unit link or a
        // Kunde row. Address, plant, plant product and the receipt's own link are left joins and
        // may be null. The WHERE keeps only the listed WgArt and Status codes and excludes the
        // units Stk and Pau. The trailing space lets callers append " AND ..." directly.
        return $"SELECT {string.Join(",", fields)} FROM {principalCode}.Wgs JOIN {principalCode}.ExtId AS OrderIds ON OrderIds.IntId = Wgs.LfsNr AND OrderIds.TableName = 'ConVg' AND OrderIds.ExtBez = 'ESALES.Order' JOIN {principalCode}.ExtId AS CustomerIds ON CustomerIds.IntId = Wgs.KndNr AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' JOIN {principalCode}.ExtId AS ProductIds ON ProductIds.IntId = Wgs.SrtNr AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product' JOIN {principalCode}.ExtId AS UnitIds ON UnitIds.IntId = Wgs.SrtEinh AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit' JOIN {principalCode}.Kunde ON Kunde.KndNr = Wgs.KndNr LEFT JOIN {principalCode}.ExtId AS AddressIds ON AddressIds.IntId = Wgs.LOrtId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Áddress' LEFT JOIN {principalCode}.Anlage ON Anlage.AnlgNr = Wgs.AnlgNr LEFT JOIN {principalCode}.AnlgSorte ON AnlgSorte.AnlgNr = Anlage.AnlgNr AND AnlgSorte.SrtNr = Wgs.SrtNr LEFT JOIN {principalCode}.ExtId ON Wgs.WgsNr = ExtId.IntId AND ExtId.TableName = 'Wgs' AND ExtId.ExtBez = 'ESALES.WeighingReceipt' WHERE Wgs.WgArt IN ('E', 'K', 'F') AND Wgs.Status IN ('F', 'I') AND Wgs.SrtEinh NOT IN ('Stk', 'Pau') ";
    }

    public List<WeighingReceipt> GetAbandonedESalesReferences()
    {
        WeighingReceiptBuilder weighingReceiptBuilder = new WeighingReceiptBuilder();
        // The query starts from ExtId so that links whose Wgs row no longer exists are returned.
        // Every other join is a LEFT JOIN so those rows are not dropped, and the Wgs and related
        // columns arrive as null for the builder.
        string query = $"SELECT {string.Join(",", weighingReceiptBuilder.Fields())} FROM {principalCode}.ExtId" + " LEFT JOIN " + principalCode + ".Wgs ON Wgs.WgsNr = ExtId.IntId AND ExtId.TableName = 'Wgs' AND ExtId.ExtBez = 'ESALES.WeighingReceipt' LEFT JOIN " + principalCode + ".ExtId AS AddressIds ON AddressIds.IntId = Wgs.LOrtId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Áddress' LEFT JOIN " + principalCode + ".ExtId AS CustomerIds ON CustomerIds.IntId = Wgs.KndNr AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' LEFT JOIN " + principalCode + ".ExtId AS ProductIds ON ProductIds.IntId = Wgs.SrtNr AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product' LEFT JOIN " + principalCode + ".ExtId AS OrderIds ON OrderIds.IntId = Wgs.LfsNr AND OrderIds.TableName = 'ConVg' AND OrderIds.ExtBez = 'ESALES.Order' LEFT JOIN " + principalCode + ".ExtId AS UnitIds ON UnitIds.IntId = Wgs.SrtEinh AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit' LEFT JOIN " + principalCode + ".Anlage ON Anlage.AnlgNr = Wgs.AnlgNr LEFT JOIN " + principalCode + ".AnlgSorte ON AnlgSorte.AnlgNr = Anlage.AnlgNr AND AnlgSorte.SrtNr = Wgs.SrtNr WHERE ExtId.ExtBez = 'ESALES.WeighingReceipt' AND ExtId.ExtId IS NOT NULL AND Wgs.WgsNr IS NULL";
        try
        {
            CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(query, connection);
            // If the builder rejects such a row, Read logs and skips it, so the returned list may
            // leave out some orphaned links.
            return databaseAdapter.Read(commandBuilder.Command, weighingReceiptBuilder);
        }
        catch (Exception ex)
        {
            throw new TalvalixException(ex.Message);
        }
    }
}
