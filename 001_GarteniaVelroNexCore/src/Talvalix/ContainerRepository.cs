/*
 * Reads container types (ConTyp) with their ESALES.Container link from ExtId. For types that
 * already exist in Talvalix, it adds a missing link and fills an empty AvalID. Each read takes its
 * SELECT columns from a fresh ContainerBuilder, passes the command and builder to the adapter, and
 * turns failures into TalvalixException. Store runs UpdateExistingContainer, which calls GetById
 * to inspect the stored AvalID, and then logs. UnlinkExternalReference deletes the link. Logging
 * goes through a dispatcher that may be null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Core.Talvalix
{
    public class ContainerRepository : IContainerRepository
    {
        protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
        protected readonly string principalCode;
        protected readonly IDbConnection connection;
        private IDatabaseAdapter<IDbCommand, Container> adapter;

        /// <summary>
        /// Requires an IConfigGetter in ServiceResolver for the DbPrincipalName schema prefix; the
        /// log dispatcher may resolve to null.
        /// </summary>
        public ContainerRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Container> adapter)
        {
            this.adapter = adapter;
            var configGetter = ServiceResolver.ResolveRequired<IConfigGetter>();
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            principalCode = configGetter.GetConfigValue<string>("DbPrincipalName");
            this.connection = connection;
        }

        /// <summary>
        /// Returns every ConTyp row. The LEFT JOIN keeps types without an ESALES.Container link,
        /// and their link columns are NULL.
        /// </summary>
        public virtual List<Container> GetAll()
        {
            var containerBuilder = new ContainerBuilder();
            var sql = string.Format(
                    "SELECT {0} FROM {1}.ConTyp LEFT JOIN {1}.ExtId AS ContainerIds ON ConTyp.ConTyp = ContainerIds.IntId " +
                    "AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container'",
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
        /// Always throws, so filtered reads of container types are not available.
        /// </summary>
        public List<Container> GetAllMatching(string filter)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The id is bound as a CHAR parameter against ConTyp.ConTyp. SingleOrDefault gives null
        /// when no type matches, and it throws, wrapped as TalvalixException, when two
        /// ESALES.Container links on one type produce two rows.
        /// </summary>
        public Container? GetById(string id)
        {
            var containerBuilder = new ContainerBuilder();
            var sql = string.Format(
                    "SELECT {0} FROM {1}.ConTyp LEFT JOIN {1}.ExtId AS ContainerIds ON ConTyp.ConTyp = ContainerIds.IntId " +
                    "AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container' WHERE ConTyp.ConTyp = ?;",
                    string.Join(",", containerBuilder.Fields()),
                    this.principalCode
            );

            try
            {
                var databaseCommand = CommandBuilder.CreateWithQuery(sql, this.connection);
                databaseCommand.AddChar("@ConTyp", id);
                return adapter.Read(databaseCommand.Command, containerBuilder).SingleOrDefault();
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        /// <summary>
        /// A null ErpId throws NotSupportedException before any database work. Otherwise the INFO
        /// entry is raised after UpdateExistingContainer returns, even when neither the link nor
        /// the AvalID needed writing.
        /// </summary>
        public void Store(Container container)
        {
            if (container.ErpId == null)
            {
                throw new NotSupportedException("Erstellen neuer Behälter in Talvalix aktuell nicht unterstützt");
            }

            UpdateExistingContainer(container);
            var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Behälterdaten Talvalix")
                .Stating("Der Behälter wurde in Talvalix erfolgreich aktualisiert.")
                .With("Talvalix ID", container.ErpId)
                .Raise();

            logEventDispatcher?.Signal(logEvent);
        }

        public void Store(Container container, DateTime setLastExportTo)
        {
            // For Container it is currently not possible to enter the datetime in the database
            throw new NotSupportedException("Speichern von Exportzeitstempeln an Behältern wird in Talvalix aktuell nicht unterstützt");
        }

        public void Remove(Container container)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Without a portal Id this throws TalvalixException. With one, a failing delete is logged
        /// as ERROR and swallowed, and the Id is cleared only after a successful delete.
        /// </summary>
        public void UnlinkExternalReference(Container container)
        {
            if (container.Id.HasValue)
            {
                var eSalesId = container.Id;
                try
                {
                    DeleteContainerReference(container);
                    container.Id = null;
                    var logEvent = Log.From(GetType())
                        .As(LogLevel.INFO)
                        .Concerning("Stammdaten Talvalix")
                        .Stating("Referenz auf Behälter in Talvalix erfolgreich gelöscht")
                        .With("Portal ID", eSalesId)
                        .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
                catch (Exception e)
                {
                    var logEvent = Log.From(GetType())
                       .As(LogLevel.ERROR)
                       .Concerning("Stammdaten Talvalix")
                       .Stating($"Die Referenz für den Behälter mit der Portal ID '{eSalesId}' konnte nicht in Talvalix gelöscht werden. {e.Message}")
                       .With("Portal ID", eSalesId)
                       .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
            }
            else
            {
                throw new TalvalixException("Portal ID des Behälters nicht gesetzt");
            }
        }

        /// <summary>
        /// The portal Id goes into the SQL text as a quoted literal, and every ConTyp /
        /// ESALES.Container link with that ExtId value is removed.
        /// </summary>
        private void DeleteContainerReference(Container container)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery($"DELETE FROM {this.principalCode}.ExtId WHERE ExtId.TableName = 'ConTyp' AND ExtId.ExtBez = 'ESALES.Container' AND ExtId.ExtId = '{container.Id}';", this.connection);
            adapter.Delete(databaseCommand.Command);
        }

        /// <summary>
        /// The link is inserted before the AvalID check, so a failure in the AvalID step is
        /// reported as TalvalixException after the link was already written.
        /// </summary>
        private void UpdateExistingContainer(Container container)
        {
            try
            {
                if (ContainerHasNoExternalPortalId(container))
                {
                    InsertExternalContainerPortalId(container);
                }

                // GetById runs inside this try, so its own TalvalixException is caught and
                // rethrown with the same message.
                if (container.ErpId != null && ContainerHasNoAvalId(container.ErpId))
                {
                    UpdateEmptyAvalId(container);
                }
            }
            catch (Exception e)
            {
                throw new TalvalixException(e.Message);
            }
        }

        /// <summary>
        /// Returns false when the type is not found, so a missing ConTyp skips the AvalID update. A
        /// NULL AvalID and an empty one both count as absent.
        /// </summary>
        private bool ContainerHasNoAvalId(string talvalixId)
        {
            var talvalixContainer = GetById(talvalixId);
            return (talvalixContainer != null && string.IsNullOrEmpty(talvalixContainer.AvalId));
        }

        /// <summary>
        /// Writes only when the incoming AvalId is non-empty, and the WHERE clause repeats AvalID
        /// IS NULL, so a stored value is never overwritten. Example: a stored NULL with incoming A7
        /// sets A7. A stored empty string passes ContainerHasNoAvalId but matches no row, so
        /// nothing changes.
        /// </summary>
        private void UpdateEmptyAvalId(Container eSalesContainer)
        {
            if (eSalesContainer.ErpId != null && !string.IsNullOrEmpty(eSalesContainer.AvalId))
            {
                var databaseCommand = CommandBuilder.CreateWithQuery("UPDATE " + this.principalCode + ".ConTyp SET ConTyp.AvalID = ? " +
                    "WHERE ConTyp.ConTyp = ? AND ConTyp.AvalID IS NULL", this.connection);

                // ODBC ? placeholders are positional, so AvalID must be added before ConTyp to
                // match the SET and WHERE order.
                databaseCommand.AddChar("@AvalID", eSalesContainer.AvalId);
                databaseCommand.AddChar("@ConTyp", eSalesContainer.ErpId);

                adapter.Update(databaseCommand.Command);
            }
        }

        /// <summary>
        /// Returns true only when no ConTyp / ESALES.Container link exists for the ErpId, so
        /// repeated Store calls insert the link once.
        /// </summary>
        private bool ContainerHasNoExternalPortalId(Container container)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery("SELECT ExtId FROM " + this.principalCode + ".ExtId WHERE TableName = 'ConTyp' " +
                "AND ExtBez = 'ESALES.Container' AND IntId = ?;", this.connection);

            databaseCommand.AddChar("@IntId", container.ErpId);

            return adapter.Count(databaseCommand.Command) == 0;
        }

        /// <summary>
        /// The INSERT is passed to ReturningInsertStatementBuilder with the column name Id. IntId
        /// and ExtId are added in VALUES order, and the portal Id is stored as its ToString text,
        /// which is the form the delete compares.
        /// </summary>
        private void InsertExternalContainerPortalId(Container container)
        {
            var databaseCommand = CommandBuilder.CreateWithQuery($"{ReturningInsertStatementBuilder.Build($"INSERT INTO {this.principalCode}.ExtId (TableName,IntId,ExtId,ExtBez)" +
                " VALUES ('ConTyp',?,?,'ESALES.Container')", "Id")}", this.connection);

            databaseCommand.AddVarChar("@IntId", container.ErpId);
            databaseCommand.AddVarChar("@ExtId", container.Id.ToString());
            adapter.Insert(databaseCommand.Command);
        }

        /// <summary>
        /// Starts from ESALES.Container links with a non-null ExtId and keeps those whose IntId
        /// matches no ConTyp. Example: a link whose type was deleted is returned, but a link to an
        /// existing type is not.
        /// </summary>
        public List<Container> GetAbandonedESalesReferences()
        {
            var containerBuilder = new ContainerBuilder();
            var sql = string.Format(
                    "SELECT {0} FROM {1}.ExtId AS ContainerIds LEFT JOIN {1}.ConTyp ON ConTyp.ConTyp = ContainerIds.IntId " +
                    "AND ContainerIds.TableName = 'ConTyp' AND ContainerIds.ExtBez = 'ESALES.Container' " +
                    "WHERE ContainerIds.ExtBez = 'ESALES.Container' AND ContainerIds.ExtId IS NOT NULL AND ConTyp.ConTyp IS NULL",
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
    }
}
