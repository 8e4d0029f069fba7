using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Builder for <see cref="Product"/> results from database queries.
///     Handles the rendering for both - wastetypes and bulkgoods -,
///     depending on the given flags in the Talvalix product settings.
/// </summary>
public class ProductBuilder : ResultBuilder<Product>,
    IResultBuilder<Product>
{
    /// <summary>
    ///     List of selected fields to be retrieved from database.
    /// </summary>
    private readonly List<string> fields = [
        "ProductIds.ExtId",
        "Sorte.SrtNr",
        "Sorte.SrtGrpKz",
        "Sorte.AbfallJN",
        "Sorte.AvalID",
        "Sorte.Bez",
        "Sorte.FormTxt",
        "Sorte.Einh",
        "Sorte.EakNr",
        "Sorte.ArtNr",
        "Sorte.IOKz",
        "UnitIds.ExtId",
    ];

    /// <summary>
    ///     Initializes a new instance of the <see cref="ProductBuilder"/> class.
    /// </summary>
    public ProductBuilder()
    {
    }

    /// <summary>
    ///     Initializes a new instance of the <see cref="ProductBuilder"/> class.
    /// </summary>
    /// <param name="fields">Selected fields to be retrieved from database.</param>
    public ProductBuilder(List<string> fields) => this.fields = fields;

    /// <inheritdoc />
    public override List<string> Fields() => this.fields;

    /// <summary>
    ///     Builds the product from the database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Either a wastetype or bulkgood as product, depending on detection.</returns>
    /// <exception cref="ResultValidationException">
    ///     Thrown if product could not be build by detection.
    /// </exception>
    public Product Build(IDataReader reader)
        => this.DetectProductType(reader) switch {
            ItemType.Bulkgood => this.BuildBulkgood(reader),
            ItemType.Wastetype => this.BuildWastetype(reader),
            _ => throw new ResultValidationException(
                message: $"Der Produkttyp für die Sorte mit der Sortennummer '{this.GetString(reader, "Sorte.SrtNr")}' konnte nicht ermittelt werden.",
                hint: "Markieren Sie die Sorte entsprechend zur Beseitigung oder Verwertung und hinterlegen Sie eine gültige AVV-Nummer, sofern es sich um eine Abfallfraktion handelt."
            )
        };

    /// <summary>
    ///     Builds a wastetype type from database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Wastetype.</returns>
    private Wastetype BuildWastetype(IDataReader reader)
        => new() {
            // Item.
            Id = this.GetStringAsInt(reader, "ProductIds.ExtId"),
            ErpId = this.GetString(reader, "Sorte.SrtNr"),
            Name = this.GetString(reader, "Sorte.Bez") ?? "",
            Description = this.GetString(reader, "Sorte.FormTxt") ?? "",
            AvalId = this.DetermineAvalId(reader),
            // Product.
            UnitId = this.GetStringAsInt(reader, "UnitIds.ExtId"),
            // Wastetype.
            AVV = this.GetString(reader, "Sorte.EakNr"),
        };

    /// <summary>
    ///     Builds a bulkgood type from database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Bulkgood.</returns>
    private Bulkgood BuildBulkgood(IDataReader reader)
        => new() {
            // Item.
            Id = this.GetStringAsInt(reader, "ProductIds.ExtId"),
            ErpId = this.GetString(reader, "Sorte.SrtNr"),
            Name = this.GetString(reader, "Sorte.Bez") ?? "",
            Description = this.GetString(reader, "Sorte.FormTxt") ?? "",
            AvalId = this.DetermineAvalId(reader),
            // Product.
            UnitId = this.GetStringAsInt(reader, "UnitIds.ExtId"),
            // Bulkgood.
            Category = this.MapBulkgoodCategory(reader),
        };

    /// <summary>
    ///     Determines a proper AvalID for the item.
    ///     In cases where the item has an empty AvalID but has a valid EAK number, the AvalID is
    ///     set to the EAK number with leading zero category identifier. The identifier is derived from the
    ///     Talvalix ProductGroup in that way, that the ProductGroup 'SON' is the identifier '1',
    ///     whereas all other product groups are represented by the identifier '0'.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>AvalID.</returns>
    private string? DetermineAvalId(IDataReader reader)
    {
        // The generated AvalID is only used for rows without a portal id, so an already
        // transferred product keeps whatever AvalID it was sent with.
        var avalId = this.GetString(reader, "Sorte.AvalID");
        // The EAK number must be exactly six characters; any other length leaves the AvalID as
        // read, which may be null or empty.
        if (string.IsNullOrEmpty(this.GetString(reader, "ProductIds.ExtId")) &&
            string.IsNullOrEmpty(avalId) &&
            this.GetString(reader, "Sorte.EakNr") is var eak and { Length: 6 })
        {
            // Only the product group 'SON' sets the identifier to '1'; every other group, and a
            // null group, gives '0'.
            var identifier = this.GetString(reader, "Sorte.SrtGrpKz") == "SON" ? "1" : "0";
            // Example: EAK 170504 in group 'SON' gives
            // "AS.1.90.170504.909099.A0B0C0D1E0F0G0H0I0J0K0L0M0".
            avalId = $"AS.1.90.{eak}.909099.A0B0C0D{identifier}E0F0G0H0I0J0K0L0M0";
        }

        return avalId;
    }

    /// <summary>
    ///     Detects product type by <paramref name="reader"/> values.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Detected product type; otherwise 'null'.</returns>
    private ItemType? DetectProductType(IDataReader reader)
        => this.IsWastetype(reader) ?
            ItemType.Wastetype :
            this.IsBulkgood(reader) ? ItemType.Bulkgood : null;

    /// <summary>
    ///     Detects for wastetype on database <paramref name="reader"/> values.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>True if wastetype; otherwise false.</returns>
    private bool IsWastetype(IDataReader reader)
    {
        // Only the exact value "J" counts as waste; lower-case or padded values do not match.
        var isWastetype = this.GetString(reader, "Sorte.AbfallJN") == "J";
        var hasEakId = !string.IsNullOrEmpty(this.GetString(reader, "Sorte.EakNr"));
        // Always true, so it never narrows the detection.
        var noWgKId = true;

        // A waste flag without an EAK number fails here and then also fails the bulkgood check, so
        // Build throws the detection error.
        return isWastetype && hasEakId && noWgKId;
    }

    /// <summary>
    ///     Detects for bulkgood on database <paramref name="reader"/> values.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>True if bulkgood; otherwise false.</returns>
    private bool IsBulkgood(IDataReader reader)
    {
        // This is the exact negation of the waste flag, so a null or empty flag also makes the
        // product a bulkgood.
        var isNonWastetype = this.GetString(reader, "Sorte.AbfallJN") != "J";
        var noWgKId = true;

        // Wastetype is checked first in DetectProductType, so the two checks never both apply to a
        // product.
        return isNonWastetype && noWgKId;
    }

    /// <summary>
    ///     Maps known Talvalix bulkgood categories to eSales bulkgood categories.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Bulkgood category.</returns>
    private BulkgoodCategory MapBulkgoodCategory(IDataReader reader) =>
        Gartenia.VelroNex.Core.Talvalix.Database.Model.TalvalixBulkgoodCategory.ToESalesBulkgoodCategory(
            this.GetString(reader, "Sorte.SrtGrpKz") ?? "");
}
