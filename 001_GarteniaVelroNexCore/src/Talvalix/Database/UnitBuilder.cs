using System.Data;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Builder for unit results from database queries.
/// </summary>
public class UnitBuilder : ResultBuilder<Unit>, IResultBuilder<Unit>
{
    /// <summary>
    ///     List of selected fields to be retrieved from database.
    /// </summary>
    private readonly List<string> fields = [
        "UnitIds.ExtId",
        "EinhDef.Einh",
        "EinhDef.Bez",
        "EinhDef.AvalID",
    ];

    /// <inheritdoc />
    public override List<string> Fields() => this.fields;

    /// <summary>
    ///     Builds the unit from the database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Unit.</returns>
    public Unit Build(IDataReader reader)
        => new() {
            Id = this.GetStringAsInt(reader, "UnitIds.ExtId"),
            Short = this.GetString(reader, "EinhDef.Einh"),
            Description = this.GetString(reader, "EinhDef.Bez") ?? "",
            AvalId = this.GetString(reader, "EinhDef.AvalID"),
        };
}
