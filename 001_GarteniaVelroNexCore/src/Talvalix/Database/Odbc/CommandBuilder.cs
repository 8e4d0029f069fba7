/*
 * Builds a parameterized ODBC command: CreateWithQuery wraps the query and the connection, then
 * each Add method appends one typed parameter and turns a null value into DBNull.
 */
using System.Data;
using System.Data.Odbc;

namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class CommandBuilder
{
    /// <summary>
    /// Private, so instances are created only through CreateWithQuery, with Command already set.
    /// </summary>
    private CommandBuilder()
    {
    }

    public OdbcCommand Command { get; private set; }

    public static CommandBuilder CreateWithQuery(string query, IDbConnection connection)
    {
        // The cast yields null for any connection that is not an OdbcConnection, which leaves the
        // command without a connection.
        var command = new OdbcCommand(query, connection as OdbcConnection);

        return new CommandBuilder
        {
            Command = command,
        };
    }

    /// <summary>
    /// ODBC binds parameters by position rather than by name, so the Add calls must follow the
    /// order of the markers in the query.
    /// </summary>
    public void AddVarChar(string name, string value)
    {
        // The cast to object lets ?? fall back to DBNull.Value, so a null string is sent as SQL
        // NULL rather than as empty text.
        Command.Parameters.Add(name, OdbcType.VarChar).Value = (object)value ?? DBNull.Value;
    }

    public void AddChar(string name, string value)
    {
        Command.Parameters.Add(name, OdbcType.Char).Value = (object)value ?? DBNull.Value;
    }

    public void AddInt(string name, int? value)
    {
        Command.Parameters.Add(name, OdbcType.Int).Value = value == null ? DBNull.Value : value;
    }

    public void AddDateTime(string name, DateTime? value)
    {
        Command.Parameters.Add(name, OdbcType.DateTime).Value = value == null ? DBNull.Value : value;
    }

    public void AddDecimal(string name, double? value)
    {
        Command.Parameters.Add(name, OdbcType.Decimal).Value = value == null ? DBNull.Value : value;
    }
}
