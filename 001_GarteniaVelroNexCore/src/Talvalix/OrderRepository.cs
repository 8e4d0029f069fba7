/*
 * Reads delivery-note orders (ConVg rows) along with their customer, location, address, container,
 * product, unit and portal link data. It writes ESALES.Order link rows to ExtId and the last
 * export time to ConVg. All reads share one SELECT, built by BuildDefaultSelectStatement from the
 * OrderBuilder fields plus three correlated subqueries; each read then adds its own WHERE and
 * passes the command and builder to the injected adapter. Store only works for orders that already
 * exist in Talvalix: it inserts a missing portal link, and the timestamp overload then writes
 * LastAnPortal. Read and update errors surface as TalvalixException, while errors while unlinking
 * or writing the timestamp are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Odbc = Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using ResultValidator = Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.Core.Talvalix
{
    /// <summary>
    /// Talvalix implementation of an IOrderRepository.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Runs every command built here, mapping rows through an OrderBuilder on Read and serving
        /// the link, delete and timestamp writes.
        /// </summary>
        private readonly IDatabaseAdapter<IDbCommand, Order> dbAdapter;
        /// <summary>
        /// Resolved optionally, and every Signal call uses ?. so that without a dispatcher the log
        /// events are simply not sent.
        /// </summary>
        protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
        /// <summary>
        /// Schema name put in front of every table in the SQL, including the correlated subqueries.
        /// </summary>
        protected readonly string principalCode;
        protected readonly IDbConnection connection;

        /// <summary>
        /// The config value is read here once, so a change to DbPrincipalName only affects
        /// repositories created afterwards.
        /// </summary>
        public OrderRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Order> adapter)
        {
            dbAdapter = adapter;
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
            this.connection = connection;
        }

        /// <summary>
        /// Retrieves all orders of portal customers from the persistence layer.
        /// </summary>
        public virtual List<Order> GetAll()
        {
            OrderBuilder builder = new OrderBuilder();
            builder.SetResultValidator(new ResultValidator.OrderValidator());
            // Limits the shared query to customers flagged PortalJN = 'J'. GetAllMatching applies
            // no such limit.
            var sql = BuildDefaultSelectStatement(builder.Fields()) + " WHERE Kunde.PortalJN = 'J'";

            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);

                return dbAdapter.Read(commandBuilder.Command, builder);
            }
            catch (Exception ex)
            {
                // Only the message is kept in the TalvalixException, and the original exception
                // type and stack trace are lost.
                throw new TalvalixException(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves all orders matching the provided SQL filter from the persistence layer.
        /// </summary>
        public List<Order> GetAllMatching(string filter)
        {
            OrderBuilder builder = new OrderBuilder();
            builder.SetResultValidator(new ResultValidator.OrderValidator());
            var sql = BuildDefaultSelectStatement(builder.Fields());

            // An empty filter leaves out the WHERE clause and returns every order of every
            // customer. Otherwise the text is added as raw SQL, so it must be a valid condition
            // over the joined tables and their aliases. A null filter fails here, before the try,
            // so it is not wrapped.
            if (filter.Length > 0)
            {
                sql += " WHERE " + filter;
            }

            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);

                return dbAdapter.Read(commandBuilder.Command, builder);
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves all orders from the persistence layer which either match the provided primary SQL filter or the provided secondary SQL filter.
        /// </summary>
        public List<Order> GetAllMatchingWithCombinedResults(string primaryQueryFilterString, string combineWithQueryFilterString)
        {
            OrderBuilder builder = new OrderBuilder();
            builder.SetResultValidator(new ResultValidator.OrderValidator());
            // Both filters must be non-empty, because an empty one leaves a bare WHERE that makes
            // the query fail with a TalvalixException.
            var primaryQuerySql = BuildDefaultSelectStatement(builder.Fields()) + " WHERE " + primaryQueryFilterString;
            // UNION also removes duplicate rows, so an order matching both filters comes back
            // once, as long as its two rows are identical.
            var combineWithQuerySql = BuildDefaultSelectStatement(builder.Fields()) + " WHERE " + combineWithQueryFilterString;

            // The "UNION" clause is needed to make the two selects work in a single query.
            var combinedSql = primaryQuerySql + " UNION " + combineWithQuerySql + ";";

            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(combinedSql, connection);

                return dbAdapter.Read(commandBuilder.Command, builder);
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        /// <summary>
        /// Retrieves an order identified by the provided Talvalix delivery note number from the persistence layer.
        /// </summary>
        public Order GetById(string id)
        {
            OrderBuilder builder = new OrderBuilder();
            builder.SetResultValidator(new ResultValidator.OrderValidator());

            // LfsNr is the delivery note number that serves as the order's ErpId. A null id is
            // bound as an empty string, which matches nothing and returns null.
            var sql = BuildDefaultSelectStatement(builder.Fields()) + " WHERE ConVg.LfsNr = ?";

            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);
                commandBuilder.AddChar("@LfsNr", id ?? string.Empty);

                var results = dbAdapter.Read(commandBuilder.Command, builder);
                // When an order has more than one row with the same LfsNr, SingleOrDefault throws,
                // and that error becomes a TalvalixException.
                return results.SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        /// <summary>
        /// Removing orders is not supported.
        /// </summary>
        public void Remove(Order order)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unlinks the provided order from talvalix by setting the id of the provided order to null and removing the respective external reference. The order will not be removed from talvalix.
        /// </summary>
        public void UnlinkExternalReference(Order order)
        {
            // The portal id is saved first because order.Id is cleared after the delete, and both
            // log events use it.
            var orderId = order.Id;
            if (orderId == null)
            {
                throw new TalvalixException("Portal ID des Auftrags nicht gesetzt");
            }

            try
            {
                // Id is set to null only after the delete returned. A failed delete leaves Id
                // unchanged and is logged as ERROR without being rethrown.
                DeleteOrderReference(order);
                order.Id = null;

                var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Auftragsdaten Talvalix")
                .Stating($"Auftragsreferenz in Talvalix erfolgreich gelöscht")
                .With("Portal ID", orderId)
                .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
            catch (Exception ex)
            {
                var logEvent = Log.From(GetType())
                .As(LogLevel.ERROR)
                .Concerning("Auftragsdaten Talvalix")
                .Stating($"Die Referenz für den Auftrag mit der Portal ID '{orderId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
                .With("Portal ID", orderId)
                .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
        }

        /// <summary>
        /// Stores the information of the provided order into the persistence layer.
        /// </summary>
        public void Store(Order order)
        {
            // Orders without a delivery note number are refused before any database access.
            if (order.ErpId == null)
            {
                throw new NotSupportedException("Inserting new orders using OrderRepository is not supported. Use OrderRequestRepository instead");
            }

            // Only the portal link is written here; no other order field is changed in Talvalix.
            UpdateExistingOrder(order);

            var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Auftragsdaten Talvalix")
                .Stating($"Der Auftrag wurde in Talvalix erfolgreich aktualisiert.")
                .With("Talvalix ID", order.ErpId)
                .Raise();

            logEventDispatcher?.Signal(logEvent);
        }

        /// <summary>
        /// Stores the information of the provided order and its last export timestamp into the persistence layer.
        /// </summary>
        public void Store(Order order, DateTime setLastExportTo)
        {
            // Store runs first and its exceptions propagate, so a failed link update means no
            // timestamp is written. A timestamp failure is only logged, after Store has already
            // sent its INFO event.
            Store(order);
            try
            {
                SetLastExportTimestamp(order, setLastExportTo);
            }
            catch (Exception ex)
            {
                // The event carries both ids, and the method then returns normally, so callers
                // can't tell that the timestamp was not saved.
                var logEvent = Log.From(GetType())
                .As(LogLevel.ERROR)
                .Concerning("Auftragsdaten Talvalix")
                .Stating($"Der Exportzeitstempel konnte für den Auftrag mit der Lieferscheinnummer '{order.ErpId}' nicht in Talvalix gespeichert werden. {ex.Message}")
                .With("Talvalix ID", order.ErpId)
                .With("Portal ID", order.Id)
                .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
        }

        private void DeleteOrderReference(Order order)
        {
            // Deletes by portal id, so every ESALES.Order link row with that ExtId is removed,
            // whatever delivery note it points to.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"DELETE FROM {principalCode}.ExtId WHERE ExtId.TableName = 'ConVg' AND ExtId.ExtBez = 'ESALES.Order' AND ExtId.ExtId = ?", connection);
            commandBuilder.AddVarChar("@ExtId", order.Id.ToString());

            dbAdapter.Delete(commandBuilder.Command);
        }

        /// <summary>
        /// The inner joins on Kunde, LOrt and Adresse drop any order that lacks one of them. The
        /// LEFT JOINs keep orders without a container type, product, unit, ConVgExt row or portal
        /// link, and leave those columns null. Each ExtId alias picks the link rows for one
        /// referenced table by TableName and ExtBez. The AdrTelefon join uses FirstAdrTelId, the
        /// column produced by AddressContactSubquery. The three subquery columns follow the builder
        /// fields.
        /// </summary>
        private string BuildDefaultSelectStatement(List<string> fields)
        {
            return $"SELECT {string.Join(",",fields)}, {PutContainerNumberSubquery()}, {PickupContainerNumberSubquery()}, {AddressContactSubquery()} FROM {principalCode}.ConVg"
                                    + $" JOIN {principalCode}.Kunde ON ConVg.KndNr = Kunde.KndNr"
                                    + $" JOIN {principalCode}.LOrt ON LOrt.LOrtId = ConVg.LOrtId"
                                    + $" JOIN {principalCode}.Adresse ON Adresse.AdrId = LOrt.LoAdrId"
                                    + $" LEFT JOIN {principalCode}.ConTyp ON ConTyp.ConTyp = ConVg.ConTyp"
                                    + $" LEFT JOIN {principalCode}.Sorte ON Sorte.SrtNr = ConVg.SrtNr"
                                    + $" LEFT JOIN {principalCode}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId"
                                    + $" LEFT JOIN {principalCode}.EinhDef ON EinhDef.Einh = ConVg.SrtEinh"
                                    + $" LEFT JOIN {principalCode}.ConVgExt ON ConVg.LfsNr = ConVgExt.LfsNr"
                                    + $" LEFT JOIN {principalCode}.ExtId AS OrderIds ON ConVg.LfsNr = OrderIds.IntId AND OrderIds.TableName = 'ConVg' AND OrderIds.ExtBez = 'ESALES.Order'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS CustomerIds ON ConVg.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS AddressIds ON ConVg.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS ContainerIds ON ConVg.ConTyp = ContainerIds.IntId AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS ProductIds ON ConVg.SrtNr = ProductIds.IntId AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS OrderTypeIds ON ConVg.AArtKz = OrderTypeIds.IntId AND OrderTypeIds.TableName = 'InitDb.ConVgAArtBez' AND OrderTypeIds.ExtBez = 'ESALES.OrderType'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS UnitIds ON ConVg.SrtEinh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'";
        }
        

        private void UpdateExistingOrder(Order order)
        {
            try
            {
                // A link is inserted only when the count finds none, so a second Store for the
                // same order finds the link and inserts nothing. A failure in the check or the
                // insert is rethrown as TalvalixException with the original message.
                if (OrderHasNoExternalPortalId(order))
                {
                    InsertExternalOrderPortalId(order);
                }
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        private bool OrderHasNoExternalPortalId(Order order)
        {
            // Zero link rows triggers the insert. For example, ErpId '5020' with no ExtId row
            // where TableName = 'ConVg' and IntId = '5020' gives 0, so a link row is added.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.ExtId WHERE TableName = 'ConVg' AND ExtId.ExtBez = 'ESALES.Order' AND IntId = ?;", connection);
            commandBuilder.AddChar("@IntId", order.ErpId);

            return dbAdapter.Count(commandBuilder.Command) == 0;
        }

        private void InsertExternalOrderPortalId(Order order)
        {
            // Uses the same returning-insert wrapper as for products. IntId gets the LfsNr and
            // ExtId the portal id as text, added in the order of the ? placeholders.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery(Odbc.ReturningInsertStatementBuilder.Build(
                    $"INSERT INTO {principalCode}.ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('ConVg',?,?,'ESALES.Order')",
                    "Id"
                    ),
                     connection);
            commandBuilder.AddVarChar("@IntId", order.ErpId);
            commandBuilder.AddVarChar("@ExtId", order.Id.ToString());

            dbAdapter.Insert(commandBuilder.Command);
        }

        private void SetLastExportTimestamp(Order order, DateTime lastExport)
        {
            // Sets LastAnPortal on every ConVg row with this LfsNr. The ? placeholders are
            // positional, so the timestamp must be added before the number.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"UPDATE {principalCode}.ConVg SET LastAnPortal = ? WHERE ConVg.LfsNr = ?", connection);
            commandBuilder.AddDateTime("@LastAnPortal", lastExport);
            commandBuilder.AddChar("@LfsNr", order.ErpId);

            dbAdapter.Update(commandBuilder.Command);
        }

        /// <summary>
        /// Correlated on the outer Adresse row. An address without phone entries gives NULL here,
        /// so the AdrTelefon LEFT JOIN then matches no row.
        /// </summary>
        private String AddressContactSubquery()
        {
            // The first phone entry of the address, by its id.
            return $"(SELECT TOP 1 AdrTelId FROM {principalCode}.AdrTelefon WHERE Adresse.AdrId = AdrTelefon.AdrId ORDER BY AdrTelefon.AdrTelId ASC) AS FirstAdrTelId";
        }

        /// <summary>
        /// Correlated on the outer ConVg row through CVgId. It takes ConNrS from the ConVgCon row
        /// with the lowest PosNr, or NULL when the order has no container rows.
        /// </summary>
        private string PutContainerNumberSubquery()
        {
            return $"(SELECT TOP 1 ConNrS FROM {principalCode}.ConVgCon WHERE ConVg.CVgId = ConVgCon.CVgId ORDER BY ConVgCon.PosNr ASC) AS PutContainerNumber";
        }

        /// <summary>
        /// Uses the same ordering as PutContainerNumberSubquery but reads ConNrH, so both numbers
        /// come from the lowest-PosNr row.
        /// </summary>
        private string PickupContainerNumberSubquery()
        {
            return $"(SELECT TOP 1 ConNrH FROM {principalCode}.ConVgCon WHERE ConVg.CVgId = ConVgCon.CVgId ORDER BY ConVgCon.PosNr ASC) AS PickupContainerNumber";
        }

        public List<Order> GetAbandonedESalesReferences()
        {
            OrderBuilder builder = new OrderBuilder();

            // Starts from the ESALES.Order link rows and keeps those whose IntId matches no ConVg
            // row, so ConVg and every table joined through it are null in these results.
            // Empty-string literals fill the three subquery columns, so the result has the same
            // column names as BuildDefaultSelectStatement. Unlike the other reads, no result
            // validator is set here.
            string sql = $"SELECT {string.Join(",", builder.Fields())}, '' AS PutContainerNumber, '' AS PickupContainerNumber, '' AS FirstAdrTelId FROM {principalCode}.ExtId AS OrderIds"
                                    + $" LEFT JOIN {principalCode}.ConVg ON ConVg.LfsNr = OrderIds.IntId AND OrderIds.TableName = 'ConVg' AND OrderIds.ExtBez = 'ESALES.Order'"
                                    + $" LEFT JOIN {principalCode}.Kunde ON ConVg.KndNr = Kunde.KndNr"
                                    + $" LEFT JOIN {principalCode}.LOrt ON ConVg.LOrtId = LOrt.LOrtId"
                                    + $" LEFT JOIN {principalCode}.Adresse ON LOrt.LoAdrId = Adresse.AdrId"
                                    + $" LEFT JOIN {principalCode}.ConTyp ON ConTyp.ConTyp = ConVg.ConTyp"
                                    + $" LEFT JOIN {principalCode}.Sorte ON Sorte.SrtNr = ConVg.SrtNr"
                                    + $" LEFT JOIN {principalCode}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId"
                                    + $" LEFT JOIN {principalCode}.EinhDef ON EinhDef.Einh = ConVg.SrtEinh"
                                    + $" LEFT JOIN {principalCode}.ConVgExt ON ConVg.LfsNr = ConVgExt.LfsNr"
                                    + $" LEFT JOIN {principalCode}.ExtId AS CustomerIds ON ConVg.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS AddressIds ON ConVg.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS ContainerIds ON ConVg.ConTyp = ContainerIds.IntId AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS ProductIds ON ConVg.SrtNr = ProductIds.IntId AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS OrderTypeIds ON ConVg.AArtKz = OrderTypeIds.IntId AND OrderTypeIds.TableName = 'InitDb.ConVgAArtBez' AND OrderTypeIds.ExtBez = 'ESALES.OrderType'"
                                    + $" LEFT JOIN {principalCode}.ExtId AS UnitIds ON ConVg.SrtEinh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'"
                                    + $" WHERE OrderIds.TableName = 'ConVg' AND OrderIds.ExtBez = 'ESALES.Order' AND OrderIds.ExtId IS NOT NULL AND ConVg.LfsNr IS NULL";
            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);
                return dbAdapter.Read(commandBuilder.Command, builder);
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }
    }
}
