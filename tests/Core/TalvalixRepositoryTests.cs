/*
 * Drives the ERP repositories over a live ODBC connection. Units and customers are stored with a
 * portal id, read back and unlinked. A failing read through the database adapter must log an error
 * and return no rows. Each test opens its own connection and resolves its repository and adapter
 * on it, so every read and write in a test shares that one connection.
 */
using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.WorkerService.Logging.Api;

namespace Gartenia.VelroNex.Tests.Core;

/// <summary>
/// The ERP repositories on an ODBC connection to the database stand-in (stubs/talvalix), made as
/// the jobs make it.
/// </summary>
[Collection("Service")]
public class TalvalixRepositoryTests
{
    /// <summary>
    /// The connector is resolved with the config getter as its argument, and the connection it
    /// hands out is opened here before any repository or adapter is built on it.
    /// </summary>
    private static IDbConnection OpenConnection()
    {
        var connection = ServiceResolver.ResolveRequired<Connector>(ServiceResolver.ResolveRequired<IConfigGetter>()).Connection();
        connection.Open();
        return connection;
    }

    /// <summary>
    /// The repository takes the connection and an adapter typed to Unit rows, and both are resolved
    /// on the same connection.
    /// </summary>
    private static IUnitRepository Units(IDbConnection connection) =>
        ServiceResolver.ResolveRequired<IUnitRepository>(connection, ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Unit>>(connection));

    [Fact]
    public void AUnitLinkIsInsertedReadBackAndDeleted()
    {
        using var connection = OpenConnection();
        var units = Units(connection);
        // The unit "Stk" may already carry a portal id. It is remembered and unlinked so the test
        // starts without one, and restored at the end.
        var linkedId = units.GetAll().Single(u => u.Short == "Stk").Id;
        if (linkedId != null) units.UnlinkExternalReference(new Unit { Id = linkedId });

        units.Store(new Unit { Id = 4711, Short = "Stk", AvalId = "Stk" });
        // The id passed to Store is read back on the unit with that short name, which shows the
        // link was written.
        Assert.Equal(4711, units.GetAll().Single(u => u.Short == "Stk").Id);

        units.UnlinkExternalReference(new Unit { Id = 4711 });
        Assert.Null(units.GetAll().Single(u => u.Short == "Stk").Id);
        // Puts back the earlier link, if there was one, so the row ends as it started.
        if (linkedId != null) units.Store(new Unit { Id = linkedId, Short = "Stk" });
    }

    [Fact]
    public void AStoredCustomerGetsItsLinkAndExportTime()
    {
        using var connection = OpenConnection();
        var customers = ServiceResolver.ResolveRequired<ICustomerRepository>(connection,
            ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Gartenia.ESales.ApiConnector.Models.Customer.Customer>>(connection));
        var customer = customers.GetById("10003");
        customer.Id = 4712;

        customers.Store(customer, new DateTime(2026, 1, 2, 3, 4, 5));

        // The filter is raw SQL on the ERP customer table and compares the export time as text, so
        // it finds the row only if Store wrote both the link and that timestamp.
        var stored = customers.GetAllMatching("Kunde.KndNr = '10003' AND Kunde.LastAnPortal = '2026-01-02 03:04:05'").Single();
        Assert.Equal(4712, stored.Id);
        customers.UnlinkExternalReference(stored);
        Assert.Null(customers.GetById("10003").Id);
    }

    [Fact]
    public void AFailingReadIsLoggedAndGivesNoRows()
    {
        using var connection = OpenConnection();
        var adapter = ServiceResolver.ResolveRequired<IDatabaseAdapter<IDbCommand, Unit>>(connection);

        // The table does not exist, so the command fails. The adapter must catch this, return an
        // empty result instead of throwing, and log an error whose message names the queried
        // table.
        var rows = adapter.Read(CommandBuilder.CreateWithQuery("SELECT Einh FROM nowhere.EinhDef", connection).Command, new UnitBuilder());

        Assert.Empty(rows);
        Assert.Contains(ServiceResolver.ResolveRequired<ILogEventCollector>().GetLogEventCollection(LogLevel.Error),
            e => e.Message.Contains("nowhere.EinhDef"));
    }
}
