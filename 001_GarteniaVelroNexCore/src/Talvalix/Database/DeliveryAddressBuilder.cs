/*
 * Turns one data-reader row into an e-sales DeliveryAddress. Fields() gives the qualified column
 * names, and Build reads each value by those names through the base-class getters. Missing text
 * values mostly become empty strings. Non-positive access sizes become null. A country code the
 * matcher cannot resolve stops the row with a ResultValidationException.
 */
using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Address;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

public class DeliveryAddressBuilder : ResultBuilder<DeliveryAddress>, IResultBuilder<DeliveryAddress>
{
    /// <summary>
    /// Default column set. Every name that Build, the access-size getters and the country lookup
    /// read appears here.
    /// </summary>
    private readonly List<string> fields = new()
    {
        "AddressIds.ExtId", //0
        "CustomerIds.ExtId",
        "LOrt.LOrtId",
        "Adresse.AdrId",
        "AdrTelefon.Ansprech", //4
        "Adresse.Name1",
        "Adresse.Name2",
        "Adresse.Name3",
        "Adresse.LndKz", //8
        "Adresse.Plz",
        "Adresse.Ort",
        "Adresse.Ortsteil",
        "Adresse.Strasse",
        "Adresse.HausNr", //13
        "AdrTelefon.Telefon",
        "AdrTelefon.Email",
        "Adresse.LonDec",
        "Adresse.LatDec",
        "Adresse.IsLOrt",
        "LOrt.LoFertigJN",
        "LOrt.FremdKz",
        "LOrt.StellplatzJN",
        "LOrt.MaxBreite",
        "LOrt.MaxHoehe",
        "LOrt.InfoText",
        "Adresse.Bez",
        "LOrt.LastAnPortal",
        "LOrt.UpdDatum",
        "AddressIds.IntId"
    };

    public DeliveryAddressBuilder()
    {
    }

    /// <summary>
    /// Build and its helpers still read their fixed column names, whatever list is passed in.
    /// </summary>
    public DeliveryAddressBuilder(List<string> fields) => this.fields = fields;

    public override List<string> Fields() => fields;

    public DeliveryAddress Build(IDataReader reader)
    {
        // ErpId prefers LOrt.LOrtId and falls back to AddressIds.IntId only when that is null.
        // IsActive is true only for the exact value "N"; null or any other value gives false.
        // StellplatzJN "J" selects the parking-position container type, and anything else gives
        // curbside.
        return new DeliveryAddress
        {
            Id = GetStringAsInt(reader, "AddressIds.ExtId"),
            CustomerId = GetStringAsInt(reader, "CustomerIds.ExtId"),
            ErpId = GetIntAsString(reader, "LOrt.LOrtId") ??
                    GetString(reader, "AddressIds.IntId"),
            Company = BuildCompanyFromDataReader(reader),
            Lastname =
                GetString(reader, "AdrTelefon.Ansprech") ?? "", // Talvalix-Ansprechpartner
            Country = DetermineIsoAlpha2CountryCode(reader), // ISO Alpha-2-Code
            City = GetString(reader, "Adresse.Ort") ?? "",
            District = GetString(reader, "Adresse.Ortsteil") ?? "",
            ZipCode = GetString(reader, "Adresse.Plz") ?? "",
            Street = GetString(reader, "Adresse.Strasse") ?? "",
            StreetNumber = GetString(reader, "Adresse.HausNr") ?? "",
            Telephone = GetString(reader, "AdrTelefon.Telefon"),
            Email = GetString(reader, "AdrTelefon.Email"),
            Longitude = GetFloat(reader, "Adresse.LonDec"),
            Latitude = GetFloat(reader, "Adresse.LatDec"),
            IsActive = GetString(reader, "LOrt.LoFertigJN") == "N",
            // -> LoFertigJN
            Name = GetString(reader, "Adresse.Bez"),
            Reference = GetString(reader, "LOrt.FremdKz"),
            StoringPositionType = GetString(reader, "LOrt.StellplatzJN") == "J" // -> StellplatzJN
                ? DeliveryAddressType.CONTAINER_WITH_PARKING_POSITION
                : DeliveryAddressType.CURB_SIDE_CONTAINER,
            AccessWidthCm = GetAccessWidth(reader), // -> MaxBreite
            AccessHeightCm = GetAccessHeight(reader), // -> MaxHoehe
            Description = GetString(reader, "LOrt.InfoText") // -> InfoText
        };
    }

    private double? GetAccessHeight(IDataReader reader)
    {
        var height = GetDouble(reader, "LOrt.MaxHoehe");
        // Zero and negative heights become null, while a height of 250 passes through unchanged.
        return height <= 0 ? null : height; // ESales API: >= 0
    }

    private double? GetAccessWidth(IDataReader reader)
    {
        var width = GetDouble(reader, "LOrt.MaxBreite");
        // Same rule as the height: a width of 0 becomes null.
        return width <= 0 ? null : width; // ESales API: >= 0
    }

    /// <summary>
    /// The three name parts are joined with single spaces, and only the outer ends are trimmed. So
    /// "A", null, "C" becomes "A  C", and all-null parts give an empty string.
    /// </summary>
    private string? BuildCompanyFromDataReader(IDataReader reader) =>
        string.Join(" ",
            GetString(reader, "Adresse.Name1") ?? "",
            GetString(reader, "Adresse.Name2") ?? "",
            GetString(reader, "Adresse.Name3") ?? ""
        ).Trim();

    private string DetermineIsoAlpha2CountryCode(IDataReader reader)
    {
        // A missing country code falls back to "D" before the lookup. A present code is uppercased
        // and trimmed first, so " deu " is tried as "DEU".
        var countryCodeAlpha3Candidate =
            GetString(reader, "Adresse.LndKz")?.ToUpper().Trim() ?? "D";
        var talvalixAdrId = GetIntAsString(reader, "Adresse.AdrId");
        var name = GetString(reader, "Adresse.Bez"); // Name von Lieferort in Talvalix
        // A null from the matcher means the code is unsupported. The row is then rejected, with
        // the location name and address id in the message.
        return SupportedCountryMatcher.GetIsoAlpha2CodeForCandidate(countryCodeAlpha3Candidate) ??
               throw new ResultValidationException(
                   $"Der Ländercode '{countryCodeAlpha3Candidate}' des Lieferortes '{name}' (Talvalix-ID {talvalixAdrId}) wird nicht unterstützt (aktuell nur Deutschland - z.B.: 'DE')");
    }
}
