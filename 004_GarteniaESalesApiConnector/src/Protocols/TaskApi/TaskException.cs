/*
 * Exception that carries only a message, for task failures.
 */
using System;

namespace Gartenia.ESales.ApiConnector.Protocols.TaskApi;

public class TaskException : Exception
{
    public TaskException(string message) : base(message) { }
}
