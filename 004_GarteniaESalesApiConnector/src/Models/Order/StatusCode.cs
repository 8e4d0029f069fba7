/*
 * Enumerates twenty order status codes, each tagged with a lowercase StringValue; with no explicit
 * numbers, declaration order sets the integers, New being 0 and OrderPlaced 19.
 */
namespace Gartenia.ESales.ApiConnector.Models.Order
{
    /// <summary>
    /// Inserting or reordering members shifts those integers wherever the numeric value is stored
    /// or compared.
    /// </summary>
    public enum StatusCode {
        [StringValue("new")]
        New,
        [StringValue("canceled")]
        Canceled,
        [StringValue("captured")]
        Captured,
        [StringValue("planned")]
        Planned,
        [StringValue("arranged")]
        Arranged,
        [StringValue("dispatched")]
        Dispatched,
        [StringValue("done")]
        Done,
        [StringValue("reviewed")]
        Reviewed,
        [StringValue("invoiced")]
        Invoiced,
        [StringValue("hidden")]
        Hidden,
        [StringValue("internal")]
        Internal,
        [StringValue("error")]
        Error,
        [StringValue("executed")]
        Executed,
        [StringValue("accepted")]
        Accepted,
        [StringValue("declined")]
        Declined,
        [StringValue("deleted")]
        Deleted,
        [StringValue("request")]
        Request,
        [StringValue("rejected")]
        Rejected,
        [StringValue("reopened")]
        Reopened,
        /// <summary>
        /// The only status string here written in snake_case.
        /// </summary>
        [StringValue("order_placed")]
        OrderPlaced
    }
}
