using System.Data;
using Gartenia.ESales.ApiConnector.Models.Resource;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Builder for reource container results from database queries.
/// </summary>
public class ResourceContainerBuilder : ResultBuilder<Container>, IResultBuilder<Container>
{
    /// <summary>
    ///     List of selected fields to be retrieved from database.
    /// </summary>
    private readonly List<string> fields = [
        "ResourceIds.ExtId",
        "ConOrt.ConOrtId",
        "AddressIds.ExtId",
        "ContainerIds.ExtId",
        "ConOrt.ConNr",
        "ResourceIds.IntId", // This is only used to catch missing data on ConOrtId field and should be placed as last queried field.
    ];

    /// <inheritdoc />
    public override List<string> Fields() => this.fields;

    /// <summary>
    ///     Builds the resource from the database <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <returns>Resource.</returns>
    public Container Build(IDataReader reader)
        => new() {
            Id = this.GetStringAsInt(reader, "ResourceIds.ExtId"),
            ErpId = this.GetIntAsString(reader, "ConOrt.ConOrtId") ?? this.GetString(reader, "ResourceIds.IntId"),
            AddressId = this.GetStringAsInt(reader, "AddressIds.ExtId"),
            ContainerId = this.GetStringAsInt(reader, "ContainerIds.ExtId"),
            ExternalContainerNumber = this.GetString(reader, "ConOrt.ConNr"),
        };
}
