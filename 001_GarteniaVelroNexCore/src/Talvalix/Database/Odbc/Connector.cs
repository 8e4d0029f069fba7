/*
 * Holds the ODBC connection and a routine that clears portal references from the database. The
 * connection is built lazily from three configuration values on the first Connection() call and
 * then reused. Connection() does not open it, so callers open it themselves, as the reset routine
 * does.
 */
using System.Data;
using System.Data.Odbc;
using Gartenia.VelroNex.Core.Config.Api;
using Gartenia.Util.Events;
using Gartenia.Util.Logging;
using Gartenia.Util.Servicing;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class Connector
{
    private readonly IConfigGetter configGetter;
    /// <summary>
    /// Null until the first Connection() call and not replaced afterwards, so later configuration
    /// changes are not picked up.
    /// </summary>
    private IDbConnection connection;

    public Connector(IConfigGetter configProvider)
    {
        configGetter = configProvider;
    }

    /// <summary>
    /// Virtual, so a subclass can return a different connection.
    /// </summary>
    public virtual IDbConnection Connection()
    {
        if (connection is null)
        {
            InitConnection();
        }

        return connection;
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void ResetAnyESalesContentInTalvalixDB()
    {
        // Used as the schema prefix in each statement; for example, a value S produces S.ExtId.
        var principalName = configGetter.GetConfigValue<string>("DbPrincipalName");
        // Delete any existing references without message
        List<string> queries =
        [
            $@"DELETE FROM {principalName}.ExtId;",
            $@"DELETE FROM {principalName}.ConVgExt WHERE ExtTyp = 'MEN';",
            $@"UPDATE {principalName}.ConVg SET LastAnPortal = NULL WHERE LastAnPortal IS NOT NULL;",
            $@"UPDATE {principalName}.LOrt SET LastAnPortal = NULL WHERE LastAnPortal IS NOT NULL;",
            $@"UPDATE {principalName}.Kunde SET LastAnPortal = NULL WHERE LastAnPortal IS NOT NULL;"
        ];
        // Runs every statement on the connection, which is created and opened first if needed.
        try
        {
            var dbConnection = Connection();
            // Opens the connection only if it is not already open, and leaves it open for later
            // Connection() callers.
            if (dbConnection.State != ConnectionState.Open)
                dbConnection.Open();
            // The statements run one by one with no transaction here; if one fails, the rest are
            // skipped and the earlier ones are not undone by this method.
            foreach (var query in queries)
            {
                using var command = new OdbcCommand(query, dbConnection as OdbcConnection);
                command.ExecuteNonQuery();
            }
        }
        catch (OdbcException ex)
        {
            // Only OdbcException is caught; if no log event dispatcher is registered, the error is
            // dropped and the method returns normally.
            ServiceResolver.ResolveOptional<IEventDispatcher<LogEvent>>()?.Signal(
                Log.From(GetType())
                    .As(LogLevel.Exception)
                    .Concerning("Talvalix Datenbank")
                    .Stating("Fehler beim Zurücksetzen aller Portalinhalte in der Talvalix Datenbank: " + ex.Message)
                    .Raise()
            );
        }
    }

    private void InitConnection()
    {
        string dsn = configGetter.GetConfigValue<string>("DbDataSourceName");
        string username = configGetter.GetConfigValue<string>("DbUsername");
        string password = configGetter.GetConfigValue<string>("DbPassword");

        // The data source name and credentials from configuration go directly into the connection
        // string.
        string connectionString = $"DSN={dsn};uid={username};pwd={password}";

        connection = new OdbcConnection(connectionString);
    }
}
