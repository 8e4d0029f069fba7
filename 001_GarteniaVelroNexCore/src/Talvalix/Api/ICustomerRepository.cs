/*
 * Customer repository with a lookup that combines two filter strings, either of which may be null.
 */
using Gartenia.ESales.ApiConnector.Models.Customer;

namespace Gartenia.VelroNex.Core.Talvalix.Api;

public interface ICustomerRepository : IRepository<Customer>
{
    List<Customer> GetAllMatchingWithCombinedResults(string? primaryQueryFilterString, string? combineWithQueryFilterString);
}
