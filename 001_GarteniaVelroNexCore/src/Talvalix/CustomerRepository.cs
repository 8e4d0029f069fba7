/*
 * Reads customers from a database and maintains their link rows in the ExtId table through an
 * injected adapter that runs commands and maps rows with a CustomerBuilder. Every read starts from
 * one shared SELECT (customer, address, portal link and one chosen phone row), to which a filter
 * or key condition is appended. Store does not create or change customer rows; it only adds the
 * ExtId link when none exists and can stamp LastAnPortal. Remove and UnlinkExternalReference
 * delete rows and then clear the matching id on the passed customer. Failures are rethrown as
 * TalvalixException carrying only the original message, except where the code logs them and
 * carries on.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Customer;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.Talvalix.Database;
using Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

namespace Gartenia.VelroNex.Core.Talvalix
{
	public class CustomerRepository : ICustomerRepository
	{
		/// <summary>
		/// Runs every command built here; reads use the builder passed in to turn rows into
		/// Customer objects.
		/// </summary>
		private IDatabaseAdapter<IDbCommand, Customer> databaseAdapter;
		/// <summary>
		/// Resolved as optional, so it may be null; every Signal call goes through ?. for that
		/// reason.
		/// </summary>
		protected readonly IEventDispatcher<LogEvent> logEventDispatcher;
		/// <summary>
		/// Read once from the required "DbPrincipalName" setting and prefixed to every table name
		/// in the SQL text.
		/// </summary>
		protected readonly string principalCode;
		/// <summary>
		/// Shared by all commands; this class neither opens nor closes it.
		/// </summary>
		protected readonly IDbConnection connection;

		public CustomerRepository(IDbConnection connection, IDatabaseAdapter<IDbCommand, Customer> adapter)
		{
			databaseAdapter = adapter;
			logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
			IConfigGetter configGetter = ServiceResolver.ResolveRequired<IConfigGetter>();
			principalCode = configGetter.GetConfigValue<string>("DbPrincipalName");
			this.connection = connection;
		}

		/// <summary>
		/// Runs the default SELECT with no WHERE clause, so every Kunde row is returned.
		/// </summary>
		public virtual List<Customer> GetAll()
		{
			CustomerBuilder customerBuilder = new CustomerBuilder();
			string commandText = BuildDefaultSelectStatement(customerBuilder.Fields());
			try
			{
				CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
				return databaseAdapter.Read(commandBuilder.Command, customerBuilder);
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		public List<Customer> GetAllMatching(string filter)
		{
			CustomerBuilder customerBuilder = new CustomerBuilder();
			string commandText = BuildDefaultSelectStatement(customerBuilder.Fields());
			// An empty filter leaves the statement unfiltered; a null filter fails here, outside
			// the try, so it is not wrapped in TalvalixException.
			if (filter.Length > 0)
			{
				commandText = commandText + " WHERE " + filter + ";";
			}
			try
			{
				CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
				return databaseAdapter.Read(commandBuilder.Command, customerBuilder);
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		/// <summary>
		/// UNION, not UNION ALL, so a row that both filters match appears once in the result.
		/// </summary>
		public List<Customer> GetAllMatchingWithCombinedResults(string primaryQueryFilterString, string combineWithQueryFilterString)
		{
			CustomerBuilder customerBuilder = new CustomerBuilder();
			string primaryQuerySql = BuildDefaultSelectStatement(customerBuilder.Fields()) + " WHERE " + primaryQueryFilterString;
			string combineWithQuerySql = BuildDefaultSelectStatement(customerBuilder.Fields()) + " WHERE " + combineWithQueryFilterString;
			string commandText = primaryQuerySql + " UNION " + combineWithQuerySql + ";";
			try
			{
				CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
				return databaseAdapter.Read(commandBuilder.Command, customerBuilder);
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		/// <summary>
		/// The '?' marker is positional, so parameters bind in the order they are added, not by
		/// their names.
		/// </summary>
		public Customer? GetById(string id)
		{
			CustomerBuilder customerBuilder = new CustomerBuilder();
			string commandText = BuildDefaultSelectStatement(customerBuilder.Fields()) + " WHERE Kunde.KndNr = ?;";
			try
			{
				CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery(commandText, connection);
				commandBuilder.AddChar("@KndNr", id);
				// Returns null when no row matches. More than one row makes SingleOrDefault throw,
				// and that is wrapped as TalvalixException.
				return databaseAdapter.Read(commandBuilder.Command, customerBuilder).SingleOrDefault();
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		/// <summary>
		/// Customers without ErpId are refused. For existing ones only the portal link is ensured;
		/// the customer's own fields are not written.
		/// </summary>
		public void Store(Customer customer)
		{
			if (customer.ErpId == null)
			{
				throw new NotSupportedException("Erstellen neuer Kunden in Talvalix aktuell nicht unterstützt");
			}
			UpdateExistingCustomer(customer);
			LogEvent subject = Log.From(GetType()).As(LogLevel.Debug).Concerning("Kundendaten Talvalix")
				.Stating("Der Kunde wurde in Talvalix erfolgreich aktualisiert.")
				.With("Talvalix ID", customer.ErpId)
				.Raise();
			logEventDispatcher?.Signal(subject);
		}

		/// <summary>
		/// If Store throws, the timestamp is not written. A failing timestamp update is only logged
		/// at Error level, so the caller still sees success.
		/// </summary>
		public void Store(Customer customer, DateTime setLastExportTo)
		{
			Store(customer);
			try
			{
				SetLastExportTimestamp(customer, setLastExportTo);
			}
			catch (Exception ex)
			{
				LogEvent subject = Log.From(GetType()).As(LogLevel.Error).Concerning("Kundendaten Talvalix")
					.Stating("Der Exportzeitstempel konnte für den Kunden mit der Kundennummer '" + customer.ErpId + "' nicht in Talvalix gespeichert werden. " + ex.Message)
					.With("Talvalix ID", customer.ErpId)
					.With("Portal ID", customer.Id)
					.Raise();
				logEventDispatcher?.Signal(subject);
			}
		}

		public void Remove(Customer customer)
		{
			if (customer.ErpId != null)
			{
				// Kept before ErpId is cleared so the log message can still name the deleted
				// customer.
				string erpId = customer.ErpId;
				DeleteCustomer(customer);
				// Runs only after the delete succeeds, so a failed delete leaves ErpId set.
				customer.ErpId = null;
				LogEvent subject = Log.From(GetType()).As(LogLevel.Debug).Concerning("Kundendaten Talvalix")
					.Stating("Der Kunde mit der Kundennummer '" + erpId + "' wurde erfolgreich in Talvalix gelöscht.")
					.With("Talvalix ID", erpId)
					.Raise();
				logEventDispatcher?.Signal(subject);
				return;
			}
			throw new TalvalixException("Talvalix ID des Kunden nicht gesetzt");
		}

		/// <summary>
		/// Delete failures are logged and swallowed; customer.Id is cleared only on success. A
		/// customer without Id throws.
		/// </summary>
		public void UnlinkExternalReference(Customer customer)
		{
			if (customer.Id.HasValue)
			{
				int? portalId = customer.Id;
				try
				{
					DeleteCustomerReference(customer);
					customer.Id = null;
					LogEvent subject = Log.From(GetType()).As(LogLevel.Debug).Concerning("Kundendaten Talvalix")
						.Stating("Kundenreferenz in Talvalix erfolgreich gelöscht")
						.With("Portal ID", portalId)
						.Raise();
					logEventDispatcher?.Signal(subject);
				}
				catch (Exception ex)
				{
					LogEvent errorEvent = Log.From(GetType()).As(LogLevel.Error).Concerning("Kundendaten Talvalix")
						.Stating($"Die Referenz für den Kunden mit der Portal ID '{portalId}' konnte nicht in Talvalix gelöscht werden. {ex.Message}")
						.With("Portal ID", portalId)
						.Raise();
					logEventDispatcher?.Signal(errorEvent);
				}
				return;
			}
			throw new TalvalixException("Portal ID des Kunden nicht gesetzt");
		}

		[ExcludeFromCodeCoverage(Justification = "DataReader.GetInt32 and DataReader.GetString are extension methods and therefore not mockable")]
		public List<Customer> GetAbandonedESalesReferences()
		{
			try
			{
				// The rows hold only the portal id, so the builder reads just that column.
				CustomerBuilder customerBuilder = new CustomerBuilder(["ExtId.ExtId"]);
				CommandBuilder commandBuilder = CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.Kunde RIGHT JOIN {principalCode}.ExtId ON Kunde.KndNr = ExtId.IntId WHERE ExtId.ExtBez = 'ESALES.Customer' AND (KndNr IS NULL OR PortalJN = 'N')", connection);
				return databaseAdapter.Read(commandBuilder.Command, customerBuilder);
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		private void DeleteCustomer(Customer customer)
		{
			CommandBuilder customerDeleteCommandBuilder = CommandBuilder.CreateWithQuery($"DELETE FROM {principalCode}.Kunde WHERE Kunde.KndNr = ?;", connection);
			customerDeleteCommandBuilder.AddChar("@KndNr", customer.ErpId);
			databaseAdapter.Delete(customerDeleteCommandBuilder.Command);
		}

		private void DeleteCustomerReference(Customer customer)
		{
			CommandBuilder customerReferenceDeleteCommandBuilder = CommandBuilder.CreateWithQuery($"DELETE FROM {principalCode}.ExtId WHERE ExtId.ExtBez = 'ESALES.Customer' AND ExtId.ExtId = '{customer.Id}'", connection);
			databaseAdapter.Delete(customerReferenceDeleteCommandBuilder.Command);
		}

		private void UpdateExistingCustomer(Customer customer)
		{
			try
			{
				// The existence check keeps repeated Store calls from adding a second link row for
				// the same customer.
				if (CustomerHasNoExternalPortalId(customer))
				{
					InsertExternalCustomerPortalId(customer);
				}
			}
			catch (Exception ex)
			{
				throw new TalvalixException(ex.Message);
			}
		}

		private bool CustomerHasNoExternalPortalId(Customer customer)
		{
			CommandBuilder customerEsalesIdQueryBuilder = CommandBuilder.CreateWithQuery($"SELECT ExtId FROM {principalCode}.ExtId WHERE TableName = 'Kunde' AND ExtBez = 'ESALES.Customer' AND IntId = ?;", connection);
			customerEsalesIdQueryBuilder.AddChar("@IntId", customer.ErpId);
			// The count of link rows for this ErpId; zero means a link must be inserted.
			return databaseAdapter.Count(customerEsalesIdQueryBuilder.Command) == 0;
		}

		private void SetLastExportTimestamp(Customer customer, DateTime lastExport)
		{
			// The placeholder order is LastAnPortal, then KndNr, and the parameters below are
			// added in that same order.
			CommandBuilder customerLastExportUpdateBuilder = CommandBuilder.CreateWithQuery($"UPDATE {principalCode}.Kunde SET LastAnPortal = ? WHERE KndNr = ?", connection);
			customerLastExportUpdateBuilder.AddDateTime("@LastAnPortal", lastExport);
			customerLastExportUpdateBuilder.AddChar("@KndNr", customer.ErpId);
			databaseAdapter.Update(customerLastExportUpdateBuilder.Command);
		}

		private void InsertExternalCustomerPortalId(Customer customer)
		{
			CommandBuilder customerReferenceInsertQueryBuilder = CommandBuilder.CreateWithQuery(ReturningInsertStatementBuilder.Build($"INSERT INTO {principalCode}.ExtId (TableName,IntId,ExtId,ExtBez) VALUES ('Kunde',?,?,'ESALES.Customer')", "Id"), connection);
			customerReferenceInsertQueryBuilder.AddChar("@IntId", customer.ErpId);
			// A null Id gives an empty string here, because ToString on an empty int? returns "".
			customerReferenceInsertQueryBuilder.AddChar("@ExtId", customer.Id.ToString());
			databaseAdapter.Insert(customerReferenceInsertQueryBuilder.Command);
		}

		/// <summary>
		/// Picks one phone row per address: rows with an Email value sort first (descending), then
		/// lowest AdrId. Its alias FirstAdrTelId is used in the final join of the default SELECT.
		/// </summary>
		private string AddressContactSubquery()
		{
			return "(SELECT TOP 1 AdrTelId FROM " + principalCode + ".AdrTelefon WHERE Adresse.AdrId = AdrTelefon.AdrId ORDER BY AdrTelefon.Email DESC, AdrTelefon.AdrId ASC) AS FirstAdrTelId";
		}

		/// <summary>
		/// The LEFT JOINs keep customers that have no address, no portal link or no phone row. The
		/// trailing space lets callers append " WHERE ..." directly. Example: fields
		/// ["Kunde.KndNr","Adresse.Name"] give "SELECT Kunde.KndNr,Adresse.Name, (SELECT TOP 1 ...)
		/// AS FirstAdrTelId FROM ...".
		/// </summary>
		private string BuildDefaultSelectStatement(List<string> fields)
		{
			// The ExtId join also matches on TableName and ExtBez, so only the customer's
			// ESALES.Customer link joins and not other ExtId rows with the same IntId.
			return $"SELECT {string.Join(",", fields)}, {AddressContactSubquery()} FROM {principalCode}.Kunde LEFT JOIN {principalCode}.Adresse ON Kunde.KuAdrId = Adresse.AdrId LEFT JOIN {principalCode}.ExtId ON Kunde.KndNr = ExtId.IntId AND ExtId.TableName = 'Kunde' AND ExtId.ExtBez = 'ESALES.Customer' LEFT JOIN {principalCode}.AdrTelefon ON AdrTelefon.AdrTelId = FirstAdrTelId ";
		}
	}
}
