/*
 * Fluent result that handlers return. Containing stores the response envelope, and
 * IndicatingTermination flags that the connection should end afterwards. Both methods change the
 * same instance and return it.
 */
using Gartenia.VelroNex.Protocol.Messages;

namespace Gartenia.VelroNex.WorkerService.MessageHandling.Api;

public class EnvelopeHandlingResult
{
    /// <summary>
    /// Stays null unless Containing is called.
    /// </summary>
    public Envelope ResponseEnvelope { get; private set; }
    public bool TerminateConnection { get; private set; }

    public EnvelopeHandlingResult Containing(Envelope response)
    {
        ResponseEnvelope = response;
        return this;
    }

    public EnvelopeHandlingResult IndicatingTermination()
    {
        TerminateConnection = true;
        return this;
    }
}
