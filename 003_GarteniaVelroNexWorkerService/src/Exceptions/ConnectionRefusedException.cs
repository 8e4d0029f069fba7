/*
 * Exception with an optional message, thrown by the client handler when the opening handshake is
 * refused.
 */
using System;

namespace Gartenia.VelroNex.WorkerService.Exceptions;

public class ConnectionRefusedException : Exception
{
    public ConnectionRefusedException(string? message = null) : base(message)
    {
    }
}
