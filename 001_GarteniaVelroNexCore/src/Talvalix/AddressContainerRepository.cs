/*
 * Reads delivery-site container rows (ConOrt) together with their ESALES links from the ExtId
 * table, and maintains the ESALES.ResourceContainer link of one ConOrt row. Every read takes its
 * SELECT columns from a fresh ResourceContainerBuilder, passes the command and that builder to the
 * adapter, and wraps any failure in TalvalixException. GetAll, GetAllMatching and GetById share
 * BuildDefaultSelectStatement, whose trailing WHERE clause lets the last two append conditions
 * with AND. Store only adds a missing link for a row that already has an ErpId,
 * UnlinkExternalReference deletes the link, and both report through the optional log dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Core.Talvalix
{
    public class AddressContainerRepository : IAddressContainerRepository
    {
        /// <summary>
        /// Resolved as optional and may be null, so every Signal call goes through ?. and logging
        /// is skipped when no dispatcher is registered.
        /// </summary>
        protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
        /// <summary>
        /// Schema prefix from the DbPrincipalName setting, written in front of every table name in
        /// the SQL text.
        /// </summary>
        protected readonly string principalCode;
        protected readonly IDbConnection connection;
        private IDatabaseAdapter<IDbCommand, Container> adapter;

        /// <summary>
        /// ServiceResolver must have an IConfigGetter registered, because the schema prefix uses
        /// ResolveRequired.
        /// </summary>
        public AddressContainerRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Container> adapter)
        {
            this.adapter = adapter;
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
            this.connection = connection;
        }

        public virtual List<Container> GetAll()
        {
            // The builder supplies the SELECT column list and is then passed to Read to map the
            // rows, so the same instance serves both steps.
            var containerBuilder = new ResourceContainerBuilder();
            string sql = BuildDefaultSelectStatement(containerBuilder.Fields());

            try
            {
                var databaseCommand = CommandBuilder.CreateWithQuery(sql, this.connection);
                // Any database failure is rethrown as TalvalixException carrying only the message,
                // so callers see one exception type while the stack trace is lost.
                return adapter.Read(databaseCommand.Command, containerBuilder);
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        public List<Container> GetAllMatching(string filter)
        {
            var containerBuilder = new ResourceContainerBuilder();
            var sql = BuildDefaultSelectStatement(containerBuilder.Fields());

            // The filter is appended as SQL text after " AND ", followed by ";", and an empty
            // filter returns the same rows as GetAll. A null filter throws NullReferenceException
            // here, before the try, so it is not wrapped.
            if (filter.Length > 0)
                sql = sql + " AND " + filter + ";";

            try
            {
                var databaseCommand = CommandBuilder.CreateWithQuery(sql, this.connection);
                return adapter.Read(databaseCommand.Command, containerBuilder);
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        public Container? GetById(string id)
        {
            var containerBuilder = new ResourceContainerBuilder();
            // The ID is bound as a parameter. SingleOrDefault throws if the joins yield more than
            // one row, for example when two ExtId rows exist for one ConOrt, and that surfaces as
            // TalvalixException.
            string sql = BuildDefaultSelectStatement(containerBuilder.Fields()) + " AND ConOrt.ConOrtId = ?;";

            try
            {
                var databaseCommand = CommandBuilder.CreateWithQuery(sql, this.connection);
                databaseCommand.AddVarChar("@ConOrtId", id);
                return adapter.Read(databaseCommand.Command, containerBuilder).SingleOrDefault();
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        /// <summary>
        /// Starts from the ESALES.ResourceContainer rows in ExtId and left-joins ConOrt, casting
        /// ConOrtId to CHAR to compare it with IntId. A link is returned when no ConOrt matches,
        /// which leaves LOrtId NULL, or when the matched row has LOrtId NULL or Anzahl below 1.
        /// Example: a link to a ConOrt with Anzahl 0 is returned here but never by GetAll. Rows
        /// that fail only the LfsNrS check are not returned.
        /// </summary>
        public List<Container> GetAbandonedESalesReferences()
        {
            var containerBuilder = new ResourceContainerBuilder();
            var sql = string.Format(
                    "SELECT {0} FROM {1}.ExtId AS ResourceIds LEFT JOIN {1}.ConOrt ON CAST(ConOrt.ConOrtId AS CHAR) = ResourceIds.IntId " +
                    "AND ResourceIds.TableName = 'ConOrt' AND ResourceIds.ExtBez = 'ESALES.ResourceContainer' " +
                    "LEFT JOIN {1}.ExtId AS AddressIds ON ConOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' " +
                    "LEFT JOIN {1}.ExtId AS ContainerIds ON ConOrt.ConTyp = ContainerIds.IntId AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container' " +
                    "WHERE ResourceIds.ExtBez = 'ESALES.ResourceContainer' AND (ConOrt.LOrtId IS NULL OR ConOrt.Anzahl < 1)",
                    string.Join(",", containerBuilder.Fields()),
                    this.principalCode
            );

            try
            {
                var databaseCommand = CommandBuilder.CreateWithQuery(sql, this.connection);
                return adapter.Read(databaseCommand.Command, containerBuilder);
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        /// <summary>
        /// Always throws, so delivery-site containers cannot be deleted here.
        /// </summary>
        public void Remove(Container container)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Without a portal Id this throws TalvalixException and never touches the database.
        /// </summary>
        public void UnlinkExternalReference(Container addressContainer)
        {
            if (addressContainer.Id.HasValue)
            {
                var eSalesId = addressContainer.Id;
                try
                {
                    DeleteResourceContainerReference(addressContainer);
                    // The Id is cleared only after the delete has returned, so a failing delete
                    // leaves the object with its portal Id.
                    addressContainer.Id = null;
                    var logEvent = Log.From(GetType())
                        .As(LogLevel.INFO)
                        .Concerning("Adressdaten Talvalix")
                        .Stating("Die interne Referenz auf den Behälter am Lieferort wurde in Talvalix erfolgreich gelöscht.")
                        .With("Portal ID", eSalesId)
                        .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
                catch (Exception e)
                {
                    var logEvent = Log.From(GetType())
                       .As(LogLevel.ERROR)
                       .Concerning("Auftragsdaten Talvalix")
                       .Stating($"Die Referenz für den Behälter am Lieferort mit der Portal ID '{eSalesId}' konnte nicht in Talvalix gelöscht werden. {e.Message}")
                       .With("Portal ID", eSalesId)
                       .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
            }
            else
            {
                throw new TalvalixException("Portal ID des Behälters am Lieferort nicht gesetzt");
            }
        }

        /// <summary>
        /// A null ErpId throws NotSupportedException before any database access. Otherwise the INFO
        /// entry is raised once UpdateExistingAddressContainer returns, even when the link already
        /// existed and nothing was written.
        /// </summary>
        public void Store(Container addressContainer)
        {
            if (addressContainer.ErpId == null)
            {
                throw new NotSupportedException("Erstellen neuer Behälter am Lieferort in Talvalix aktuell nicht unterstützt");
            }

            UpdateExistingAddressContainer(addressContainer);
            var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Adressdaten Talvalix")
                .Stating("Der Behälter am Lieferort wurde in Talvalix erfolgreich aktualisiert.")
                .With("Talvalix ID", addressContainer.ErpId)
                .Raise();

            logEventDispatcher?.Signal(logEvent);
        }

        public void Store(Container entity, DateTime setLastExportTo)
        {
            // For Container it is currently not possible to enter the datetime in the database
            throw new NotSupportedException("Speichern von Exportzeitstempeln an Behältern am Lieferort wird in Talvalix aktuell nicht unterstützt");
        }

        /// <summary>
        /// The portal Id is written into the SQL text as a quoted literal. Every ConOrt /
        /// ESALES.ResourceContainer link with that ExtId value is deleted.
        /// </summary>
        private void DeleteResourceContainerReference(Container container)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery($"DELETE FROM {this.principalCode}.ExtId WHERE ExtId.TableName = 'ConOrt' AND ExtId.ExtBez = 'ESALES.ResourceContainer' AND ExtId.ExtId = '{container.Id}';", this.connection);
            adapter.Delete(databaseCommand.Command);
        }

        /// <summary>
        /// The link is inserted only when none exists, so repeated Store calls for one ErpId write
        /// it once. The first call counts 0 and inserts, and the second counts 1 and skips.
        /// </summary>
        private void UpdateExistingAddressContainer(Container addressContainer)
        {
            try
            {
                if (AddressContainerHasNoExternalPortalId(addressContainer))
                {
                    InsertExternalResourceContainerId(addressContainer);
                }
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        /// <summary>
        /// Returns true only for a count of 0, so a link with any ExtId value blocks a second
        /// insert.
        /// </summary>
        private bool AddressContainerHasNoExternalPortalId(Container addressContainer)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery("SELECT ExtId FROM " + this.principalCode + ".ExtId WHERE TableName = 'ConOrt' AND ExtBez = '"
                + "ESALES.ResourceContainer" + "' AND IntId = ?;", this.connection);

            databaseCommand.AddChar("@IntId", addressContainer.ErpId);

            return adapter.Count(databaseCommand.Command) == 0;
        }

        /// <summary>
        /// The INSERT is passed to ReturningInsertStatementBuilder together with the column name
        /// Id. ODBC ? placeholders are positional, so IntId must be added before ExtId to match the
        /// VALUES order.
        /// </summary>
        private void InsertExternalResourceContainerId(Container addressContainer)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery($"{ReturningInsertStatementBuilder.Build($"INSERT INTO {this.principalCode}.ExtId (TableName,IntId,ExtId,ExtBez)" +
                " VALUES ('ConOrt',?,?,'ESALES.ResourceContainer')", "Id")}",
                this.connection);

            databaseCommand.AddVarChar("@IntId", addressContainer.ErpId);
            // The portal Id is stored as its ToString text, which is the form the delete compares
            // with ExtId.
            databaseCommand.AddVarChar("@ExtId", addressContainer.Id.ToString());

            adapter.Insert(databaseCommand.Command);
        }

        /// <summary>
        /// Left-joins each ConOrt to its own ResourceContainer link, the Address link of its LOrtId
        /// and the Container link of its ConTyp, so a missing link gives NULL columns instead of
        /// dropping the row. The WHERE clause keeps only rows whose LOrtId and LfsNrS are set and
        /// whose Anzahl is above 0. Example: fields [a, b] with prefix P give "SELECT a,b FROM
        /// P.ConOrt LEFT JOIN P.ExtId ...".
        /// </summary>
        private string BuildDefaultSelectStatement(List<string> fields)
        {
            return string.Format(
                    "SELECT {0} FROM {1}.ConOrt LEFT JOIN {1}.ExtId AS ResourceIds ON ConOrt.ConOrtId = ResourceIds.IntId " +
                    "AND ResourceIds.TableName = 'ConOrt' AND ResourceIds.ExtBez = 'ESALES.ResourceContainer' " +
                    "LEFT JOIN {1}.ExtId AS AddressIds ON ConOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' " +
                    "LEFT JOIN {1}.ExtId AS ContainerIds ON ConOrt.ConTyp = ContainerIds.IntId AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container' " +
                    "WHERE ConOrt.LOrtId IS NOT NULL AND ConOrt.LfsNrS IS NOT NULL AND ConOrt.Anzahl > 0",
                    string.Join(",", fields),
                    this.principalCode
            );
        }
    }
}
