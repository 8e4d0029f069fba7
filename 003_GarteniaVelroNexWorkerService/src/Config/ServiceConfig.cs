using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.WorkerService.Config.Api;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;
using System.Runtime.InteropServices;

namespace Gartenia.VelroNex.WorkerService.Config;

/// <summary>
/// Gibt die Möglichkeit, VelroNex, bzw. dessen WorkerService-Anteil, durch die ESales-API zu steuern. Damit die Einstellungen aber auch
/// aus dem E-Sales heraus geändert werden können, wird mit einem TalvaLix-Zwilling gearbeitet, um wenferstens die Änderungen auf Seiten von Client
/// bzw. ESales zu halten.
/// </summary>
/// 
/// <remarks>
/// Dass es sich um einen Zwilling handelt, geht schon daraus hervor, dass die Konfiguration als <see cref="ESalesControlledConfigEntry"/>, bestehend aus TalvaLix-Konfiguration,
/// sowie deren Pendant in ESales, vorgehalten wird.<br/>
/// Neben den Konditionen, unter denen die Konfiguration geladen bzw. aktualisiert werden soll, kennzeichnet <see cref="ServiceConfig"/> auch über
/// <see cref="ESalesControlledConfigEntry.ChangedSinceLastLoad"/> jene Konfigurationswerte, die seit dem letzten Laden gesetzt oder geändert wurden.
/// Entsprechend kann ein Speichern der Konfiguration durch <see cref="SaveBehavior"/>, ausgerichtet nach der Änderung, festgelegt werden.<br/>
/// Die Verfahren dafür (zur Verfügung stehend in <see cref="ServiceConfigSaveBehavior"/>) sind wie folgt:
/// <list type="bullet">
/// <item><term><see cref="ServiceConfigSaveBehavior.All"/></term><description>Alle Werte der Servicekonfiguration werden aktualisiert.</description></item>
/// <item><term><see cref="ServiceConfigSaveBehavior.OnlyChanged"/></term><description>Es werden lediglich Konfigurationswerte aktualisiert, die zuvor geändert wurden.</description></item>
/// </list>
/// </remarks>
public class ServiceConfig : IServiceConfig
{
    internal const string TrueLiteral = "True";
    internal const string FalseLiteral = "False";

    public ServiceConfigSaveBehavior SaveBehavior { get; set; }

    protected readonly IEventDispatcher<LogEvent> logEventDispatcher;

    protected List<ESalesControlledConfigEntry> executionConfig;

    /// <inheritdoc />
    public void Load()
    {
        // Any failure, including one partway through the loop, leaves entries read so far as
        // loaded and then forces both switches off below.
        try
        {
            // Wir holen eine Instanz des extern konfigurierten ESalesApiConnectors...
            IGarteniaESalesApiConnectorProvider connectorInstanceProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            var apiConnector = connectorInstanceProvider.Get().Result;

            var configApiConnector = ServiceResolver.ResolveRequired<IConfigApiConnector>(apiConnector);
            foreach (var configEntry in executionConfig)
            {
                var externalConfigValue = configApiConnector.Get(configEntry.SalesConfigPath, configEntry.SalesConfigKey).Result;
                // Only the exact string "1" counts as on; any other reply, null included, stores
                // "False", so the remote side must send "1" for a switch to be active.
                configEntry.Value = externalConfigValue == "1" ? TrueLiteral : FalseLiteral;
                // Loaded values match the remote side, so clearing the flag keeps an OnlyChanged
                // save from writing them straight back.
                configEntry.ChangedSinceLastLoad = false;
            }
        }
        catch (Exception ex)
        {
            logEventDispatcher?.Signal(Log.From(GetType()).Concerning("Servicekonfiguration").As(LogLevel.Error)
                .Stating($"Beim Laden der Servicekonfiguration trat ein Fehler auf. {ex.Message}").Raise());
            /*
             * Sollte keine Antwort möglich sein werden beide Configwerte auf false gesetzt da in diesem Fall davon ausgegangen
             * werden kann dass der Server nicht erreichbar ist und die Laufzeit sonst unnötig verlängert wird.
             */
            SetConfigValue(nameof(ServiceExecutionConfig.ExecuteJobs), false);
            SetConfigValue(nameof(ServiceExecutionConfig.ExecuteBaseDataJobWithNextCycle), false);
            // The forced values are no change of the operator's, so a later OnlyChanged save does
            // not write them back to the remote side.
            executionConfig.ForEach(entry => entry.ChangedSinceLastLoad = false);
        }
    }

    /// <inheritdoc />
    public TValue GetConfigValue<TValue>(string configKey)
    {
        var desiredEntry = executionConfig.Find(entry => entry.LocalConfigKey.Equals(configKey));

        if (desiredEntry == null)
        {
            throw new KeyNotFoundException($"The given key '{configKey}' is not present in the config.");
        }

        // A missing value yields the type's default for value types (false for bool); reference
        // types fall through to Convert.ChangeType, which returns null for a null value.
        if (typeof(TValue).IsValueType && desiredEntry.Value == null)
        {
            return default!;
        }

        // Values are stored as strings, so bool reads parse "True"/"False"; a string that does not
        // convert throws FormatException.
        return (TValue)Convert.ChangeType(desiredEntry.Value, typeof(TValue))!;
    }

