using System;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
/// Exception class for Talvalix Database errors.
/// </summary>
public class TalvalixDBException : Exception
{
    /// <summary>
    /// Constructor for TalvalixDBException with a message.
    /// </summary>
    public TalvalixDBException(string message) : base(message)
    {
    }

    /// <summary>
    /// Constructor for TalvalixDBException with a message and an inner exception.
    /// </summary>
    public TalvalixDBException(string message, Exception inner) : base(message, inner)
    {
    }
}
