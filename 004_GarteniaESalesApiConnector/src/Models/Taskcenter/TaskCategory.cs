/*
 * Five task categories, each tagged with a lowercase StringValue; with no explicit numbers, Erp is
 * 0 and Update 4.
 */
namespace Gartenia.ESales.ApiConnector.Models.Taskcenter
{
    public enum TaskCategory
    {
        [StringValue("erp")]
        Erp,
        [StringValue("catalog")]
        Catalog,
        [StringValue("configuration")]
        Configuration,
        [StringValue("general")]
        General,
        [StringValue("update")]
        Update
    }
}