    /// <inheritdoc />
    public void SetConfigValue(string configKey, object value)
    {
        var desiredEntry = executionConfig.Find(entry => entry.LocalConfigKey.Equals(configKey));

        if (desiredEntry == null)
        {
            throw new KeyNotFoundException($"The given key '{configKey}' is not present in the config.");
        }

        // Bools become "True"/"False" via ToString, matching the literals Save translates to
        // "1"/"0".
        desiredEntry.Value = value?.ToString();
        // Marked even when the new value equals the old one, so any set call leads to a write
        // under OnlyChanged.
        desiredEntry.ChangedSinceLastLoad = true;
    }

    /// <inheritdoc />
    public void Save()
    {
        try
        {
            // Wir holen eine Instanz des extern konfigurierten ESalesApiConnectors...
            IGarteniaESalesApiConnectorProvider connectorInstanceProvider = ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>();
            var apiConnector = connectorInstanceProvider.Get().Result;

            var configApiConnector = ServiceResolver.ResolveRequired<IConfigApiConnector>(apiConnector);
            foreach (var configEntry in executionConfig)
            {
                // Only the two literals are translated; any other string is sent unchanged, and
                // null stays null.
                var externalConfigValue = configEntry.Value switch
                {
                    FalseLiteral => "0",
                    TrueLiteral => "1",
                    _ => configEntry.Value
                };

                // The flag is cleared only after a successful update, so entries after a failed
                // one stay marked and are retried on the next save.
                if (SaveBehavior == ServiceConfigSaveBehavior.All || configEntry.ChangedSinceLastLoad)
                {
                    // Wait blocks until the remote update finishes, keeping writes in list order;
                    // its exception ends the loop and lands in the catch.
                    configApiConnector.Update(configEntry.SalesConfigPath, configEntry.SalesConfigKey, externalConfigValue).Wait();
                    configEntry.ChangedSinceLastLoad = false;
                }
            }
        }
        catch (Exception ex)
        {
            string eventMessage = $"Beim Speichern der Servicekonfiguration trat ein Fehler auf. {ex.Message}";
            var eventToDispatch = Log.From(GetType())
                .Concerning("Servicekonfiguration")
                .As(LogLevel.Error)
                .Stating(eventMessage)
                .Raise();

            // Errors are reported only through the dispatcher; if none is registered, a failed
            // save passes silently.
            logEventDispatcher?.Signal(eventToDispatch);
        }
    }

    /// <inheritdoc />
    public bool HasUnsavedChanges()
    {
        // True after any set call, except the forced fallback in Load, until a save clears the
        // flag.
        return executionConfig.Any(item => item.ChangedSinceLastLoad);
    }

    public ServiceConfig()
    {
        logEventDispatcher = ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>()!;

        // LocalConfigKey must be unique here, since lookups take the first match; both entries
        // share one remote path and differ by remote key.
        executionConfig =
        [
            new("talvalix/transfer/dataTransmission", "transmitData", nameof(ServiceExecutionConfig.ExecuteJobs)),
            new("talvalix/transfer/dataTransmission", "transmitBaseData", nameof(ServiceExecutionConfig.ExecuteBaseDataJobWithNextCycle))
        ];
    }
}

/// <summary>
/// Beschreibt den Zeitpunkt (den „Modus"), zu dem die <see cref="ServiceConfig"/> gelesen (geladen) werden soll.
/// </summary>
public enum ConfigLoadingStrategy
{
    /// <summary>
    /// Laden, wenn die Instanz erzeugt wird.<br/>
    /// Somit wird für einen Aufruf der <c>GetConfigValue</c>-Methode der Ziel-Konfigurationswert aus dem Cache bedient.
    /// </summary>
    Eager,
    /// <summary>
    /// Laden, wenn <c>GetConfigValue</c> aufgerufen wird.
    /// Die Konfiguration wird jedesmal aktualisiert, wenn sich der Benutzer den Wert holt.<br />
    /// Der Vorteil dieser Strategie ist, dass tatsächlich sichergestellt wird, dass man die aktuelle Konfiguration hat.
    /// Dies kann jedoch auch zur Laufzeiteinbuße führen, da man jedesmal erst eine Lesezugriff durchführt, bevor man den eigentlichen Wert erhalten kann.
    /// </summary>
    Lazy
}

public enum ServiceConfigSaveBehavior
{
    /// <summary>
    /// Die angegebene <see cref="IServiceConfig"/>-Instanz speichert nur Werte, deren Wert sich seit dem letzten Laden/Speichern geändert hat.
    /// </summary>
    OnlyChanged,
    /// <summary>
    /// Die angegebene <see cref="IServiceConfig"/>-Instanz speichert alle Werte, ungeachtet, ob sie sich geändert haben.
    /// </summary>
    All
}
