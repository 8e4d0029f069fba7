/*
 * Message-only exception; the base connector creates one per error found in an API response.
 */
namespace Gartenia.VelroNex.Core.ESales
{
    public class ConnectorException : Exception
    {
        public ConnectorException(string message) : base(message) { }
    }
}
