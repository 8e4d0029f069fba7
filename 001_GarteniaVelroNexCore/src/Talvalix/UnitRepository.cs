/*
 * Reads stock units from the principal's EinhDef table, joined to their ESALES.Unit links in
 * ExtId, and maintains those links. GetAll builds its column list from UnitBuilder and lets the
 * adapter map rows through the same builder; GetAbandonedESalesReferences compares that list
 * against ExtId. Store keys on the short code: it inserts an ExtId link when none exists and fills
 * AvalID only where it is still null, while UnlinkExternalReference deletes the link by portal id
 * and clears the Id. Lookup by id, filtering and removal throw NotSupportedException.
 */
using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Core.Talvalix;

/// <summary>
/// Repository for talvalix stock units (Einheiten)
/// </summary>
public class UnitRepository : IUnitRepository
{
    /// <summary>
    /// May be null, in which case the ?. Signal calls drop every log event.
    /// </summary>
    protected readonly IEventDispatcher<LogEvent> logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();

    /// <summary>
    /// Used as schema prefix for EinhDef and ExtId; resolved while fields initialize, so
    /// construction needs a registered IConfigGetter.
    /// </summary>
    protected readonly string principalCode = ServiceResolver.ResolveRequired<IConfigGetter>()
        .GetConfigValue<string>("DbPrincipalName");

