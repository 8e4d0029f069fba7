/*
 * Lists its fields, builds a result from a data reader, and validates results through a settable
 * validator.
 */
using System.Data;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface IResultBuilder<TResult>
{
    List<string> Fields();
    TResult Build(IDataReader reader);
    void Validate(TResult result);
    void SetResultValidator(IResultValidator<TResult> validator);
}
