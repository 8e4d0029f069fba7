/*
 * Synchronizes delivery addresses between the local repository and the portal API connector:
 * changed local addresses are created or updated in the portal, portal addresses without an ERP id
 * are imported locally and written back, and portal entries whose local counterparts are abandoned
 * are deleted there. Outbound and delete work runs per address as Tasks collected in the shared
 * tasks list and handed to the batch helper, while imports are awaited one after another. A
 * failure on a single address is logged, and where one side was already written, the code tries to
 * undo it. Cancellation stops new work from being queued and is raised only after the queued tasks
 * have been waited for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;
using Newtonsoft.Json.Serialization;

namespace Gartenia.VelroNex.Core.Service
{
	/// <summary>
	/// DeliveryAddressService implementiert das <see cref="IDeliveryAddressService"/> Interface
	/// </summary>
	public class DeliveryAddressService : IDeliveryAddressService
	{
		#region private class members
		/// <summary>
		/// Lokale Referenz auf die Klasse <see cref="IDeliveryAddressRepository"/>, die auf Ebene der Controller zur Verfügung gestellt wird
		/// </summary>
		private readonly IDeliveryAddressRepository mRepository;

		/// <summary>
		///  Der verwendete <see cref="IAddressApiConnector{TAddress}"/> kapselt die reine API-Anbindung.
		/// </summary>
		private readonly IAddressApiConnector<DeliveryAddress> mConnector;

		/// <summary>
		///  Dispatcher zum Senden von Logmeldungen wie bspw. für das GUI
		/// </summary>
		private readonly IEventDispatcher<LogEvent> logEventDispatcher;

		/// <summary>
		/// Required helper that waits on the shared tasks list and provides the retry wrapper used
		/// for connector calls.
		/// </summary>
		private readonly TaskBatchExecuter taskHelper;

		/// <summary>
		/// Reference time written as the last export time of every address stored after a portal
		/// create or update, including the updates made during imports.
		/// </summary>
		private DateTime transmissionExecutionDateTime;
		/// <summary>
		/// Shared by TransmitAllAddresses and RemoveAbandonedAddresses and never cleared here, so
		/// tasks from an earlier call remain in it.
		/// </summary>
		private readonly List<Task> tasks;
		#endregion

		/// <summary>
		/// Konstruktor DeliveryAddressService
		/// </summary>
		/// <param name="repository">Repository für den Zugriff auf die Lieferadresse.</param>
		/// <param name="connector">API-Connector welcher für den Zugriff auf die eSales-API verantwortlich ist.</param>
		public DeliveryAddressService(IDeliveryAddressRepository repository, IAddressApiConnector<DeliveryAddress> connector)
		{
			mRepository = repository;
			mConnector = connector;
			// Optional, so it may be null; every Signal call below goes through ?. for that
			// reason.
			this.logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
			this.taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
			this.tasks = new List<Task>();
		}

		public void TransmitAllAddresses(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
		{
			// Taken before the addresses are loaded and passed to every Store call as
			// setLastExportTo, so all addresses of one run share the same reference time.
			this.transmissionExecutionDateTime = DateTime.Now;
			// Selects addresses whose customer has PortalJN = 'J' and that were never exported or
			// were updated after their last export.
			List<DeliveryAddress> addresses = mRepository.GetAllMatching("Kunde.PortalJN = 'J' AND (LOrt.LastAnPortal IS NULL OR LOrt.LastAnPortal < LOrt.UpdDatum)");
			cancellationToken?.ThrowIfCancellationRequested();
			
			// The total equals the number of loaded addresses, and each queued task calls Step
			// once, so the bar reaches 100% even when addresses fail.
			progressReporter?.SetTotalSteps((uint)addresses.Count);
			progressReporter?.Reset();

			var initiateMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Es wurden {addresses.Count} Lieferorte geladen, die an das Portal zu übertragen sind.").Raise();
			this.logEventDispatcher?.Signal(initiateMessage);

			foreach (DeliveryAddress address in addresses)
			{
				if (cancellationToken?.IsCancellationRequested == true)
					break;

				// A missing portal Id means the address is not in the portal yet and must be
				// created; otherwise the existing entry is updated.
				if (address.Id == null)
				{
					this.tasks.Add(Task.Run(async () =>
					{
						await TransmitNewAddress(address);
						// Both transmit methods catch their own exceptions, so Step also runs for
						// addresses that failed.
						progressReporter?.Step();
					}));
				}
				else
				{
					this.tasks.Add(Task.Run(async () =>
					{
						await TransmitAddressUpdate(address);
						progressReporter?.Step();
					}));
				}
				
				// Called after every addition with a limit of 10, then again with no limit after
				// the loop, so tasks started before a cancellation still finish before the
				// exception is thrown.
				this.taskHelper.WaitForTaskListToComplete(this.tasks, 10);
			}

			this.taskHelper.WaitForTaskListToComplete(this.tasks);
			cancellationToken?.ThrowIfCancellationRequested();
		}

		public async Task RequestAllAddresses(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
		{
			// The portal is asked only for entries with a null erp_id; the per-address check below
			// still skips any that arrive with an ERP id.
			List<DeliveryAddress> addresses = await mConnector.GetAll("erp_id==null");
			cancellationToken?.ThrowIfCancellationRequested();
			
			progressReporter?.SetTotalSteps((uint)addresses.Count);
			progressReporter?.Reset();

			var initiateMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Es wurden {addresses.Count} Lieferorte vom Portal abgerufen, die in Talvalix zu importieren sind.").Raise();
			this.logEventDispatcher?.Signal(initiateMessage);

			// Imports are awaited one at a time rather than queued, and cancellation is not
			// checked inside this loop.
			foreach (DeliveryAddress address in addresses)
			{
				if (string.IsNullOrEmpty(address.ErpId))
				{
					await StoreRequestedAddress(address);
					progressReporter?.Step();
				}
				else
				{
					var skipMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating("Der Lieferort wurde übersprungen, da dieser bereits eine Talvalix Referenz besitzt.").With("Portal ID", address.Id).With("Talvalix ID", address.ErpId).Raise();
					this.logEventDispatcher?.Signal(skipMessage);
					// Skipped addresses also count as a step so that the progress total matches
					// the fetched count.
					progressReporter?.Step();
				}
			}
		}

		public void RemoveAbandonedAddresses(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
		{
			List<DeliveryAddress> abandonedAddresses = mRepository.GetAbandonedESalesReferences();
			cancellationToken?.ThrowIfCancellationRequested();

			progressReporter?.SetTotalSteps((uint)abandonedAddresses.Count);
			progressReporter?.Reset();
			
			foreach (DeliveryAddress deletedAddress in abandonedAddresses)
			{
				// If the portal delete fails for good, the exception stops this task before
				// UnlinkExternalReference and Step, so the local reference stays linked.
				this.tasks.Add(Task.Run(async () =>
				{
					await DeleteESalesDeliveryAddress(deletedAddress);
					mRepository.UnlinkExternalReference(deletedAddress);
					progressReporter?.Step();
				}));
                
				this.taskHelper.WaitForTaskListToComplete(this.tasks, 10);

				// Checked only after the delete task has been queued, so the address that was
				// current at cancellation is still processed.
				if (cancellationToken?.IsCancellationRequested == true)
					break;
			}
			
			this.taskHelper.WaitForTaskListToComplete(this.tasks);
			cancellationToken?.ThrowIfCancellationRequested();
		}

		private async Task DeleteESalesDeliveryAddress(DeliveryAddress localAddress)
		{
			// The delete is wrapped in a retry for RecoverableEndpointException with a limit of 5
			// and the default delay; any other exception, or a final failure, reaches the caller.
			await TaskBatchExecuter.RetryOnExceptionAsync<RecoverableEndpointException>(5, () => this.mConnector.Delete(localAddress), TaskBatchExecuter.DefaultDelayPerAttempt);
			var deleteMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{localAddress.Name}' wurde im Portal gelöscht, da er in Talvalix nicht mehr existiert.").With("Portal ID", localAddress.Id).Raise();
			this.logEventDispatcher?.Signal(deleteMessage);
		}

		/// <summary>
		/// Exceptions are never rethrown. A failure is logged as a warning and then handed to
		/// onFailure with the address that was sent, which is awaited.
		/// </summary>
		private async Task TransmitAddressUpdate(DeliveryAddress address, Func<DeliveryAddress?, Task> onFailure = null)
		{
			try
			{
				// The model returned by Update is the one stored, not the address that was sent,
				// so local data is taken from the portal's response.
				DeliveryAddress partialModel = await TaskBatchExecuter.RetryOnExceptionAsync<DeliveryAddress, RecoverableEndpointException>(5, () => { return this.mConnector.Update(address, new JsonSerializationBehavior { ContractResolver = new NullValueInclusionContractResolver("ErpId") }); }, TaskBatchExecuter.DefaultDelayPerAttempt);
				// Runs only after a successful update, so a failed update leaves the last export
				// time unchanged and the address is selected again on the next run.
				mRepository.Store(entity: partialModel, setLastExportTo: this.transmissionExecutionDateTime);
				var successMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' wurde im Portal aktualisiert.").With("Talvalix ID", address.ErpId).With("Portal ID", address.Id).Raise();
				this.logEventDispatcher?.Signal(successMessage);
			}
			catch (Exception exception)
			{
				var failMessage = Log.From(GetType()).As(LogLevel.WARN).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' konnte im Portal nicht aktualisiert werden. {exception.Message}").With("Talvalix ID", address.ErpId).AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.").Raise();
				this.logEventDispatcher?.Signal(failMessage);
				// With no callback, the ?? falls back to a completed task so the await still
				// works.
				await (onFailure?.Invoke(address) ?? Task.CompletedTask);
			}
		}

		private async Task TransmitNewAddress(DeliveryAddress address)
		{
			// Declared outside the try so the catch can tell whether the portal entry already
			// exists and needs to be rolled back.
			DeliveryAddress? createdESalesAddress = null;

			try
			{
				createdESalesAddress = await TaskBatchExecuter.RetryOnExceptionAsync<DeliveryAddress, RecoverableEndpointException>(5, () => this.mConnector.Create(address), TaskBatchExecuter.DefaultDelayPerAttempt);
				// A null result or a result without an Id is treated as failure; the catch then
				// sees a non-null object whose Id is null, and RemoveTransmittedAddress skips the
				// delete.
				if (createdESalesAddress?.Id == null)
					throw new ServiceException("Keine ID vom Portal zurückgemeldet");

				mRepository.Store(entity: createdESalesAddress, setLastExportTo: this.transmissionExecutionDateTime);
                
				var successMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' wurde erfolgreich an das Portal übertragen.").With("Talvalix ID", address.ErpId).With("Portal ID", createdESalesAddress.Id).Raise();
				this.logEventDispatcher?.Signal(successMessage);
			}
			catch (Exception failure)
			{
				// Reached with a created entry when the local Store fails after the portal create;
				// the portal entry is deleted so the two sides do not diverge.
				if (createdESalesAddress != null)
					await RemoveTransmittedAddress(createdESalesAddress);

				var failMessage = Log.From(GetType()).As(LogLevel.WARN).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' konnte nicht an das Portal übertragen werden. {failure.Message}").With("Talvalix ID", address.ErpId).AsReportableWith("Sofern Fehler während der API-Kommunikation aufgetreten sind, beheben Sie diese wenn möglich.").Raise();
				this.logEventDispatcher?.Signal(failMessage);
			}
		}
		
		private async Task StoreRequestedAddress(DeliveryAddress address)
		{
			try
			{
				// Corrected before storing, so the local record holds the corrected street and the
				// update sent back to the portal includes it.
				AutocorrectStreetname(address);
				mRepository.Store(address);
				if (string.IsNullOrEmpty(address.ErpId)) // Sollte durch vorherige Prüfung eigentlich nicht mehr passieren, dennoch sicherheitshalber.
					throw new ServiceException("Es wurde keine ID vergeben.");

				var successMessage = Log.From(GetType()).As(LogLevel.INFO).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' wurde in Talvalix erfolgreich importiert.").With("Talvalix ID", address.ErpId).With("Portal ID", address.Id).Raise();
				this.logEventDispatcher?.Signal(successMessage);
				// Writes the locally assigned ERP id back to the portal. If that fails, the new
				// local record is removed and one more update is tried without a callback, so a
				// second failure only logs a warning and does not recurse.
				await TransmitAddressUpdate(address, onFailure: async (rejectedAddress) =>
				{
					RemoveStoredAddress(rejectedAddress);

					var cleanupErrorMessage = Log.From(GetType()).As(LogLevel.ERROR).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{rejectedAddress.Name}' konnte nicht in Talvalix angelegt werden. Beim anschließenden Versuch die ERP-ID im Portal zurückzusetzen ist ein Fehler aufgetreten.").With("Talvalix ID", rejectedAddress.ErpId).With("Portal ID", rejectedAddress.Id).Raise();
					this.logEventDispatcher?.Signal(cleanupErrorMessage);

					await TransmitAddressUpdate(rejectedAddress);
				});
			}
			catch (Exception failReason)
			{
				// Failures in street correction, Store or the ERP id check end here, before any
				// portal update is attempted.
				var failMessage = Log.From(GetType()).As(LogLevel.WARN).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{address.Name}' konnte nicht in Talvalix erstellt werden. {failReason.Message}").With("Portal ID", address.Id).Raise();
				this.logEventDispatcher?.Signal(failMessage);
			}
		}
		
		private static void AutocorrectStreetname(DeliveryAddress address)
		{
			// The replacements are case-sensitive and run in order, so "Haupt Str. 5" becomes
			// "Haupt Straße 5", "Hauptstr. 5" becomes "Hauptstraße 5" and "Marktpl." becomes
			// "Marktplatz"; a null street stays null because ?. short-circuits the whole chain.
			address.Street = address.Street?.Replace(" Str.", " Straße").Replace("str.", "straße").Replace(" Pl.", " Platz").Replace("pl.", "platz");
		}
		
		private void RemoveStoredAddress(DeliveryAddress address)
		{
			try
			{
				// Without an ERP id, nothing was stored locally, so there is nothing to remove.
				if (!string.IsNullOrEmpty(address.ErpId))
					mRepository.Remove(address);
			}
			catch (Exception failure)
			{
				var failMessage = Log.From(GetType()).As(LogLevel.WARN).Concerning("Adressdatenabgleich").Stating($"Der neu aus dem Portal importierte Lieferort mit der Bezeichnung '{address.Name}' konnte nach einem Fehler während des Importes nicht aus Talvalix gelöscht werden. {failure.Message}").With("Portal ID", address.ErpId).Raise();
				this.logEventDispatcher?.Signal(failMessage);
			}
		}

		
		private async Task RemoveTransmittedAddress(DeliveryAddress createdESalesAddress)
		{
			try
			{
				// A single delete attempt with no retry; failures are only logged, and the message
				// asks for the entry to be removed by hand.
				if (createdESalesAddress?.Id != null)
					await mConnector.Delete(createdESalesAddress);
			}
			catch (Exception failure)
			{
				var failMessage = Log.From(GetType()).As(LogLevel.WARN).Concerning("Adressdatenabgleich").Stating($"Der Lieferort mit der Bezeichnung '{createdESalesAddress.Name}' konnte nicht aus dem Portal gelöscht werden. {failure.Message}").With("Portal ID", createdESalesAddress.Id).AsReportableWith("Löschen Sie den Lieferort, sofern vorhanden, manuell aus dem Portal.").Raise();
				this.logEventDispatcher?.Signal(failMessage);
			}
		}
	}
}
