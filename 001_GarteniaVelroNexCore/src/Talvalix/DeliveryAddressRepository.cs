/*
 * Maps DeliveryAddress objects to and from Talvalix tables under a schema prefix read from
 * configuration. Every read builds one SELECT that joins LOrt, Adresse, Kunde, the ExtId link rows
 * and the first AdrTelefon row, then hands the command and a DeliveryAddressBuilder to the
 * adapter. Store chooses between a transactional four-table insert and adding a missing portal
 * link, depending on whether ErpId is set. Remove deletes contact, delivery and base address rows
 * in that order and then drops the portal link. All statements share the injected connection and
 * adapter, and outcomes are reported through an optional log dispatcher.
 */
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Talvalix.Database.ResultValidator;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace Gartenia.VelroNex.Core.Talvalix
{
    public class DeliveryAddressRepository :
        IDeliveryAddressRepository
    {
        //
        // Fields
        //
        protected readonly IEventDispatcher<LogEvent> logEventDispatcher;

        /// <summary>
        /// Schema prefix from the "DbPrincipalName" setting, put in front of every table name in
        /// each statement.
        /// </summary>
        protected readonly string principalCode;

        /// <summary>
        /// Shared by every command this repository builds, so all calls run on the same connection
        /// and within any transaction the adapter has begun.
        /// </summary>
        protected readonly IDbConnection connection;

        /// <summary>
        /// Runs every query, count, insert, update and delete, and owns BeginTransaction,
        /// CommitTransaction and RollbackTransaction.
        /// </summary>
        private IDatabaseAdapter<IDbCommand, DeliveryAddress> databaseAdapter;


        //
        // Constructors
        //
        public DeliveryAddressRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, DeliveryAddress> adapter)
        {
            databaseAdapter = adapter;
            // Optional, so the dispatcher may be null, which is why every Signal call uses ?.
            logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
            principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
            this.connection = connection;
        }
        //
        // Methods
        //
        public virtual List<DeliveryAddress> GetAll()
        {
            // Selects every delivery address; the ExtId joins are LEFT JOINs, so rows with no
            // portal address or customer link are still returned.
            DeliveryAddressBuilder builder = new DeliveryAddressBuilder();
            builder.SetResultValidator(new DeliveryAddressValidator());
            // {0} is the builder's column list, {1} is the subquery column aliased FirstAdrTelId
            // and {2} is the schema; the last join uses that alias, so each address carries at
            // most its lowest-numbered AdrTelefon row.
            string sql = string.Format(@"SELECT {0}, {1} FROM {2}.LOrt JOIN {2}.Adresse JOIN {2}.Kunde ON LOrt.KndNr = Kunde.KndNr LEFT JOIN {2}.ExtId AS AddressIds ON LOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' LEFT JOIN {2}.ExtId AS CustomerIds ON LOrt.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' LEFT JOIN {2}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId", string.Join(",", builder.Fields()), AddressContactSubquery(), principalCode);
            try
            {
                CommandBuilder cb = CommandBuilder.CreateWithQuery(sql, connection);
                return databaseAdapter.Read(cb.Command, builder);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as TalvalixException carrying only the original message.
                throw new TalvalixException(ex.Message);
            }
        }
        /// <summary>
        /// Unlike GetAll, the customer ExtId join is an inner JOIN, so only addresses whose
        /// customer has an 'ESALES.Customer' link are returned.
        /// </summary>
        public List<DeliveryAddress> GetAllMatching(string filter)
        {
            DeliveryAddressBuilder builder = new DeliveryAddressBuilder();
            builder.SetResultValidator(new DeliveryAddressValidator());
            string sql = string.Format(@"SELECT {0}, {1} FROM {2}.LOrt JOIN {2}.Adresse JOIN {2}.Kunde ON LOrt.KndNr = Kunde.KndNr JOIN {2}.ExtId AS CustomerIds ON LOrt.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' LEFT JOIN {2}.ExtId AS AddressIds ON LOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' LEFT JOIN {2}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId", string.Join(",", builder.Fields()), AddressContactSubquery(), principalCode);
            // An empty filter returns all linked addresses; otherwise the text is appended after
            // WHERE as-is, so it must be a SQL condition over the joined table names and aliases.
            if (filter.Length > 0)
            {
                sql = sql + " WHERE " + filter;
            }
            try
            {
                CommandBuilder cb = CommandBuilder.CreateWithQuery(sql, connection);
                return databaseAdapter.Read(cb.Command, builder);
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }
        /// <summary>
        /// The id is matched against Adresse.AdrId, the base address id, not against LOrtId.
        /// </summary>
        public DeliveryAddress GetById(string id)
        {
            DeliveryAddressBuilder builder = new DeliveryAddressBuilder();
            builder.SetResultValidator(new DeliveryAddressValidator());
            string sql = string.Format(@"SELECT {0}, {1} FROM {2}.LOrt JOIN {2}.Adresse JOIN {2}.Kunde ON LOrt.KndNr = Kunde.KndNr LEFT JOIN {2}.ExtId AS AddressIds ON LOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' LEFT JOIN {2}.ExtId AS CustomerIds ON LOrt.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' LEFT JOIN {2}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId WHERE Adresse.AdrId = ?;", string.Join(",", builder.Fields()), AddressContactSubquery(), principalCode);
            try
            {
                CommandBuilder cb = CommandBuilder.CreateWithQuery(sql, connection);
                cb.AddVarChar("@AdrId", id);
                // Returns null when no row matches; more than one row makes SingleOrDefault throw,
                // which surfaces as TalvalixException.
                return databaseAdapter.Read(cb.Command, builder).SingleOrDefault();
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }
        /// <summary>
        /// A null ErpId means the address is not yet in Talvalix and takes the insert path;
        /// otherwise only a missing portal link is added and the address columns are left
        /// unchanged.
        /// </summary>
        public void Store(DeliveryAddress address)
        {
            if (address.ErpId == null)
            {
                // Exceptions propagate from here, so the success event is signalled only after the
                // insert has committed.
                InsertNewAddress(address);
                LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Adressdaten Talvalix")
                    .Stating("Lieferort in Talvalix erfolgreich erstellt")
                    .With("Portal ID", address.Id)
                    .Raise();
                logEventDispatcher?.Signal(logEvent);
            }
            else
            {
                UpdateExistingAddress(address);
                LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Adressdaten Talvalix")
                    .Stating("Lieferort in Talvalix erfolgreich aktualisiert")
                    .With("Talvalix ID", address.ErpId)
                    .Raise();
                logEventDispatcher?.Signal(logEvent);
            }
        }
        /// <summary>
        /// Failures of Store propagate, but a failure to write the timestamp is only logged; ErpId
        /// must be set by then, and after an insert it is filled in by InsertNewDeliveryAddress.
        /// </summary>
        public void Store(DeliveryAddress address, DateTime setLastExportTo)
        {
            Store(address);
            try
            {
                SetLastExportTimestamp(address, setLastExportTo);
            }
            catch (Exception ex)
            {
                LogEvent logEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Adressdaten Talvalix")
                    .Stating("Der Exportzeitstempel des Lieferortes mit der Bezeichnung '" + address.Name + "' konnte nicht gespeichert werden. " + ex.Message)
                    .With("Talvalix ID", address.ErpId)
                    .With("Portal ID", address.Id)
                    .Raise();
                logEventDispatcher?.Signal(logEvent);
            }
        }
        /// <summary>
        /// Requires ErpId; without it a TalvalixException is thrown, while any failure during
        /// deletion is logged and swallowed instead of thrown.
        /// </summary>
        public void Remove(DeliveryAddress address)
        {
            if (address.ErpId != null)
            {
                // Kept in a local because ErpId is cleared before the success event is built.
                string erpId = address.ErpId;
                try
                {
                    // If the LOrt row is already gone, the row deletes are skipped and only the
                    // portal link is removed.
                    if (DeliveryAddressExists(address.ErpId))
                    {
                        // Read before the LOrt row is deleted, because the base address id comes
                        // from that row's LoAdrId.
                        int baseAddressId = DetermineBaseAddressIdFromDeliveryAddress(address);
                        DeleteAddressContactByBaseAddressId(baseAddressId);
                        // The deletes run without a transaction, so an exception after this point
                        // can leave some rows removed; the catch only logs it, and ErpId stays
                        // set.
                        DeleteDeliveryAddress(address);
                        if (BaseAddressExists(baseAddressId))
                        {
                            DeleteBaseAddressById(baseAddressId);
                        }
                    }
                    // Throws when the address has no portal Id, which lands in the catch below; it
                    // handles its own delete failures, so the success path continues even when the
                    // link delete fails.
                    UnlinkExternalReference(address);
                    address.ErpId = null;
                    LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Adressdaten Talvalix")
                        .Stating("Lieferort in Talvalix erfolgreich gelöscht")
                        .With("Talvalix ID", erpId)
                        .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
                catch (Exception ex)
                {
                    LogEvent errorEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Adressdaten Talvalix")
                        .Stating("Der Lieferort mit der Bezeichnung '" + address.Name + "' konnte nicht in Talvalix gelöscht werden. " + ex.Message)
                        .With("Talvalix ID", erpId)
                        .AsReportableWith("Löschen Sie den Lieferort, sofern vorhanden, manuell aus Cownin.")
                        .Raise();
                    logEventDispatcher?.Signal(errorEvent);
                }
            }
            else
            {
                throw new TalvalixException("Talvalix ID des Lieferortes nicht gesetzt");
            }
        }
        /// <summary>
        /// Removes the ExtId link rows for this address and clears its portal Id; ErpId must hold a
        /// numeric value because the delete parses it.
        /// </summary>
        public void UnlinkExternalReference(DeliveryAddress address)
        {
            if (address.Id.HasValue)
            {
                int? portalId = address.Id;
                try
                {
                    DeleteAddressReference(address);
                    // Cleared only after the delete succeeded; on failure the Id is kept and the
                    // error is logged, not thrown.
                    address.Id = null;
                    LogEvent logEvent = Log.From(GetType()).As(LogLevel.Info).Concerning("Stammdaten Talvalix")
                        .Stating("Referenz auf Lieferort in Talvalix erfolgreich gelöscht")
                        .With("Portal ID", portalId)
                        .Raise();
                    logEventDispatcher?.Signal(logEvent);
                }
                catch (Exception ex)
                {
                    LogEvent errorEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Stammdaten Talvalix")
                        .Stating($"Die Referenz für den Lieferort mit der Portal ID '{portalId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
                        .With("Portal ID", portalId)
                        .Raise();
                    logEventDispatcher?.Signal(errorEvent);
                }
            }
            else
            {
                throw new TalvalixException("Portal ID des Lieferorts nicht gesetzt");
            }
        }
        /// <summary>
        /// True when at least one LOrt row has this id.
        /// </summary>
        private bool DeliveryAddressExists(string internalId)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("SELECT LOrtId FROM " + principalCode + ".LOrt WHERE LOrt.LOrtId = ?;", connection);
            cb.AddVarChar("@LOrtId", internalId);
            return databaseAdapter.Count(cb.Command) > 0;
        }
        private void DeleteDeliveryAddress(DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("DELETE FROM " + principalCode + ".LOrt WHERE LOrt.LOrtId = ?;", connection);
            // int.Parse throws FormatException if ErpId is not a number; the same holds for each
            // helper that parses ErpId.
            cb.AddInt("@LOrtId", int.Parse(address.ErpId));
            databaseAdapter.Delete(cb.Command);
        }
        private bool BaseAddressExists(int baseAddressId)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("SELECT AdrId FROM " + principalCode + ".Adresse WHERE Adresse.AdrId = ?;", connection);
            cb.AddInt("@AdrId", baseAddressId);
            return databaseAdapter.Count(cb.Command) > 0;
        }
        private void DeleteBaseAddressById(int baseAddressId)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("DELETE FROM " + principalCode + ".Adresse WHERE Adresse.AdrId = ?;", connection);
            cb.AddInt("@AdrId", baseAddressId);
            databaseAdapter.Delete(cb.Command);
        }
        /// <summary>
        /// Deletes every AdrTelefon row of the base address, not only the first one that reads
        /// return.
        /// </summary>
        private void DeleteAddressContactByBaseAddressId(int baseAddressId)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("DELETE FROM " + principalCode + ".AdrTelefon WHERE AdrTelefon.AdrId = ?;", connection);
            cb.AddInt("@AdrId", baseAddressId);
            databaseAdapter.Delete(cb.Command);
        }
        private void DeleteAddressReference(DeliveryAddress address)
        {
            // Matches on TableName and IntId only, so link rows with any ExtBez for this LOrt id
            // are removed.
            CommandBuilder cb = CommandBuilder.CreateWithQuery("DELETE FROM " + principalCode + ".ExtId WHERE ExtId.TableName = 'LOrt' AND ExtId.IntId = ?;", connection);
            cb.AddInt("@IntId", int.Parse(address.ErpId));
            databaseAdapter.Delete(cb.Command);
        }
        /// <summary>
        /// Order matters: the base address insert yields the AdrId the LOrt and AdrTelefon rows
        /// point to, and the LOrt insert sets ErpId, which the ExtId link row then uses.
        /// </summary>
        private void InsertNewAddress(DeliveryAddress address)
        {
            try
            {
                databaseAdapter.BeginTransaction();
                int baseAddressId = InsertNewBaseAddress(address);
                InsertNewDeliveryAddress(baseAddressId, address);
                InsertNewAddressContact(baseAddressId, address);
                InsertExternalAddressPortalId(address);
                databaseAdapter.CommitTransaction();
            }
            catch (Exception ex)
            {
                // Rolls back all four inserts and resets ErpId, so a retried Store takes the
                // insert path again.
                databaseAdapter.RollbackTransaction();
                address.ErpId = null;
                throw new TalvalixException(ex.Message);
            }
        }
        /// <summary>
        /// Returns the generated AdrId; the country is fixed to 'D' and IsLOrt to 'J'.
        /// </summary>
        private int InsertNewBaseAddress(DeliveryAddress address)
        {
            // The placeholders are positional, so parameters are added in exactly the order of the
            // column list.
            CommandBuilder cb = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build("INSERT INTO " + principalCode + ".Adresse (Bez, Name1,LndKz,Plz,Ort,Ortsteil,Strasse,HausNr,LonDec,LatDec,IsLOrt) VALUES (?,?,'D',?,?,?,?,?,?,?,'J');", "AdrId"), connection);
            // Falls back to the portal Id as text when Name is null, e.g. Id 42 gives "42"; a null
            // Id gives an empty string.
            cb.AddVarChar("@Bez", address.Name ?? address.Id.ToString());
            cb.AddVarChar("@Name1", address.Company ?? address.Id.ToString());
            cb.AddVarChar("@Plz", address.ZipCode ?? "");
            cb.AddVarChar("@Ort", address.City ?? "");
            cb.AddVarChar("@Ortsteil", address.District ?? "");
            cb.AddVarChar("@Strasse", address.Street ?? "");
            cb.AddVarChar("@HausNr", address.StreetNumber ?? "");
            cb.AddDecimal("@LonDec", address.Longitude);
            cb.AddDecimal("@LatDec", address.Latitude);
            return databaseAdapter.Insert(cb.Command);
        }
        private void InsertNewAddressContact(int baseAddressId, DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build("INSERT INTO " + principalCode + ".AdrTelefon (AdrId,BAnrede,Ansprech,Telefon,Email) VALUES (?,?,?,?,?);", "AdrTelId"), connection);
            cb.AddInt("@AdrId", baseAddressId);
            cb.AddVarChar("@BAnrede", address.Salutation ?? "");
            // Null names concatenate as empty and Trim removes the stray space: "Anna" and null
            // give "Anna", and two nulls give "".
            cb.AddVarChar("@Ansprech", (address.Firstname + " " + address.Lastname).Trim());
            cb.AddVarChar("@Telefon", address.Telephone ?? "");
            cb.AddVarChar("@Email", address.Email ?? "");
            databaseAdapter.Insert(cb.Command);
        }
        private void InsertNewDeliveryAddress(int baseAddressId, DeliveryAddress address)
        {
            // Throws when the customer has no portal link, which aborts and rolls back the insert
            // transaction.
            string customerErpId = DetermineCustomerErpIdFromAddress(address);
            // LoLfdNr is the customer's highest existing running number plus one, e.g. rows 1 to 3
            // give 4.
            CommandBuilder cb = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build("INSERT INTO " + principalCode + ".LOrt (LoAdrId,KndNr,LoLfdNr,LoFertigJN,FremdKz,MaxBreite,MaxHoehe,InfoText,StellplatzJN) VALUES (?,?,(SELECT MAX(LoLfdNr) + 1 FROM " + principalCode + ".LOrt WHERE KndNr = ?),'N',?,?,?,?,?)", "LOrtId"), connection);
            cb.AddInt("@LoAdrId", baseAddressId);
            cb.AddVarChar("@KndNr", customerErpId);
            // The subquery has its own placeholder, so the customer number is bound a second time.
            cb.AddVarChar("@KndNrSubSelect", customerErpId);
            cb.AddVarChar("@FremdKz", address.Reference ?? "");
            cb.AddDecimal("@MaxBreite", address.AccessWidthCm);
            cb.AddDecimal("@MaxHoehe", address.AccessHeightCm);
            cb.AddVarChar("@InfoText", address.Description ?? "");
            // "J" only for the Public type; every other type gives "N".
            cb.AddVarChar("@StellplatzJN", (address.StoringPositionType != DeliveryAddressType.Public) ? "N" : "J");
            // The generated LOrtId becomes ErpId, which InsertExternalAddressPortalId needs next.
            address.ErpId = databaseAdapter.Insert(cb.Command).ToString();
        }
        /// <summary>
        /// Translates the portal CustomerId into the internal customer number through the
        /// 'Kunde'/'ESALES.Customer' link rows.
        /// </summary>
        private string DetermineCustomerErpIdFromAddress(DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("SELECT IntId FROM " + principalCode + ".ExtId WHERE ExtId = ? AND TableName = 'Kunde' AND ExtBez = 'ESALES.Customer';", connection);
            cb.AddVarChar("@ExtId", address.CustomerId.ToString());
            string customerErpId = databaseAdapter.ReadFirstResultColumn(cb.Command);
            if (customerErpId == null)
            {
                throw new TalvalixException($"Kunde mit der Portal ID '{address.CustomerId}' in Talvalix Referenztabelle nicht gefunden");
            }
            return customerErpId;
        }

        
        /// <summary>
        /// Looks up LoAdrId of the LOrt row; a missing row throws, and the text result is converted
        /// to int.
        /// </summary>
        private int DetermineBaseAddressIdFromDeliveryAddress(DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("SELECT LoAdrId FROM " + principalCode + ".LOrt WHERE LOrtId = ?;", connection);
            cb.AddInt("@LOrtId", int.Parse(address.ErpId));
            string baseAddressId = databaseAdapter.ReadFirstResultColumn(cb.Command);
            if (baseAddressId == null)
            {
                throw new TalvalixException("Stammadresse des Lieferortes (Talvalix ID '" + address.ErpId + "') in Talvalix nicht gefunden");
            }
            return Convert.ToInt32(baseAddressId);
        }
        /// <summary>
        /// Only adds the 'ESALES.Address' link row if none exists yet; no address columns are
        /// written.
        /// </summary>
        private void UpdateExistingAddress(DeliveryAddress address)
        {
            try
            {
                if (AddressHasNoExternalPortalId(address))
                {
                    InsertExternalAddressPortalId(address);
                }
            }
            catch (Exception ex)
            {
                throw new TalvalixException(ex.Message);
            }
        }
        private bool AddressHasNoExternalPortalId(DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("SELECT ExtId FROM " + principalCode + ".ExtId WHERE TableName = 'LOrt' AND ExtBez = 'ESALES.Address' AND IntId = ?;", connection);
            cb.AddInt("@IntId", int.Parse(address.ErpId));
            // True when no link row exists for this LOrt id, so repeated Store calls add the link
            // only once.
            return databaseAdapter.Count(cb.Command) == 0;
        }
        /// <summary>
        /// Writes the export time into LastAnPortal of the LOrt row identified by ErpId.
        /// </summary>
        private void SetLastExportTimestamp(DeliveryAddress address, DateTime lastExport)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery("UPDATE " + principalCode + ".LOrt SET LastAnPortal = ? WHERE LOrtId = ?", connection);
            cb.AddDateTime("@LastAnPortal", lastExport);
            cb.AddInt("@LOrtId", int.Parse(address.ErpId));
            databaseAdapter.Update(cb.Command);
        }
        private void InsertExternalAddressPortalId(DeliveryAddress address)
        {
            CommandBuilder cb = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build("INSERT INTO " + principalCode + ".ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('LOrt',?,?,'ESALES.Address')", "Id"), connection);
            cb.AddVarChar("@IntId", address.ErpId);
            cb.AddVarChar("@ExtId", address.Id.ToString());
            databaseAdapter.Insert(cb.Command);
        }
        /// <summary>
        /// Returns a select-list expression, not a join; its alias FirstAdrTelId is what the
        /// AdrTelefon join in every read refers to.
        /// </summary>
        private string AddressContactSubquery()
        {
            return "(SELECT TOP 1 AdrTelId FROM " + principalCode + ".AdrTelefon WHERE Adresse.AdrId = AdrTelefon.AdrId ORDER BY AdrTelefon.AdrTelId ASC) AS FirstAdrTelId";
        }
        /// <summary>
        /// Starts from the link rows and keeps those whose LOrt row no longer exists, so address
        /// columns in the result come back empty.
        /// </summary>
        public List<DeliveryAddress> GetAbandonedESalesReferences()
        {
            DeliveryAddressBuilder builder = new DeliveryAddressBuilder();
            // LOrtId is cast to CHAR to compare with the IntId link column; unlike the other
            // reads, no result validator is set on the builder.
            string sql = string.Format(@"SELECT {0}, {1} FROM {2}.ExtId AS AddressIds LEFT JOIN {2}.LOrt ON CAST(LOrt.LOrtId AS CHAR) = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' LEFT JOIN {2}.Adresse LEFT JOIN {2}.Kunde ON LOrt.KndNr = Kunde.KndNr LEFT JOIN {2}.ExtId AS CustomerIds ON LOrt.KndNr = CustomerIds.IntId AND CustomerIds.TableName = 'Kunde' AND CustomerIds.ExtBez = 'ESALES.Customer' LEFT JOIN {2}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId WHERE AddressIds.ExtBez = 'ESALES.Address' AND AddressIds.ExtId IS NOT NULL AND LOrt.LOrtId IS NULL", string.Join(",", builder.Fields()), AddressContactSubquery(), principalCode);
            try
            {
                CommandBuilder cb = CommandBuilder.CreateWithQuery(sql, connection);
                return databaseAdapter.Read(cb.Command, builder);
            }
            catch (Exception ex)
            {
                // Failures are rethrown as TalvalixException with only the original message.
                throw new TalvalixException(ex.Message);
            }
        }
    }
}
