using Gartenia.VelroNex.Protocol.Messages;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Api;

/// <summary>
/// Beschreibt die Schnittstelle, um via ESales an den TalvaLix-Client übertragene Kommandos entgegenzunehmen und deren Ausführung zu ermöglichen.
/// </summary>
public interface IEnvelopeHandler
{
    /// <summary>
    /// Prüft, ob die jeweilige <see cref="IEnvelopeHandler"/>-Instanz die ihr gereichte Nachricht bearbeiten kann.
    /// </summary>
    /// <param name="envelope">Nachricht, die wegen ihrer Zweckdienlichkeit zu überprüfen ist.</param>
    /// <returns><see langword="true"/>, wenn die Nachricht bearbeitet werden kann, sonst <see langword="false"/>.</returns>
    bool CanHandleMessage(Envelope envelope);

    /// <summary>
    /// Prüft (und führt) die allgemeinen Fälle ab, die mit der zu bearbeitenden Nachricht auftreten können, und schreibt diese Informationen in das zurückzugebende <see cref="EnvelopeHandlingResult"/>-Ergebnis.
    /// </summary>
    /// <param name="envelope">Nachricht, die bearbeitet werden soll und hauptsächliche Informationsquelle ist.</param>
    /// <returns>Das Ergebnis der Nachrichtenbearbeitung: Ob diese erfolgreich war, auf welche Art und Grund.</returns>
    EnvelopeHandlingResult Handle(Envelope envelope);
}
