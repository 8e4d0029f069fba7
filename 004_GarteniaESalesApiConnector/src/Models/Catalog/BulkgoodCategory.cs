/*
 * Categories of a bulk good, each tied by a StringValue attribute to a text value. Most values are
 * the member name in lowercase with underscores between words, as BuildingMaterial maps to
 * "building_material"; StoneChippings maps to "splitt".
 */
namespace Gartenia.ESales.ApiConnector.Models.Catalog;

/// <summary>
/// The category of a <see cref="Bulkgood"/>
/// </summary>
public enum BulkgoodCategory
{
    [StringValue("sand")]
    Sand,

    [StringValue("gravel")]
    Gravel,

    [StringValue("splitt")]
    StoneChippings,

    [StringValue("topsoil")]
    Topsoil,

    [StringValue("building_material")]
    BuildingMaterial,

    [StringValue("auxiliary")]
    Auxiliary,

    [StringValue("recycled_material")]
    RecycledMaterial,

    [StringValue("trading_goods")]
    TradingGoods,

    [StringValue("miscellaneous")]
    Miscellaneous,

    [StringValue("hardwaste")]
    Hardwaste,

    [StringValue("recycling")]
    Recycling,

    [StringValue("biowaste")]
    Biowaste,

    [StringValue("excavation")]
    Excavation,

    [StringValue("general")]
    General
}
