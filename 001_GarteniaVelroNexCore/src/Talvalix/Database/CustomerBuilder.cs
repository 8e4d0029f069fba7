/*
 * Maps a Talvalix customer row, joined with its main address and phone contact, to a portal
 * Customer. Build fills the customer flags and calls BuildAddress, which merges the three name
 * lines into a company name, turns missing address parts into empty strings and resolves the
 * country code. An unsupported country throws ResultValidationException, which
 * DatabaseAdapter.Read logs with its hint before skipping that row.
 */
using Gartenia.VelroNex.Core.Talvalix.Api;
using Gartenia.ESales.ApiConnector.Models.Address;
using Gartenia.ESales.ApiConnector.Models.Customer;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
/// Maps a Talvalix customer with its main address and contact details to a portal customer.
/// </summary>
public class CustomerBuilder : ResultBuilder<Customer>, IResultBuilder<Customer>
{
    private readonly List<string> fields = new List<string>(19) {
        "ExtId.ExtId", "Kunde.ExKndNr", "Kunde.KndNr", "Kunde.PortalJN", "Kunde.AuStopJN", "Adresse.Name1", "Adresse.Name2", "Adresse.Name3", "AdrTelefon.Ansprech", "Adresse.LndKz",
        "Adresse.Plz", "Adresse.Ort", "Adresse.Ortsteil", "Adresse.Strasse", "Adresse.HausNr", "AdrTelefon.Telefon", "AdrTelefon.Email", "Adresse.LonDec", "Adresse.LatDec"
    };

    public CustomerBuilder()
    {
    }

    /// <summary>
    /// A custom field list must still include every column read in Build and BuildAddress.
    /// </summary>
    public CustomerBuilder(List<string> fields)
    {
        this.fields = fields;
    }

    public override List<string> Fields()
    {
        return fields;
    }

    public Customer Build(IDataReader reader)
    {
        // Group is always Undefined here. IsActive and IsReadOnly are true only when their column
        // holds exactly "J".
        return new Customer {
            Id = GetStringAsInt(reader, "ExtId.ExtId"),
            Group = CustomerGroup.Undefined,
            CustomerId = GetString(reader, "Kunde.ExKndNr"),
            ErpId = GetString(reader, "Kunde.KndNr"),
            IsActive = GetString(reader, "Kunde.PortalJN") == "J",
            IsReadOnly = GetString(reader, "Kunde.AuStopJN") == "J",
            Address = BuildAddress(reader)
        };
    }

    private Address BuildAddress(IDataReader reader)
    {
        float? rawLongitude = GetFloat(reader, "Adresse.LonDec");
        // Longitude is widened from float to double through this nullable local, and a missing
        // value stays null.
        double? longitude = rawLongitude;
        float? rawLatitude = GetFloat(reader, "Adresse.LatDec");
        return new Address {
            Company = BuildCompanyFromDataReader(reader),
            Lastname = GetString(reader, "AdrTelefon.Ansprech"),
            Country = DetermineIsoAlpha2CountryCode(reader),
            ZipCode = (GetString(reader, "Adresse.Plz") ?? ""),
            City = (GetString(reader, "Adresse.Ort") ?? ""),
            District = (GetString(reader, "Adresse.Ortsteil") ?? ""),
            Street = (GetString(reader, "Adresse.Strasse") ?? ""),
            StreetNumber = (GetString(reader, "Adresse.HausNr") ?? ""),
            Telephone = GetString(reader, "AdrTelefon.Telefon"),
            Email = GetString(reader, "AdrTelefon.Email"),
            Longitude = longitude,
            Latitude = rawLatitude
        };
    }

    private string BuildCompanyFromDataReader(IDataReader reader)
    {
        string[] nameParts = new string[3] {
            GetString(reader, "Adresse.Name1") ?? "",
            GetString(reader, "Adresse.Name2") ?? "",
            GetString(reader, "Adresse.Name3") ?? ""
        };
        // Empty parts still add separators, so "A", "", "C" gives "A  C". Trim removes spaces only
        // at the ends, so "A", "", "" gives "A".
        return string.Join(" ", nameParts).Trim();
    }

    private string DetermineIsoAlpha2CountryCode(IDataReader reader)
    {
        // A null country column defaults to "D". Other values are upper-cased and trimmed before
        // matching, so " de" is tried as "DE".
        string countryCode = GetString(reader, "Adresse.LndKz")?.ToUpper().Trim() ?? "D";
        string customerNumber = GetString(reader, "Kunde.KndNr");
        // The Talvalix customer number goes into the message so the failing row can be found.
        return SupportedCountryMatcher.GetIsoAlpha2CodeForCandidate(countryCode) ?? throw new ResultValidationException($"Der Ländercode '{countryCode}' der Stammadresse des Kunden mit der Talvalix Kundennummer '{customerNumber}' wird nicht unterstützt (aktuell nur Deutschland - z.B.: 'DE')");
    }
}
