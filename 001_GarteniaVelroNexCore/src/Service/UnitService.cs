/*
 * Links ERP units to the portal's units and clears links whose portal unit is gone.
 * RequestAllUnits loads every ERP unit and every portal unit, then lets StoreUnit match each
 * portal unit against the ERP list, copying the portal Id onto matches and storing them; matched
 * ERP units are removed from that list, so whatever remains is reported by
 * WarnAboutUnmappedTalvalixUnits. UnlinkOrphanedUnits starts one unlink task per abandoned ERP
 * reference in the shared tasks list. Outcomes are logged through an optional dispatcher.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.Core.Service.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.Util.Events;
using Gartenia.Util.ProgressReporting;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using Gartenia.Util.Tasks;

namespace Gartenia.VelroNex.Core.Service
{
    public class UnitService : IUnitService
    {
        private IUnitRepository repository;
        private IUnitApiConnector connector;
        private readonly IEventDispatcher<LogEvent> logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>();
        private readonly TaskBatchExecuter taskHelper = ServiceResolver.ResolveRequired<TaskBatchExecuter>();
        private readonly List<Task> tasks = new List<Task>();

        public UnitService(IUnitRepository repository, IUnitApiConnector connector)
        {
            this.repository = repository;
            this.connector = connector;
        }

        public async Task RequestAllUnits(CancellationToken? cancellationToken = null, IProgressReporter progressReporter = null)
        {
            List<Unit> talvalixUnits = repository.GetAll();
            
            cancellationToken?.ThrowIfCancellationRequested();

            // Both lists are loaded before any matching starts; the progress total is the number
            // of portal units.
            List<Unit> eSalesUnits = await connector.GetAll();

            cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)eSalesUnits.Count);
            progressReporter?.Reset();

            var logEvent = Log.From(GetType())
                    .As(LogLevel.Information)
                    .Concerning("Stammdatenabgleich")
                    .Stating($"Es wurden {eSalesUnits.Count} Einheiten vom Portal abgerufen, die in Talvalix zu referenzieren sind.")
                    .Raise();
            logEventDispatcher?.Signal(logEvent);

            foreach (Unit eSalesUnit in eSalesUnits)
            {
                // Unlike the other loops, cancellation here throws at once, so
                // WarnAboutUnmappedTalvalixUnits is skipped.
                cancellationToken?.ThrowIfCancellationRequested();
                // StoreUnit shrinks talvalixUnits as it matches, so later portal units only see
                // ERP units not yet taken.
                StoreUnit(eSalesUnit, talvalixUnits);
                progressReporter?.Step();
            }

            // Only ERP units that no portal unit matched are left in the list at this point.
            WarnAboutUnmappedTalvalixUnits(talvalixUnits);
        }

        public async Task UnlinkOrphanedUnits(CancellationToken? cancellationToken, IProgressReporter progressReporter = null)
        {
            List<Unit> orphanedTalvalixUnitsWithESalesReference = repository.GetAbandonedESalesReferences();

            cancellationToken?.ThrowIfCancellationRequested();

            progressReporter?.SetTotalSteps((uint)orphanedTalvalixUnitsWithESalesReference.Count);
            progressReporter?.Reset();

            foreach (Unit orphanedUnit in orphanedTalvalixUnitsWithESalesReference)
            {
                // The task has no exception handling: an unlink that throws ends that task
                // faulted, and progress is not stepped for it.
                tasks.Add(Task.Run(async () => {
                    repository.UnlinkExternalReference(orphanedUnit);
                    progressReporter?.Step();

                }));

                taskHelper.WaitForTaskListToComplete(tasks, 10);

                // Checked after the task is added, so the current unit is already started when the
                // loop stops; the throw comes only after the final wait call.
                if (cancellationToken?.IsCancellationRequested == true)
                {
                    break;
                }
            }

            taskHelper.WaitForTaskListToComplete(tasks, 0);
            cancellationToken?.ThrowIfCancellationRequested();
        }

        private void StoreUnit(Unit eSalesUnit, List<Unit> talvalixUnits)
        {
            bool matchingTalvalixUnitHasBeenFound = false;
            for (var i = 0; i < talvalixUnits.Count; i++)
            {
                Unit talvalixUnit = talvalixUnits[i];

                // A match on either the short name or the AvaL ID is enough, and the loop goes on
                // afterwards, so one portal unit can be linked to several ERP units.
                if (eSalesUnit.Short == talvalixUnit.Short || eSalesUnit.AvalId == talvalixUnit.AvalId)
                {
                    // Removing and decrementing keeps the next element from being skipped: with
                    // [A, B, C] and B matching at i = 1, i becomes 0, the loop raises it to 1, and
                    // C is checked next. Removal happens before the store, so a unit whose store
                    // fails is not listed as unmapped later.
                    talvalixUnits.RemoveAt(i--);
                    matchingTalvalixUnitHasBeenFound = true;
                    try
                    {
                        // Set on the in-memory ERP unit before Store, and it stays set even if
                        // Store throws.
                        talvalixUnit.Id = eSalesUnit.Id;
                        repository.Store(talvalixUnit);
                        var logEvent = Log.From(GetType())
                            .As(LogLevel.Information)
                            .Concerning("Stammdatenabgleich")
                            .Stating($"Die Einheit wurde erfolgreich in Talvalix referenziert.")
                            .With("Talvalix Unit", talvalixUnit.Short)
                            .With("Portal Unit", eSalesUnit.Short)
                            .Raise();

                        logEventDispatcher?.Signal(logEvent);
                    }
                    catch (Exception ex)
                    {
                        var logError = Log.From(GetType())
                            .As(LogLevel.Fatal)
                            .Concerning("Stammdatenabgleich")
                            .Stating($"Die Einheit mit der Bezeichnung '{eSalesUnit.Short}' konnte in Talvalix nicht referenziert werden. {ex.Message}")
                            .With("Existing Talvalix Unit", talvalixUnit.Short)
                            .With("Portal Unit", eSalesUnit.Short)
                            .Raise();

                        logEventDispatcher?.Signal(logError);
                    }
                }
            }

            // The reportable text tells the user to enter the portal's AvaL-ID on the ERP unit
            // named like this portal unit.
            if (!matchingTalvalixUnitHasBeenFound)
            {
                LogEvent nonExistingErpUnitEvent = Log.From(GetType())
                    .As(LogLevel.Warning)
                    .Concerning("Stammdatenabgleich")
                    .Stating($"Die Einheit '{eSalesUnit.Short}' wurde in Talvalix nicht gefunden.")
                    .With("Portal Unit", eSalesUnit.Short)
                    .AsReportableWith($"Hinterlegen Sie dazu in Talvalix an der Einheit '{eSalesUnit.Short}' die im Portal befindliche AvaL-ID der entsprechenden Einheit.")
                    .Raise();

                logEventDispatcher?.Signal(nonExistingErpUnitEvent);
            }
        }

        private void WarnAboutUnmappedTalvalixUnits(List<Unit> unmappedTalvalixUnits)
        {
            // Nothing is logged when every ERP unit was matched.
            if (unmappedTalvalixUnits.Count == 0)
            {
                return;
            }

            // For example, remaining units with short names kg and m give "kg, m" and a count of 2
            // in the message.
            var talvalixUnitIds = string.Join(", ", unmappedTalvalixUnits.Select(u => u.Short).ToArray());

            var logEvent = Log.From(GetType())
                .As(LogLevel.Warning)
                .Concerning("Stammdatenabgleich")
                .Stating($"{unmappedTalvalixUnits.Count} Talvalix Einheiten konnte keiner Einheit im Portal zugeordnet werden.")
                .With("Talvalix Unit IDs", talvalixUnitIds)
                .Raise();

            logEventDispatcher?.Signal(logEvent);
        }
    }
}
