/*
 * Maps one Talvalix container-type row, joined with its portal ID link, to a portal Container.
 * Build reads a fixed set of columns through the ResultBuilder helpers. The description is either
 * the stored info text or a text built from the volume and the lid, flap and door flags, and a
 * zero load weight becomes null.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Catalog;
using System.Collections.Generic;
using System.Data;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

public class ContainerBuilder : ResultBuilder<Container>, IResultBuilder<Container>
{
    /// <summary>
    /// These columns make up the SELECT list. A custom list passed to the other constructor must
    /// still contain every column that Build and its helpers read.
    /// </summary>
    private readonly List<string> fields = new List<string>(10) {
        "ContainerIds.ExtId", "ConTyp.ConTyp", "ConTyp.Bez", "ConTyp.InfoText", "ConTyp.AvalID", "ConTyp.Volumen", "ConTyp.LadeGew", "ConTyp.DeckelJN", "ConTyp.KlappeJN", "ConTyp.TuerJN"
    };

    public ContainerBuilder()
    {
    }

    public ContainerBuilder(List<string> fields)
    {
        this.fields = fields;
    }

    public override List<string> Fields()
    {
        return fields;
    }

    public Container Build(IDataReader reader)
    {
        return new Container {
            Id = GetStringAsInt(reader, "ContainerIds.ExtId"),
            ErpId = GetString(reader, "ConTyp.ConTyp"),
            Name = GetString(reader, "ConTyp.Bez"),
            Description = GetContainerDescription(reader),
            AvalId = GetString(reader, "ConTyp.AvalID"),
            Tonnage = GetTonnage(reader)
        };
    }

    private string GetContainerDescription(IDataReader reader)
    {
        string infoText = GetString(reader, "ConTyp.InfoText") ?? "";
        // A non-empty AvalID means the info text is used on its own, even when that text is empty.
        if (!string.IsNullOrEmpty(GetString(reader, "ConTyp.AvalID")))
        {
            return infoText;
        }

        string propertiesText = BuildContainerDescription(reader);
        if (infoText.Length <= 0)
        {
            return propertiesText;
        }

        // Example: info text "Abroll" and built text "Volumen 10, mit Deckel, ohne Klappe, mit
        // Tür" give "Abroll (Volumen 10, mit Deckel, ohne Klappe, mit Tür)".
        return infoText + " (" + propertiesText + ")";
    }

    private string BuildContainerDescription(IDataReader reader)
    {
        // A null volume leaves just "Volumen ,". Each flag counts as set only when its column is
        // exactly "J".
        string volumeText = "Volumen " + GetFloat(reader, "ConTyp.Volumen")?.ToString() + ",";
        bool hasLid = GetString(reader, "ConTyp.DeckelJN") == "J";
        bool hasFlap = GetString(reader, "ConTyp.KlappeJN") == "J";
        bool hasDoor = GetString(reader, "ConTyp.TuerJN") == "J";
        return volumeText + (hasLid ? " mit Deckel," : " ohne Deckel,") + (hasFlap ? " mit Klappe," : " ohne Klappe,") + (hasDoor ? " mit Tür" : " ohne Tür");
    }

    private float? GetTonnage(IDataReader reader)
    {
        float? tonnage = GetFloat(reader, "ConTyp.LadeGew");
        // A load weight of 0 is reported as no tonnage, not as zero.
        if (tonnage == 0f)
        {
            tonnage = null;
        }

        return tonnage;
    }
}
