using System.Data.Odbc;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using Gartenia.Util.Servicing;
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.VelroNex.WorkerService;

namespace Gartenia.VelroNex.Tests.WorkerService;

/// <summary>
/// Reads the state of the two stand-ins, to see what a job left on each side.
/// </summary>
public static class StandIns
{
    private static readonly HttpClient Http = new()
    {
        BaseAddress = new Uri(ServiceFixture.ApiBaseUrl),
        DefaultRequestHeaders = { Authorization = new AuthenticationHeaderValue("Bearer", ServiceFixture.ApiToken) }
    };

    /// <summary>
    /// The "result" of a portal GET, or null when the portal answers with an error.
    /// </summary>
    public static JsonNode? Portal(string path)
    {
        var response = Http.GetAsync(path).Result;
        return response.IsSuccessStatusCode ? JsonNode.Parse(response.Content.ReadAsStringAsync().Result)!["result"] : null;
    }

    public static JsonNode Post(string path, string json) =>
        JsonNode.Parse(Http.PostAsync(path, new StringContent(json)).Result.Content.ReadAsStringAsync().Result)!["result"]!;

    public static string? PortalErpIds(string path, string list) =>
        string.Join(",", Portal(path)![list]!.AsArray().Select(item => (string?)item!["erp_id"]).Order());

    /// <summary>
    /// The record with this portal id in a list route's answer, or null when the list does not hold it.
    /// </summary>
    public static JsonNode? PortalRecord(string path, string list, object id) =>
        Portal(path)![list]!.AsArray().SingleOrDefault(item => item!["id"]!.ToString() == id.ToString());

    public static string? PortalSwitch(string code) =>
        (string?)Portal($"system-config/talvalix-transfer-dataTransmission/{code}")!["value"];

    public static void SetPortalSwitch(string code, string value) =>
        ServiceResolver.ResolveRequired<IConfigApiConnector>(ServiceResolver.ResolveRequired<IGarteniaESalesApiConnectorProvider>().Get().Result)
            .Update("talvalix/transfer/dataTransmission", code, value).Wait();

    /// <summary>
    /// The first column of every row, as text. Each ? in the SQL takes the next value.
    /// </summary>
    public static List<string?> Erp(string sql, params object[] parameters)
    {
        using var connection = new OdbcConnection($"DSN={ServiceFixture.DataSourceName};uid=talvalix;pwd=talvalix");
        connection.Open();
        using var command = new OdbcCommand(sql, connection);
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue("?", parameter);
        }
        using var reader = command.ExecuteReader();
        var values = new List<string?>();
        while (reader.Read())
        {
            values.Add(reader.IsDBNull(0) ? null : Convert.ToString(reader.GetValue(0)));
        }
        return values;
    }
}