    protected readonly IDbConnection connection;
    private readonly IDatabaseAdapter<IDbCommand, Unit> _unitAdapter;
    public UnitRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Unit> adapter)
    {
        _unitAdapter = adapter;
        this.connection = connection;
    }
    /// <summary>
    /// The LEFT JOIN keeps units without a portal link, whose ExtId columns are then null; one
    /// UnitBuilder supplies both the select list and the row mapping, so the two stay in step.
    /// Failures are rethrown with only their message.
    /// </summary>
    public virtual List<Unit> GetAll()
    {
        var unitBuilder = new UnitBuilder();
        var query = string.Format("SELECT {0} FROM {1}.EinhDef LEFT JOIN {1}.ExtId AS UnitIds ON EinhDef.Einh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'", string.Join(",", unitBuilder.Fields()), principalCode);
        try
        {
            var commandBuilder = CommandBuilder.CreateWithQuery(query, connection);

            return _unitAdapter.Read(commandBuilder.Command, unitBuilder);
        }
        catch (Exception e)
        {
            throw new TalvalixException(e.Message);
        }
    }

    public List<Unit> GetAllMatching(string filter)
    {
        throw new NotSupportedException();
    }

    public Unit? GetById(string id)
    {
        throw new NotSupportedException();
    }

    public void Remove(Unit unit)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// A failed delete is logged as an error, not thrown, and Id is cleared only after success; a
    /// unit without Id throws.
    /// </summary>
    public void UnlinkExternalReference(Unit unit)
    {
        // We delete the external reference in an request to the Talvalix ODBC driver
        // So we can send the portal internal identification to Talvalix to find the corresponding external reference
        // Talvalix does not check which external reference table the portalId comes from so the position of the portalId is unambiguous

        if (unit.Id != null)
        {
            var unlinkedPortalId = unit.Id;
            try
            {
                DeleteUnitReference(unit);

                unit.Id = null;

                var successEvent = Log.From(GetType())
                    .As(LogLevel.Info)
                    .Concerning("Stammdaten Talvalix")
                    .Stating("Einheitenreferenz in Talvalix erfolgreich gelöscht")
                    .With("Portal ID", unlinkedPortalId)
                    .Raise();

                logEventDispatcher?.Signal(successEvent);
            }
            catch (Exception e)
            {
                var errorEvent = Log.From(GetType())
                    .As(LogLevel.Error)
                    .Concerning("Stammdaten Talvalix")
                    .Stating($"Die Referenz für die Einheit mit der Portal ID '{unlinkedPortalId}' konnte nicht in Talvalix gelöscht werden. {e.Message}")
                    .With("Portal ID", unlinkedPortalId)
                    .Raise();

                logEventDispatcher?.Signal(errorEvent);
            }
        }
        else
        {
            throw new TalvalixException("Portal ID der Einheit nicht gesetzt");
        }
    }

    /// <summary>
    /// Requires the short code, which is the EinhDef key Einh; a null or empty Short throws before
    /// any database work.
    /// </summary>
    public void Store(Unit unit)
    {
        if (!string.IsNullOrEmpty(unit.Short))
        {
            UpdateExistingUnit(unit);
            var successEvent = Log.From(GetType())
                .As(LogLevel.Info)
                .Concerning("Einheiten Talvalix")
                .Stating("Einheit wurde aktualisiert")
                .With("Talvalix Unit", unit.Short)
                .Raise();

            logEventDispatcher?.Signal(successEvent);
        }
        else
        {
            throw new NotSupportedException("Einheiten können nur anhand der Kurzbezeichnung aktualisiert werden");
        }
    }

    public void Store(Unit unit, DateTime setLastExportTo)
    {
        throw new NotSupportedException("Speichern von Exportzeitstempeln an Einheiten wird in Talvalix aktuell nicht unterstützt");
    }

    private void DeleteUnitReference(Unit unit)
    {
        var commandBuilder = CommandBuilder.CreateWithQuery(
            $"DELETE FROM {principalCode}.ExtId WHERE ExtId.ExtBez = 'ESALES.Unit' AND ExtId.ExtId = '{unit.Id}'",
            connection);

        _unitAdapter.Delete(commandBuilder.Command);
    }

    /// <summary>
    /// The link is checked and inserted before AvalID is updated; a failure in either step surfaces
    /// as TalvalixException carrying only the message.
    /// </summary>
    private void UpdateExistingUnit(Unit unit)
    {
        try
        {
            if (UnitHasNoExternalPortalId(unit))
            {
                InsertExternalUnitPortalId(unit);
            }

            UpdateEmptyAvalId(unit);
        }
        catch (Exception e)
        {
            throw new TalvalixException(e.Message);
        }
    }

    /// <summary>
    /// Writes only when the unit carries an AvalId and the stored AvalID is still NULL, so an
    /// existing value is never overwritten; parameters bind positionally, AvalID then Einh.
    /// </summary>
    private void UpdateEmptyAvalId(Unit unit)
    {
        if (!string.IsNullOrEmpty(unit.AvalId))
        {
            var commandBuilder =
                CommandBuilder.CreateWithQuery($"UPDATE {principalCode}.EinhDef SET EinhDef.AvalID = ? WHERE EinhDef.Einh = ? AND EinhDef.AvalID IS NULL",
                    connection);
            commandBuilder.AddChar("@AvalID", unit.AvalId);
            commandBuilder.AddChar("@Einh", unit.Short);

            _unitAdapter.Update(commandBuilder.Command);
        }
    }

    /// <summary>
    /// Zero ExtId rows for this short code under EinhDef and ESALES.Unit means the unit has no
    /// portal link yet.
    /// </summary>
    private bool UnitHasNoExternalPortalId(Unit unit)
    {
        var checkForExistingPortalIdCommandBuilder =
            CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.ExtId WHERE TableName = 'EinhDef' AND ExtBez = 'ESALES.Unit' AND IntId = ?;",
                connection);
        checkForExistingPortalIdCommandBuilder.AddChar("@IntId", unit.Short);

        return _unitAdapter.Count(checkForExistingPortalIdCommandBuilder.Command) == 0;
    }

    /// <summary>
    /// IntId gets the short code and ExtId the portal Id as text, bound in that positional order.
    /// </summary>
    private void InsertExternalUnitPortalId(Unit unit)
    {
        var commandBuilder = CommandBuilder.CreateWithQuery(
            ReturningInsertStatementBuilder.Build(
                $"INSERT INTO {principalCode}.ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('EinhDef',?,?,'ESALES.Unit')",
                "Id"),
            connection);
        commandBuilder.AddVarChar("@IntId", unit.Short);
        commandBuilder.AddVarChar("@ExtId", unit.Id.ToString());

        _unitAdapter.Insert(commandBuilder.Command);
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "DataReader.GetInt32 and DataReader.GetString are extension methods and therefore not mockable")]
    public List<Unit> GetAbandonedESalesReferences()
    {
        var abandonedReferences = new List<Unit>();
        // Each short code is quoted as an SQL literal with quotes doubled. An empty unit list
        // leaves the NOT IN condition out, so every reference is abandoned.
        var idList = GetAll().Select(u => "'" + u.Short?.Replace("'", "''") + "'").ToList();
        var ids = String.Join(",", idList);
        var notInIds = idList.Count > 0 ? $" AND IntId NOT IN ({ids})" : "";

        var commandBuilder =
            CommandBuilder.CreateWithQuery($"SELECT IntId, ExtId FROM {principalCode}.ExtId " +
                                           $"WHERE TableName = 'EinhDef' AND ExtBez = 'ESALES.Unit'{notInIds};", connection);
        // The rows hold only IntId and ExtId, so they are mapped by hand.
        using var reader = commandBuilder.Command.ExecuteReader();

        while (reader.Read())
        {
            abandonedReferences.Add(new Unit
            {
                Id = reader.GetInt32("ExtId"),
                Short = reader.GetString("IntId")
            });
        }

        return abandonedReferences;
    }
}
