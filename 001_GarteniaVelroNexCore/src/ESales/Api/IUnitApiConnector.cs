/*
 * Returns all units through one asynchronous list call.
 */
using Gartenia.ESales.ApiConnector.Models.Catalog;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IUnitApiConnector
{
    Task<List<Unit>> GetAll();
}
