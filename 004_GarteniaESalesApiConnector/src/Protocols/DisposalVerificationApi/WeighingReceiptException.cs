/*
 * Exception that carries only a message and adds no members.
 */
namespace Gartenia.ESales.ApiConnector.Protocols.DisposalVerificationApi;

public class WeighingReceiptException(string message) : Exception(message)
{
}
