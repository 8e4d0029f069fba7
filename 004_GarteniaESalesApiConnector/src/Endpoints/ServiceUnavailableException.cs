/*
 * EndpointException subtype with a message constructor, rethrown unchanged by the delete methods
 * of OrderApi and ResourceApi.
 */
namespace Gartenia.ESales.ApiConnector.Endpoints;

/// <summary>
/// Service Unavailable Exception
/// </summary>
public class ServiceUnavailableException : EndpointException
    {
        public ServiceUnavailableException(string message) 
            : base(message)
        {
        }
    }
