/*
 * Defines an exception that carries a message and, optionally, the inner exception that caused it.
 */
using System;

namespace Gartenia.VelroNex.Core.Talvalix;

public class TalvalixException : Exception
{
    public TalvalixException(string message)
        : base(message)
    {

    }

    public TalvalixException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
