/*
 * Holds the API and database connection settings and reports whether they are complete. The API
 * part needs both URL and token, the database part needs all five values, and the whole config
 * needs both parts.
 */
namespace Gartenia.VelroNex.WorkerService.Config;

public class ApplicationConfig
{
    public string ApiBaseUrl {  get; set; }
    public string ApiToken { get; set; }
    public string DbDataSourceName { get; set; }
    public string DbUsername { get; set; }
    public string DbPassword { get; set; }
    public string DbDatabaseName { get; set; }
    public string DbPrincipalName { get; set; }

    public bool ConfigIsComplete()
    {
        return ApiIsConfigured() && DbIsConfigured();
    }

    public bool ApiIsConfigured()
    {
        return !string.IsNullOrWhiteSpace(ApiBaseUrl)
            && !string.IsNullOrWhiteSpace(ApiToken);
    }

    public bool DbIsConfigured()
    {
        // Whitespace-only values count as missing, so a password of " " makes the database part
        // incomplete.
        return !string.IsNullOrWhiteSpace(DbDataSourceName)
            && !string.IsNullOrWhiteSpace(DbUsername)
            && !string.IsNullOrWhiteSpace(DbPassword)
            && !string.IsNullOrWhiteSpace(DbDatabaseName)
            && !string.IsNullOrWhiteSpace(DbPrincipalName);
    }
}
