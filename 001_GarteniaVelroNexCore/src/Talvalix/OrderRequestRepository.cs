/*
 * Keeps portal orders as external order requests in a Talvalix database and ties each request to
 * its portal ID through rows in the ExtId mapping table. Store resolves the customer number and
 * delivery address number by lookups, then inserts the ConVgExt row and its mapping row in one
 * transaction. GetById reads a request back through that mapping, Remove deletes the request and
 * the mapping, and UnlinkExternalReference deletes only the mapping. Every statement is prefixed
 * with the principal schema read at construction and runs on the shared connection through the
 * database adapter, which also holds the transaction state. Listing, filtering and updating
 * existing requests are not supported.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;
using System;
using System.Collections.Generic;
using System.Linq;
using IDbCommand = System.Data.IDbCommand;
using IDbConnection = System.Data.IDbConnection;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Order;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;
using Gartenia.VelroNex.Core.Talvalix.Database.Model;
using ESalesOrder = Gartenia.ESales.ApiConnector.Models.Order.Order;
using Container = Gartenia.ESales.ApiConnector.Models.Order.Container;

namespace Gartenia.VelroNex.Core.Talvalix
{
	public class OrderRequestRepository : IOrderRequestRepository
	{
		/// <summary>
		/// Runs every command and turns result rows into orders through the builder it is given;
		/// its Begin/Commit/Rollback calls wrap the two inserts of a new request.
		/// </summary>
		private readonly IDatabaseAdapter<IDbCommand, ESalesOrder> databaseAdapter;

		/// <summary>
		/// The <see cref="IEventDispatcher{TEvent}"/> used to signal <see cref="LogEvent"/>s
		/// </summary>
		protected readonly IEventDispatcher<LogEvent> logEventDispatcher;

		/// <summary>
		/// The <see cref="string"/> defining the Talvalix principal to operate on
		/// </summary>
		protected readonly string principalCode;

		/// <summary>
		/// The <see cref="IDbConnection"/> to use when reading and writing to the database
		/// </summary>
		protected readonly IDbConnection connection;

		public OrderRequestRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, ESalesOrder> adapter)
		{
			this.databaseAdapter = adapter;
			// Optional, so it may be null; every Signal call below therefore uses the
			// null-conditional operator.
			this.logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
			// The schema name is pasted into the SQL text of every query, because a schema or
			// table name cannot be bound as a parameter.
			this.principalCode = ServiceResolver.ResolveRequired<IConfigGetter>().GetConfigValue<string>("DbPrincipalName");
			this.connection = connection;
		}

		/// <inheritdoc/>
		public List<ESalesOrder> GetAll()
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public List<ESalesOrder> GetAllMatching(string filter)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public ESalesOrder GetById(string id)
		{
			// The same builder supplies the selected column list and is handed to Read, so the
			// columns and the row mapping stay in step.
			var builder = new OrderRequestBuilder();
			var fieldList = String.Join(",", builder.Fields());
			// The WHERE on OrderIds.ExtId discards rows without a mapping, so the LEFT JOIN
			// behaves like an inner join and unmapped requests are never found.
			var orderRequestSelectQuery = $"SELECT {fieldList} FROM {this.principalCode}.ConVgExt " +
				$"LEFT JOIN {this.principalCode}.ExtId AS OrderIds ON ConVgExt.CVgMsgId = OrderIds.IntId AND OrderIds.TableName = 'ConVgExt' AND OrderIds.ExtBez = 'ESALES.Order' " +
				$"WHERE OrderIds.ExtId = ?;";
			try
			{
				var command = CommandBuilder.CreateWithQuery(orderRequestSelectQuery, this.connection);
				// ODBC binds parameters by position to the ? markers, so the order of the Add
				// calls must match the marker order; the name is not used for matching.
				command.AddVarChar("@ExtId", id);
				// Returns null when no reference matches. SingleOrDefault throws if more than one
				// request is linked to the same portal ID, and that error is rethrown as
				// TalvalixException.
				return this.databaseAdapter.Read(command.Command, builder).SingleOrDefault();
			}
			catch (Exception ex)
			{
				throw new TalvalixException($"Der externe Portalauftrag konnte nicht anhand der Portal ID '{id}' geladen werden. {ex.Message}");
			}
		}

		public void Remove(ESalesOrder orderRequest)
		{
			// Id here is the portal ID; without it there is no mapping row to find the request by.
			if (orderRequest.Id != null)
				this.DeleteOrderRequest(orderRequest);
			else
				throw new TalvalixException("Talvalix ID des externen Auftrags nicht gesetzt");
		}

		/// <summary>
		/// Removes the link between portal ID and request but leaves the ConVgExt row in place.
		/// </summary>
		public void UnlinkExternalReference(ESalesOrder orderRequest)
		{
			if (orderRequest.Id != null)
			{
				int? portalId = orderRequest.Id; // Cache before setting to null
				try
				{
					DeleteOrderRequestReference(orderRequest);
					// Cleared only after the delete succeeded; on failure Id stays set, which is
					// the only sign the caller gets, because the error is logged and not rethrown.
					orderRequest.Id = null;

					var logEvent = Log.From(GetType())
						.As(LogLevel.Info)
						.Concerning("Auftragsdaten Talvalix")
						.Stating("Auftragsreferenz in Talvalix erfolgreich gelöscht")
						.With("Portal ID", portalId)
						.Raise();
					this.logEventDispatcher?.Signal(logEvent);
				}
				catch (Exception ex)
				{
					// A missing dispatcher means the failure goes unreported, since the exception
					// is not rethrown.
					var logEvent = Log.From(GetType())
						.As(LogLevel.Error)
						.Concerning("Auftragsdaten Talvalix")
						.Stating($"Die Referenz für den Auftrag mit der Portal ID '{portalId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
						.With("Portal ID", portalId)
						.Raise();
					this.logEventDispatcher?.Signal(logEvent);
				}
			}
			else
			{
				throw new TalvalixException("Portal ID des Auftrags nicht gesetzt");
			}
		}

		private void DeleteOrderRequestReference(ESalesOrder orderRequest)
		{
			// Deletes every mapping row that matches portal ID, table and ExtBez, not just one.
			var deleteOrderRequestSql = $"DELETE FROM {this.principalCode}.ExtId WHERE ExtId.TableName = 'ConVgExt' AND ExtId.ExtBez = 'ESALES.Order' AND ExtId.ExtId = ?;";
			var command = CommandBuilder.CreateWithQuery(deleteOrderRequestSql, this.connection);
			// Id is an int?, so a portal ID of 4711 is bound as the text "4711".
			command.AddVarChar("@ExtId", orderRequest.Id.ToString());
			this.databaseAdapter.Delete(command.Command);
		}

		public void Store(ESalesOrder orderRequest)
		{
			// An empty ErpId marks a request that is not yet in Talvalix; the new Talvalix ID is
			// only logged and not written back to orderRequest.
			if (String.IsNullOrEmpty(orderRequest.ErpId))
			{
				var id = CreateNewOrderRequest(orderRequest);

				var logEvent = Log.From(GetType())
					.As(LogLevel.Info)
					.Concerning("Auftragsdaten Talvalix")
					.Stating($"Der externe Auftrag wurde in Talvalix erfolgreich erstellt.")
					.With("Portal ID", orderRequest.Id)
					.With("Talvalix ID", id)
					.Raise();
				this.logEventDispatcher?.Signal(logEvent);
			}
			else
			{
				throw new NotSupportedException("Aktualisierung bereits erstellter externer Aufträge wird nicht unterstützt");
			}
		}

		public void Store(ESalesOrder orderRequest, DateTime setLastExportTo)
		{
			throw new NotSupportedException("Speichern von Exportzeitstempeln an externen Aufträgen wird in Talvalix aktuell nicht unterstützt");
		}

		/// <summary>
		/// Deletes an order request in talvalix
		/// </summary>
		/// <param name="orderRequest"></param>
		private void DeleteOrderRequest(ESalesOrder orderRequest)
		{
			// With no mapping for the portal ID the method does nothing and logs nothing.
			var id = DetermineInternalOrderRequestIdByExternalId(orderRequest.Id.ToString());
			if (id != null)
			{
				// The request row is deleted only if it still exists, yet the mapping below is
				// removed in both cases, so a mapping left over from an already deleted request is
				// cleaned up too.
				if (OrderRequestExists(id))
				{
					var deleteOrderRequestSql = $"DELETE FROM {this.principalCode}.ConVgExt WHERE ConVgExt.CVgMsgId = ?;";
					var deleteCommand = CommandBuilder.CreateWithQuery(deleteOrderRequestSql, this.connection);
					deleteCommand.AddChar("@CVgMsgId", id);
					this.databaseAdapter.Delete(deleteCommand.Command);
				}

				DeleteOrderRequestReference(orderRequest);

				var logEvent = Log.From(GetType())
					.As(LogLevel.Info)
					.Concerning("Auftragsdaten Talvalix")
					.Stating("Auftragsanfrage wurde gelöscht")
					.With("Portal ID", orderRequest.Id)
					.With("Talvalix ID", id)
					.Raise();
				this.logEventDispatcher?.Signal(logEvent);
			}
		}

		private bool OrderRequestExists(string internalId)
		{
			var checkQuery = $"SELECT CVgMsgId " +
				$"FROM {this.principalCode}.ConVgExt " +
				$"WHERE ConVgExt.CVgMsgId = ?;";
			var command = CommandBuilder.CreateWithQuery(checkQuery, this.connection);
			command.AddChar("@CVgMsgId", internalId);

			// Any row at all counts as existing.
			return this.databaseAdapter.Count(command.Command) > 0;
		}

		/// <summary>
		/// Determines the Talvalix internal order request id stored in the ODBC database indicated by the external
		/// id passed as argument.
		/// </summary>
		/// <param name="externalId"></param>
		/// <returns>the internal order request id assuming one exists, or <code>null</code> otherwise</returns>
		private string DetermineInternalOrderRequestIdByExternalId(string externalId)
		{
			var query = $"SELECT IntId FROM {this.principalCode}.ExtId WHERE ExtId = ? AND TableName = 'ConVgExt' AND ExtBez = 'ESALES.Order';";
			var command = CommandBuilder.CreateWithQuery(query, this.connection);
			command.AddChar("@ExtId", externalId);
			// Yields null when no mapping row matches, which DeleteOrderRequest treats as nothing
			// to delete.
			return this.databaseAdapter.ReadFirstResultColumn(command.Command);
		}

		/// <summary>
		/// Creates a new order request in the talvalix database according to the portal order passed as argument.
		/// </summary>
		/// <param name="orderRequest"></param>
		/// <returns>the created talvalix id</returns>
		/// <exception cref="TalvalixException"></exception>
		private int? CreateNewOrderRequest(ESalesOrder orderRequest)
		{
			int? orderRequestId;
			try
			{
				// BEGIN TRANSACTION
				this.databaseAdapter.BeginTransaction();

				orderRequestId = InsertNewOrderRequest(orderRequest);
				// .Value cannot fail here, since InsertNewOrderRequest returns a plain int.
				InsertExternalOrderRequestPortalId(orderRequest, orderRequestId.Value);

				// COMMIT TRANSACTION
				this.databaseAdapter.CommitTransaction();
			}
			catch (Exception ex)
			{
				// Rollback comes before wrapping, so the connection is not left inside an open
				// transaction. Only the message of the original exception is carried into the
				// TalvalixException.
				this.databaseAdapter.RollbackTransaction();
				throw new TalvalixException(ex.Message);
			}
			return orderRequestId;
		}

		private void InsertExternalOrderRequestPortalId(ESalesOrder orderRequest, int orderRequestId)
		{
			// The mapping triple TableName 'ConVgExt', ExtBez 'ESALES.Order' and ExtId = portal ID
			// is the same one GetById and both delete methods match on; IntId is the new CVgMsgId.
			var commandText = "INSERT INTO " + this.principalCode + ".ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('ConVgExt',?,?,'ESALES.Order')";
			// The result of Insert is discarded here.
			var query = ReturningInsertStatementBuilder.Build(commandText, "Id");
			var command = CommandBuilder.CreateWithQuery(query, this.connection);
			command.AddVarChar("@IntId", orderRequestId.ToString());
			command.AddVarChar("@ExtId", orderRequest.Id.ToString());
			this.databaseAdapter.Insert(command.Command);
		}

		/// <summary>
		/// Inserts an order in the Talvalix database
		/// </summary>
		/// <param name="orderRequest"></param>
		/// <returns></returns>
		private int InsertNewOrderRequest(ESalesOrder orderRequest)
		{
			//Order existing Customer(by External-ID as ERP-ID)
			string customerErpId = DetermineCustomerErpIdFromOrder(orderRequest);
			// Twenty columns with ExtTyp fixed to 'MEN' and ConAnz fixed to 1; the other eighteen
			// are ? markers filled in the order of the Add calls below. The customer lookup above
			// runs first and throws if unmapped, so nothing is inserted and the transaction is
			// rolled back.
			var commandText = "INSERT INTO " + this.principalCode + ".ConVgExt (ExtLfsNr,ExtTyp,LiefDatum,LiefZeitV,LiefZeitB,BestDatum,BestDurch,AArtKz,ConTyp,ConNr,ConAnz,KndNr,LoLfdNr,InfoText,SrtNr,SrtMe,SrtEinh,FremdKz,LoAnsprech,LoTelefon) " +
				"VALUES (?,'MEN',?,?,?,?,?,?,?,?,1,?,?,?,?,?,?,?,?,?)";
			// Asks for CVgMsgId back, which Insert returns as the new Talvalix ID.
			var query = ReturningInsertStatementBuilder.Build(commandText, "CVgMsgId");

			var createCommand = CommandBuilder.CreateWithQuery(query, this.connection);
			createCommand.AddChar("@ExtLfsNr", orderRequest.Id.ToString());
			// Date and start time both come from the desired from-time, so a local from-time of
			// 14:30 yields LiefDatum as yyyy-MM-dd of that day and LiefZeitV "14:30:00"; with no
			// DeliveryDateTime all three are bound as null.
			createCommand.AddChar("@LiefDatum", orderRequest.DeliveryDateTime?.GetDesiredDateTimeFromInLocalTime()?.ToString("yyyy-MM-dd"));
			createCommand.AddChar("@LiefZeitV", orderRequest.DeliveryDateTime?.GetDesiredDateTimeFromInLocalTime()?.ToString("HH:mm:ss"));
			createCommand.AddChar("@LiefZeitB", orderRequest.DeliveryDateTime?.GetDesiredDateTimeToInLocalTime()?.ToString("HH:mm:ss"));
			createCommand.AddChar("@BestDatum", orderRequest.GetCreatedAtInLocalTime()?.ToString("yyyy-MM-dd"));
			// Falls back to a fixed text when the order names no commissioner.
			createCommand.AddChar("@BestDurch", orderRequest.CommissionedBy ?? "Portalbestellung");
			createCommand.AddChar("@AArtKz", DetermineTalvalixOrderTypeCode(orderRequest));
			// The same Container value is read as an Item for ConTyp and as a Container for ConNr;
			// whichever cast fails binds null.
			createCommand.AddChar("@ConTyp", (orderRequest.Container as Item)?.ErpId);
			createCommand.AddChar("@ConNr", (orderRequest.Container as Container)?.Note);
			createCommand.AddChar("@KndNr", customerErpId);
			// Needs the customer number, since the address is looked up only among that customer's
			// delivery locations.
			createCommand.AddChar("@LoLfdNr", DetermineAddressNumberFromOrder(orderRequest, customerErpId));
			createCommand.AddVarChar("@InfoText", orderRequest.CustomerNote);
			createCommand.AddChar("@SrtNr", (orderRequest.Product as Item)?.ErpId);
			createCommand.AddDecimal("@SrtMe", orderRequest.Product?.Amount);
			createCommand.AddChar("@SrtEinh", orderRequest.Product?.UnitString);
			createCommand.AddChar("@FremdKz", orderRequest.Reference);
			createCommand.AddChar("@LoAnsprech", orderRequest.DeliveryAddress?.Lastname);
			createCommand.AddChar("@LoTelefon", orderRequest.DeliveryAddress?.Telephone);

			return this.databaseAdapter.Insert(createCommand.Command);
		}

		/// <summary>
		/// An address with a Talvalix ErpId is matched by LOrtId. Only when it has none is the portal
		/// address ID used through ExtId. With neither set, the order cannot be stored.
		/// </summary>
		private string DetermineAddressNumberFromOrder(ESalesOrder order, string customerErpId) =>
			/* It is essential to use Talvalix's ERP-ID to address the desired order, as Talvalix will complain about non matching
			 * customer-advice-number combinations. */
			!String.IsNullOrEmpty(order.DeliveryAddress?.ErpId) ?
				DetermineAddressNumberFromOrderAddressErpId(order, customerErpId) :
				order.DeliveryAddress?.Id != null ?
					DetermineAddressNumberFromOrderPortalAddressId(order, customerErpId) :
					throw new TalvalixException("Die am Auftrag gesetzten Lieferortdaten besitzen weder eine Talvalix-Referenz noch eine interne Portal-Referenz");

		private string DetermineAddressNumberFromOrderAddressErpId(ESalesOrder order, string customerErpId)
		{
			var orderDeliveryAddressErpId = order.DeliveryAddress?.ErpId;
			var addressLookupQuery = $"SELECT LoLfdNr FROM " + this.principalCode + ".LOrt WHERE LOrtId = ? AND KndNr = ?;";
			var addressLookupCommand = CommandBuilder.CreateWithQuery(addressLookupQuery, this.connection);
			// The Talvalix address ID must be numeric text; int.Parse throws on anything else,
			// which happens inside the Store transaction and causes a rollback.
			addressLookupCommand.AddInt("@LOrtId", int.Parse(orderDeliveryAddressErpId));
			addressLookupCommand.AddChar("@KndNr", customerErpId);
			var addressNumber = this.databaseAdapter.ReadFirstResultColumn(addressLookupCommand.Command);
			// No row means the address ID is unknown or belongs to a different customer.
			return addressNumber ?? throw new TalvalixException($"Für den am Auftrag '{order.Id}' zugewiesenen Lieferort mit der Talvalix-ID '{order.DeliveryAddress?.ErpId}' konnte kein Lieferort in Talvalix gefunden werden");
		}

		private string DetermineAddressNumberFromOrderPortalAddressId(ESalesOrder order, string customerErpId)
		{
			var orderDeliveryAddressId = order.DeliveryAddress?.Id;
			// Portal addresses are found through their own mapping rows with TableName 'LOrt' and
			// ExtBez 'ESALES.Address'; the WHERE on AddressIds.ExtId again drops unmapped
			// locations.
			var query = $"SELECT LoLfdNr FROM {this.principalCode}.LOrt " +
				$"LEFT JOIN {this.principalCode}.ExtId AS AddressIds ON LOrt.LOrtId = AddressIds.IntId AND AddressIds.TableName = 'LOrt' AND AddressIds.ExtBez = 'ESALES.Address' " +
				$"WHERE AddressIds.ExtId = ? AND KndNr = ?;";
			var addressLookupCommand = CommandBuilder.CreateWithQuery(query, this.connection);
			addressLookupCommand.AddInt("@ExtId", orderDeliveryAddressId);
			addressLookupCommand.AddChar("@KndNr", customerErpId);
			var addressNumber = this.databaseAdapter.ReadFirstResultColumn(addressLookupCommand.Command);
			return addressNumber ?? throw new TalvalixException($"Für den am Auftrag '{order.Id}' zugewiesenen Lieferort mit der ID '{order.DeliveryAddress?.Id}' konnte kein referenzierter Datensatz in Talvalix gefunden werden");
		}

		private string DetermineCustomerErpIdFromOrder(ESalesOrder order)
		{
			// The customer mapping needs all three keys to match: the portal customer ID, the
			// table 'Kunde' and the ExtBez 'ESALES.Customer'. IntId is the Talvalix customer number.
			var custLookupQuery = $"SELECT IntId FROM {this.principalCode}.ExtId WHERE ExtId = ? AND TableName = 'Kunde' AND ExtBez = 'ESALES.Customer';";
			var custLookupCommand = CommandBuilder.CreateWithQuery(custLookupQuery, this.connection);
			// Bound to the single ? by position, whatever its name.
			custLookupCommand.AddVarChar("@ExKndNr", order.CustomerId.ToString());
			var customerErpId = this.databaseAdapter.ReadFirstResultColumn(custLookupCommand.Command);
			return customerErpId ?? throw new TalvalixException($"Für den am Auftrag zugewiesenen Kunden mit der ID '{order.CustomerId}' konnte kein referenzierter Datensatz in Talvalix gefunden werden");
		}

		private static string DetermineTalvalixOrderTypeCode(ESalesOrder order)
		{
			var eSalesOrderTypeCode = order?.OrderType?.Code;
			// The "<?>" text appears only when order itself is null; a null Id turns into an empty
			// string, because a nullable int without a value converts to "".
			return TalvalixOrderType.FromESalesOrderTypeCode(eSalesOrderTypeCode ?? throw new TalvalixException($"Der interne Code der dem Auftrag mit der Portal-ID '{order?.Id.ToString() ?? "<?>"}' zugewiesenen Auftragsart ist nicht gesetzt"));
		}

		/// <summary>
		/// Retrieves order requests that do not have valid references, neither to talvalix orders nor order requests.
		/// </summary>
		/// <returns>A <see cref="List{T}"/> containing all such references</returns>
		public List<ESalesOrder> GetAbandonedESalesReferences()
		{
			// Finds mapping rows for requests whose ConVgExt row is gone and for whose portal ID
			// no 'ConVg' mapping exists, that is, links left behind by neither a request nor a
			// created order.
			OrderRequestBuilder orderRequestBuilder = new OrderRequestBuilder();
			string query = string.Format(
				"SELECT {0} FROM {1}.ExtId AS OrderIds LEFT JOIN {1}.ConVgExt ON CAST(ConVgExt.CVgMsgId AS CHAR) = OrderIds.IntId AND OrderIds.TableName = 'ConVgExt' " +
				"AND OrderIds.ExtBez = 'ESALES.Order' LEFT JOIN {1}.ExtId AS CreatedOrderIds ON OrderIds.ExtId = CreatedOrderIds.ExtId AND CreatedOrderIds.TableName = 'ConVg' AND CreatedOrderIds.ExtBez = 'ESALES.Order' WHERE CreatedOrderIds.ExtId IS NULL AND OrderIds.TableName = 'ConVgExt' AND ConVgExt.CVgMsgId IS" +
				" NULL",
				String.Join(",", orderRequestBuilder.Fields()),
				this.principalCode);
			try
			{
				var command = CommandBuilder.CreateWithQuery(query, this.connection);
				return this.databaseAdapter.Read(command.Command, orderRequestBuilder);
			}
			catch (Exception ex)
			{
				// Only the message is kept, as in CreateNewOrderRequest.
				throw new TalvalixException(ex.Message);
			}
		}
	}
}
