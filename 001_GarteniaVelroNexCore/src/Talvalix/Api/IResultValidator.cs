/*
 * Checks one result; ProductValidator, for example, signals a failure by throwing.
 */
namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface IResultValidator<TResult>
{
    void Validate(TResult result);
}
