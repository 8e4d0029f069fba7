/*
 * Reads order types from a single Talvalix InitDb setting and keeps their links to eSales portal
 * ids in the principal's ExtId table. GetAll fetches the ConVgAArtBez value for the configured
 * principal, splits it into entries of the form code,name, and builds OrderType objects; GetById
 * and GetAbandonedESalesReferences both work from that list. Store only links an existing order
 * type, inserting an ExtId row when none exists for its ERP id, while UnlinkExternalReference
 * deletes that row by portal id and clears the Id. All SQL runs on the injected connection through
 * the injected adapter, with principalCode naming the schema.
 */
using System.Data;
using System.Data.Odbc;
using System.Text;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database.Model;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Core.Talvalix;

/// <summary>
/// Repository for talvalix order types. Order types must be configured in the talvalix system configuration.
/// </summary>
public class OrderTypeRepository : IOrderTypeRepository
{
    /// <summary>
    /// May be null, in which case every ?. Signal call below skips the event and nothing is logged.
    /// </summary>
    protected readonly IEventDispatcher<LogEvent> logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();

    /// <summary>
    /// Serves both as the schema prefix in the ExtId queries and as the MandantKz filter for
    /// InitDb; it is resolved while fields initialize, so construction needs a registered
    /// IConfigGetter.
    /// </summary>
    protected readonly string principalCode = ServiceResolver.ResolveRequired<IConfigGetter>()
        .GetConfigValue<string>("DbPrincipalName");

