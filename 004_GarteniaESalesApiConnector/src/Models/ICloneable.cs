namespace Gartenia.ESales.ApiConnector.Models;

/// <summary>
/// Mirrors the <see cref="System.ICloneable"/> interface to allow for generics
/// </summary>
/// <typeparam name="T"></typeparam>
public interface ICloneable<T> where T : class
{
    /// <summary>
    /// Returns a new instance of T.
    /// </summary>
    T Clone();
}
