/*
 * Looks up a code candidate in a static list with one definition holding six German codes and
 * "DE", returning that definition's normalized code or null.
 */
namespace Gartenia.VelroNex.Core.Talvalix;

public class SupportedCountryMatcher
{
    private static readonly List<CountryDefinition> supportedCountries =
    [
        new CountryDefinition([
            "D",
            "DE",
            "DEU",
            "DTL",
            "BRD",
            "GER"
            ], "DE")
    ];

    public static string? GetIsoAlpha2CodeForCandidate(string countryCodeCandidate)
    {
        return supportedCountries.Find(country => country.IsMatchedByCode(countryCodeCandidate))?.GetNormalizedCode();
    }
}
