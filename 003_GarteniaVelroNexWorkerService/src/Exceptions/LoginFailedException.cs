/*
 * Exception type with an optional message for a failed login.
 */
using System;

namespace Gartenia.VelroNex.WorkerService.Exceptions;

public class LoginFailedException : Exception
{
    public LoginFailedException(string? message = null) : base(message)
    {
    }
}