    protected readonly IDbConnection connection;
    private readonly IDatabaseAdapter<IDbCommand, OrderType> _orderTypeAdapter;
    public OrderTypeRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, OrderType> adapter)
    {
        _orderTypeAdapter = adapter;
        this.connection = connection;
    }

    /// <summary>
    /// Queries InitDb on every call with no caching, so GetById and GetAbandonedESalesReferences
    /// each hit the database too. Malformed entries are skipped with a warning, but a failed query
    /// is rethrown as TalvalixException.
    /// </summary>
    public virtual List<OrderType> GetAll()
    {
        try
        {
            var systemConfigAuftragsArten =
                ReadSystemConfigValue("ConVgAArtBez");

            return BuildOrderTypeListFromSystemConfig(systemConfigAuftragsArten);
        }
        catch (Exception e)
        {
            // Only the message is carried over; the original exception and its stack trace are not
            // passed to TalvalixException.
            throw new TalvalixException(e.Message);
        }
    }

    public List<OrderType> GetAllMatching(string filter)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Matches the Talvalix code in ErpId, not the portal Id, and returns null when nothing
    /// matches; for example, the entry "A1,Standard" yields ErpId "A1", so GetById("A1") finds it.
    /// </summary>
    public OrderType? GetById(string id)
    {
        return GetAll().Find(o => o.ErpId.Equals(id));
    }

    public void Remove(OrderType orderType)
    {
        throw new NotSupportedException();
    }


    /// <summary>
    /// A failed delete is logged as an error and not rethrown, so the only visible sign of success
    /// is the cleared Id; a missing Id, by contrast, throws.
    /// </summary>
    public void UnlinkExternalReference(OrderType orderType)
    {
        // We delete the external reference in an request to the Talvalix ODBC driver
        // So we can send the portal internal identification to Talvalix to find the corresponding external reference
        // Talvalix does not check which external reference table the portalId comes from so the position of the portalId is unambiguous

        if (orderType.Id != null)
        {
            var unlinkedPortalId = orderType.Id;
            try
            {
                DeleteOrderTypeReference(orderType);

                // Cleared only after the delete returned, so the Id is kept when the delete fails.
                orderType.Id = null;

                var successEvent = Log.From(GetType())
                    .As(LogLevel.Info)
                    .Concerning("Stammdaten Talvalix")
                    .Stating("Auftragsartreferenz in Talvalix erfolgreich gelöscht")
                    .With("Portal ID", unlinkedPortalId)
                    .Raise();

                logEventDispatcher?.Signal(successEvent);
            }
            catch (Exception e)
            {
                var errorEvent = Log.From(GetType())
                    .As(LogLevel.Error)
                    .Concerning("Stammdaten Talvalix")
                    .Stating($"Die Referenz für die Auftragsart mit der Portal ID '{unlinkedPortalId}' konnte nicht in Talvalix gelöscht werden. {e.Message}")
                    .With("Portal ID", unlinkedPortalId)
                    .Raise();

                logEventDispatcher?.Signal(errorEvent);
            }
        }
        else
        {
            throw new TalvalixException("Portal ID der Auftragsart nicht gesetzt");
        }
    }

    /// <summary>
    /// Only links an existing order type to its portal id; nothing else about the order type is
    /// written, and the info event is logged even when a link already existed.
    /// </summary>
    public void Store(OrderType orderType)
    {
        if(orderType.ErpId == null)
        {
            throw new NotSupportedException("Erstellen neuer Auftragsarten in Talvalix aktuell nicht unterstützt");
        }
        UpdateExistingOrderType(orderType);
        var successEvent = Log.From(GetType())
            .As(LogLevel.Info)
            .Concerning("Auftragsarten Talvalix")
            .Stating("Auftragsart wurde aktualisiert")
            .With("Talvalix OrderType", orderType.ErpId)
            .Raise();

        logEventDispatcher?.Signal(successEvent);
    }

    public void Store(OrderType orderType, DateTime setLastExportTo)
    {
        throw new NotSupportedException("Speichern von Exportzeitstempeln an Auftragsarten wird in Talvalix aktuell nicht unterstützt");
    }

    private void DeleteOrderTypeReference(OrderType orderType)
    {
        var commandBuilder = CommandBuilder.CreateWithQuery(
            $"DELETE FROM {principalCode}.ExtId WHERE ExtId.ExtBez = 'ESALES.OrderType' AND ExtId.ExtId = '{orderType.Id}'",
            connection);

        _orderTypeAdapter.Delete(commandBuilder.Command);
    }

    /// <summary>
    /// Reads the value stored under configName for the current principal. The ? placeholders are
    /// positional, so the AddChar calls must stay in this order. A missing row becomes an empty
    /// string, which GetAll turns into an empty list.
    /// </summary>
    private string ReadSystemConfigValue(string configName)
    {
        var commandBuilder = CommandBuilder.CreateWithQuery(
            "SELECT InitVal" +
            " FROM M00.InitDb" +
            " WHERE MandantKz = ? " +
            "AND InitKz = ?",
            connection);
        commandBuilder.AddChar("@MandantKz", principalCode);
        commandBuilder.AddChar("@InitKz", configName);

        return _orderTypeAdapter.ReadFirstResultColumn(commandBuilder.Command) ?? "";
    }

    /// <summary>
    /// Splits on semicolons and skips empty pieces, so a trailing separator is harmless. For
    /// example, "A1,Standard;B2,Express;" yields two order types, while a piece like "C3" without a
    /// name is logged as a warning and left out.
    /// </summary>
    private List<OrderType> BuildOrderTypeListFromSystemConfig(string orderTypeSystemConfig)
    {
        var orderTypeList = new List<OrderType>();
        var orderTypeStrings = orderTypeSystemConfig.Split(";");

        foreach (var orderTypeString in orderTypeStrings)
        {
            if (orderTypeString != "")
            {
                try
                {
                    AddOrderTypeFromSingleConfigValue(orderTypeList, orderTypeString);
                }
                catch (Exception e)
                {
                    var warningEvent = Log.From(GetType())
                        .As(LogLevel.Warn)
                        .Concerning("Auftragsarten Talvalix")
                        .Stating("Die Definition der Auftragsart '" + orderTypeString + "' aus der InitDb-Konfiguration konnte nicht verarbeitet werden. " + e.Message)
                        .With("Talvalix Code", orderTypeString)
                        .Raise();

                    logEventDispatcher?.Signal(warningEvent);
                }
            }
        }

        return orderTypeList;
    }

    private static void AddOrderTypeFromSingleConfigValue(List<OrderType> orderTypes, string code)
    {
        // Exactly one comma is required, so a name that itself contains a comma is rejected; the
        // eSales code is derived from the Talvalix code part.
        var orderTypeParts = code.Split(",");
        if (orderTypeParts.Length != 2)
        {
            throw new TalvalixException("Ungültiges Format der Auftragsart");
        }
        orderTypes.Add(new OrderType
        {
            ErpId = orderTypeParts[0],
            Code = TalvalixOrderType.ToESalesOrderTypeCode(orderTypeParts[0]),
            Name = orderTypeParts[1],
        });
    }

    /// <summary>
    /// Only inserts a missing link; an existing ExtId row for this ERP id is left as it is, even if
    /// it holds a different portal id.
    /// </summary>
    private void UpdateExistingOrderType(OrderType orderType)
    {
        try
        {
            if (OrderTypeHasNoExternalPortalId(orderType))
            {
                InsertExternalOrderTypePortalId(orderType);
            }
        }
        catch (Exception e)
        {
            throw new TalvalixException(e.Message);
        }
    }

    /// <summary>
    /// Counts ExtId rows for this ERP id under the order type table name and ExtBez; zero means no
    /// portal id is linked yet.
    /// </summary>
    private bool OrderTypeHasNoExternalPortalId(OrderType orderType)
    {
        var checkForExistingPortalIdCommandBuilder =
            CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.ExtId " +
                                          "WHERE TableName = 'InitDb.ConVgAArtBez' AND ExtBez = 'ESALES.OrderType' AND IntId = ?;",
                                         connection);
        checkForExistingPortalIdCommandBuilder.AddChar("@IntId", orderType.ErpId);

        return _orderTypeAdapter.Count(checkForExistingPortalIdCommandBuilder.Command) == 0;
    }

    /// <summary>
    /// The ? placeholders bind positionally, IntId with the ERP id first and then ExtId with the
    /// portal Id as text.
    /// </summary>
    private void InsertExternalOrderTypePortalId(OrderType orderType)
    {
        var commandBuilder = CommandBuilder.CreateWithQuery(
            ReturningInsertStatementBuilder.Build(
                $"INSERT INTO {principalCode}.ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('InitDb.ConVgAArtBez',?,?,'ESALES.OrderType')",
                "Id"),
           connection);
        commandBuilder.AddVarChar("@IntId", orderType.ErpId);
        commandBuilder.AddVarChar("@ExtId", orderType.Id.ToString());

        _orderTypeAdapter.Insert(commandBuilder.Command);
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "DataReader.GetInt32 and DataReader.GetString are extension methods and therefore not mockable")]
    public List<OrderType> GetAbandonedESalesReferences()
    {
        var abandonedReferences = new List<OrderType>();
        // Each ERP id is quoted as an SQL literal with single quotes doubled. For example, O'K
        // becomes 'O''K'. If there are no order types, the NOT IN condition is left out, so every
        // reference is abandoned.
        var idList = GetAll().Select(o => "'" + o.ErpId?.Replace("'", "''") + "'").ToList();
        var ids = String.Join(",", idList);
        var notInIds = idList.Count > 0 ? $" AND IntId NOT IN ({ids})" : "";

        var commandBuilder =
            CommandBuilder.CreateWithQuery($"SELECT IntId, ExtId FROM {principalCode}.ExtId " +
                                           $"WHERE TableName = 'InitDb.ConVgAArtBez' AND ExtBez = 'ESALES.OrderType'{notInIds};", connection);

        // Its rows are mapped by hand instead of through the adapter.
        using var reader = commandBuilder.Command.ExecuteReader();

        while (reader.Read())
        {
            abandonedReferences.Add(new OrderType
            {
                Id = reader.GetInt32("ExtId"),
                ErpId = reader.GetString("IntId")
            });
        }

        return abandonedReferences;
    }
}
