namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Result validation exception.
/// </summary>
public class ResultValidationException : System.Exception
{
    /// <summary>
    ///     Gets the user-friendly instructions message.
    /// </summary>
    public string? Hint { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ResultValidationException"/> class.
    /// </summary>
    /// <param name="message">The exception reason</param>
    /// <param name="hint">What to do to fix</param>
    public ResultValidationException(string? message = null, string? hint = null) : base(message) => this.Hint = hint;
}
