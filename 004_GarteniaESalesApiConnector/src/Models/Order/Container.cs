/*
 * Order-side container that, when written, sends only id and container_note, and treats two
 * containers as equal when their notes match and either their Id or their ErpId matches.
 */
using Newtonsoft.Json;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using Gartenia.ESales.ApiConnector.Protocols.Json;

namespace Gartenia.ESales.ApiConnector.Models.Order;

[JsonConverter(typeof(SelectedPropertyWriteConverter), "id", "container_note")]
public class Container : Catalog.Container
{
    /// <inheritdoc />
    public override bool Equals(Catalog.Container? other)
    {
        // Either key is enough, so a container with only an Id equals one with the same Id plus an
        // ErpId, given equal notes.
        return other is Container container
            && Note == container.Note
            && (
                Id == container.Id ||
                ErpId == container.ErpId
            );
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Only Note is hashed: equal containers may differ in Id or in ErpId.
        return HashCode.Combine(Note);
    }

    /// <inheritdoc />
    public override Container Clone()
    {
        return new Container
        {
            Id = Id,
            ErpId = ErpId,
            AvalId = AvalId,
            Name = Name,
            Note = Note,
            AccessWidthInCm = AccessWidthInCm,
        };
    }
}
