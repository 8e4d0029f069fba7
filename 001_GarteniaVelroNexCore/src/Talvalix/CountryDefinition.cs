/*
 * Matches a country code against a list of accepted spellings and supplies the single code they
 * normalize to.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gartenia.VelroNex.Core.Talvalix;

public class CountryDefinition
{
    private readonly List<string> representativeCountryCodes;
    private readonly string normalizedCountryCode;

    public CountryDefinition(
        List<string> representativeCountryCodes, string normalizedCountryCode = "")
    {
        this.representativeCountryCodes = representativeCountryCodes;
        this.normalizedCountryCode = normalizedCountryCode;
    }
    
    public bool IsMatchedByCode(string countryCode)
    {
        // Compares trimmed, lower-cased codes, so " De" matches "DE". An empty list always gives
        // false.
        return this.representativeCountryCodes.Any(
            code => string.Equals(
                        code.Trim().ToLower(), 
                        countryCode.Trim().ToLower()));
    }
    
    public string GetNormalizedCode()
    {
        // Returns the constructor value unchanged, without the trimming or lowercasing
        // IsMatchedByCode applies.
        return this.normalizedCountryCode;
    }
}
