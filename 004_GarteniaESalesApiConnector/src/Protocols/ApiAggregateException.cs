/*
 * Aggregate exception whose message combines a fixed prefix with the messages of all its inner
 * exceptions.
 */
using System;
using System.Collections.Generic;

namespace Gartenia.ESales.ApiConnector.Protocols;

public class ApiAggregateException : AggregateException
{
    public ApiAggregateException(IEnumerable<Exception> innerExceptions) : base(innerExceptions) { }
    
    /// <summary>
    /// The message is built each time it is read. With inner messages "A" and "B" it is the prefix
    /// + ": A; B". With no inner exceptions it is only the prefix.
    /// </summary>
    public override string Message
    {
        get
        {
            var message = "Die API des Portals hat ein Problem gemeldet";
            if (InnerExceptions.Count > 0)
            {
                message += ": ";
                for (int i = 0; i < InnerExceptions.Count; i++)
                {
                    message += InnerExceptions[i].Message;
                    if (i < InnerExceptions.Count - 1)
                    {
                        message += "; ";
                    }
                }
            }

            return message;
        }
    }
}
