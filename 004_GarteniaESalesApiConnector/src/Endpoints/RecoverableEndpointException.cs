/*
 * EndpointException subtype that adds no members and passes its message straight to the base
 * constructor.
 */
namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Recoverable Endpoint Exception
/// </summary>
public class RecoverableEndpointException : EndpointException
    {
        public RecoverableEndpointException(string message) 
            : base(message)
        {
        }
    }
