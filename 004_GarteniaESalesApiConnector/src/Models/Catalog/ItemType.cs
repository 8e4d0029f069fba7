/*
 * Catalog item kinds, each tied by a StringValue attribute to its lowercase name.
 */
namespace Gartenia.ESales.ApiConnector.Models.Catalog;

public enum ItemType
{
    [StringValue("container")]
    Container,

    [StringValue("wastetype")]
    Wastetype,

    [StringValue("bulkgood")]
    Bulkgood
}
