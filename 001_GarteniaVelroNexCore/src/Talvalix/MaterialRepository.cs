/*
 * Reads products from the Sorte table and keeps their portal links in the shared ExtId table,
 * where each link row ties an internal number (IntId) to a portal id (ExtId) under a TableName and
 * an ExtBez tag. Every statement puts the schema name from the DbPrincipalName config value in
 * front of its tables. Each read hands its command and a ProductBuilder to the injected adapter,
 * which turns the rows into Product objects. Store only works on existing products: it adds a
 * missing ESALES.Product link and fills an empty AvalID, with GetById supplying the current
 * database state. Read and update errors come back as TalvalixException, while errors while
 * unlinking are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Odbc = Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using ResultValidator = Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;

namespace Gartenia.VelroNex.Core.Talvalix
{
    public class MaterialRepository : IMaterialRepository
    {
        /// <summary>
        /// Runs every command built here: Read pairs with a ProductBuilder to map rows, and Count,
        /// Insert, Update and Delete serve the link and AvalID writes.
        /// </summary>
        private readonly IDatabaseAdapter<IDbCommand, Product> dbAdapter;
        /// <summary>
        /// Resolved optionally, and every Signal call goes through ?. so that without a dispatcher
        /// the log events are just not sent.
        /// </summary>
        protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
        /// <summary>
        /// Schema prefix for every table name in the SQL, read once when the repository is created.
        /// </summary>
        protected readonly string principalCode;

        protected readonly IDbConnection connection;

        public MaterialRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Product> adapter)
        {
            dbAdapter = adapter;
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
            this.connection = connection;
        }

        public virtual List<Product> GetAll()
        {
            ProductBuilder builder = new ProductBuilder();
            builder.SetResultValidator(new ResultValidator.ProductValidator());
            // The ProductIds join adds the portal id where one exists, so products without a link
            // are still returned. The WHERE on UnitIds keeps only products whose unit (Sorte.Einh)
            // has an ESALES.Unit link.
            string sql = $"SELECT {string.Join(",",builder.Fields())} FROM {principalCode}.Sorte"
                        + $" LEFT JOIN {principalCode}.ExtId AS ProductIds ON Sorte.SrtNr = ProductIds.IntId AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product'"
                        + $" LEFT JOIN {principalCode}.ExtId AS UnitIds ON Sorte.Einh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'"
                        + $" WHERE UnitIds.ExtId IS NOT NULL";
            try
            {
                Odbc.CommandBuilder commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);
                return dbAdapter.Read(commandBuilder.Command, builder);
            }
            catch (Exception ex)
            {
                // Only the message is carried into the TalvalixException, so the original
                // exception type and stack trace are not kept.
                throw new TalvalixException(ex.Message);
            }
        }
		
        /// <summary>
        /// Filtered reads are not implemented for products and throw for any filter.
        /// </summary>
        public List<Product> GetAllMatching(string filter)
        {
            throw new NotSupportedException();
        }

        public Product GetById(string id)
        {
            ProductBuilder builder = new ProductBuilder();
            builder.SetResultValidator(new ResultValidator.ProductValidator());

            // Uses the same joins as GetAll but without the unit condition, so this can find a
            // product that GetAll leaves out because its unit has no ESALES.Unit link.
            string sql = $"SELECT {string.Join(",",builder.Fields())} FROM {principalCode}.Sorte" 
                        + $" LEFT JOIN {principalCode}.ExtId AS ProductIds ON Sorte.SrtNr = ProductIds.IntId AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product'"
                        + $" LEFT JOIN {principalCode}.ExtId AS UnitIds ON Sorte.Einh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'"
                        + " WHERE Sorte.SrtNr = ?;";
            try
            {
                var commandBuilder = Odbc.CommandBuilder.CreateWithQuery(sql, connection);
                // A null id is bound as an empty string, so it matches nothing and GetById returns
                // null. SingleOrDefault throws when more than one row comes back, for example when
                // a product has several portal links, and that error is rethrown as a
                // TalvalixException.
                commandBuilder.AddChar("@SrtNr", id ?? string.Empty);

                var results = dbAdapter.Read(commandBuilder.Command, builder);
                return results.SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        public void Store(Product product)
        {
            // An ErpId is required because products are only linked and updated here, never
            // created, and the check runs before any database access.
            if(product.ErpId == null)
            {
                throw new NotSupportedException("Erstellen neuer Sorten in Talvalix aktuell nicht unterstützt");
            }
            UpdateExistingProduct(product);
            // Reached only when UpdateExistingProduct did not throw, so this INFO event always
            // follows a completed update.
            var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Stammdaten Talvalix")
                .Stating($"Die Sorte wurde in Talvalix erfolgreich aktualisiert.")
                .With("Talvalix ID", product.ErpId)
                .Raise();

            logEventDispatcher?.Signal(logEvent);
        }

        /// <summary>
        /// This overload only throws, so no export time can be recorded for a product.
        /// </summary>
        public void Store(Product product, DateTime setLastExportTo)
        {
            throw new NotSupportedException("Speichern von Exportzeitstempeln an Sorten wird in Talvalix aktuell nicht unterstützt");
        }

        public void Remove(Product product)
        {
            throw new NotSupportedException();
        }

        public void UnlinkExternalReference(Product product)
        {
            // The portal id is saved first because product.Id is cleared after the delete, and
            // both log events still need it.
            var productPortalId = product.Id;

            if (productPortalId == null)
            {
                throw new TalvalixException("Talvalix ID der Sorte nicht gesetzt");
            }

            var productTalvalixId = product.ErpId;

            try
            {
                // Id is cleared only after the delete returned. If the delete throws, the product
                // keeps its Id and the error is logged instead of rethrown, so callers don't see
                // the failure.
                DeleteProductReference(product);
                product.Id = null;

                var logEvent = Log.From(GetType())
                .As(LogLevel.INFO)
                .Concerning("Stammdaten Talvalix")
                .Stating($"Die interne Referenz auf die Sorte wurde in Talvalix erfolgreich gelöscht.")
                .With("Portal ID", productPortalId)
                .With("Talvalix ID", productTalvalixId)
                .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
            catch (Exception ex)
            {
                var logEvent = Log.From(GetType())
                .As(LogLevel.ERROR)
                .Concerning("Stammdaten Talvalix")
                .Stating($"Die Referenz für die Sorte mit der Portal ID '{productPortalId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
                .With("Portal ID", productPortalId)
                .Raise();

                logEventDispatcher?.Signal(logEvent);
            }
        }

        private void DeleteProductReference(Product product)
        {
            // Matches by portal id (ExtId) and not by SrtNr, so every ESALES.Product link row
            // carrying that portal id is deleted.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"DELETE FROM {principalCode}.ExtId WHERE ExtId.TableName = 'Sorte' AND ExtId.ExtBez = 'ESALES.Product' AND ExtId.ExtId = ?;", connection);
            commandBuilder.AddVarChar("@ExtId", product.Id.ToString());

            dbAdapter.Delete(commandBuilder.Command);
        }

        /// <summary>
        /// Runs the link check before the AvalID check. Any failure in either step is wrapped again
        /// as TalvalixException, and this includes a TalvalixException that GetById already threw.
        /// </summary>
        private void UpdateExistingProduct(Product product)
        {
            try
            {
                if (ProductHasNoExternalPortalId(product))
                {
                    InsertExternalProductPortalId(product);
                }

                if(product.ErpId != null && ProductHasNoAvalId(product.ErpId))
                {
                    UpdateEmptyAvalId(product);
                }
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }

        private bool ProductHasNoAvalId(string talvalixId)
        {
            // Returns false when no product with that SrtNr is found, so nothing is written for a
            // missing product. An empty string counts as a missing AvalId, just as null does.
            var queriedTalvalixProduct = GetById(talvalixId);

            return queriedTalvalixProduct != null && string.IsNullOrEmpty(queriedTalvalixProduct.AvalId);
        }

        private void UpdateEmptyAvalId(Product eSalesProduct)
        {
            // Nothing is written when the portal product has no AvalId, so an empty value never
            // replaces a stored one.
            if (eSalesProduct.ErpId != null && !string.IsNullOrEmpty(eSalesProduct.AvalId))
            {
                // The IS NULL condition leaves a stored empty AvalID unchanged, even though
                // ProductHasNoAvalId treats it as missing. It also means an AvalID that is already
                // set is never overwritten. The ? placeholders are positional, so AvalID must be
                // added before SrtNr.
                var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"UPDATE {principalCode}.Sorte SET Sorte.AvalID = ? WHERE Sorte.SrtNr = ? AND Sorte.AvalID IS NULL", connection);
                commandBuilder.AddChar("@AvalID", eSalesProduct.AvalId);
                commandBuilder.AddChar("@SrtNr", eSalesProduct.ErpId);

                dbAdapter.Update(commandBuilder.Command);
            }
        }

        private bool ProductHasNoExternalPortalId(Product product)
        {
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.ExtId WHERE TableName = 'Sorte' AND ExtBez = 'ESALES.Product' AND IntId = ?;", connection);
            commandBuilder.AddChar("@IntId", product.ErpId);

            // Zero link rows means the product has no portal id yet. For example, ErpId '1001'
            // with one ESALES.Product row for IntId '1001' gives a count of 1, so nothing is
            // inserted.
            return dbAdapter.Count(commandBuilder.Command) == 0;
        }

        private void InsertExternalProductPortalId(Product product)
        {
            // The INSERT goes through ReturningInsertStatementBuilder with the column name Id
            // before it runs. IntId gets the SrtNr and ExtId gets the portal id as text, in
            // placeholder order.
            var commandBuilder = Odbc.CommandBuilder.CreateWithQuery(Odbc.ReturningInsertStatementBuilder.Build(
                    $"INSERT INTO {principalCode}.ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('Sorte',?,?,'ESALES.Product')",
                    "Id"
                    ), connection);
            commandBuilder.AddVarChar("@IntId", product.ErpId);
            commandBuilder.AddVarChar("@ExtId", product.Id.ToString());

            dbAdapter.Insert(commandBuilder.Command);
        }
    
        public List<Product> GetAbandonedESalesReferences()
        {
            ProductBuilder builder = new ProductBuilder();

            // Starts from the link rows and keeps those whose IntId matches no Sorte row, so all
            // product columns in these results come from unmatched joins. Unlike GetAll and
            // GetById, no result validator is set here.
            string sql = $"SELECT {string.Join(",", builder.Fields())} FROM {principalCode}.ExtId AS ProductIds"
                        + $" LEFT JOIN {principalCode}.Sorte ON Sorte.SrtNr = ProductIds.IntId AND ProductIds.TableName = 'Sorte' AND ProductIds.ExtBez = 'ESALES.Product'"
                        + $" LEFT JOIN {principalCode}.ExtId AS UnitIds ON Sorte.Einh = UnitIds.IntId AND UnitIds.TableName = 'EinhDef' AND UnitIds.ExtBez = 'ESALES.Unit'"
                        + $" WHERE ProductIds.ExtBez = 'ESALES.Product' AND ProductIds.ExtId IS NOT NULL AND Sorte.SrtNr IS NULL";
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
