/*
 * Wraps an INSERT in a SELECT that returns one chosen column of the inserted row.
 */
namespace Gartenia.VelroNex.Core.Talvalix.Database.Odbc;

public class ReturningInsertStatementBuilder
{
    public static string Build(string insertStatement, string returningColumn)
    {
        // Strips every trailing semicolon so the statement can be nested; a space after the last
        // semicolon stops the trim.
        insertStatement = insertStatement.TrimEnd(';');
        return
            $"SELECT NEW_RECORD.{returningColumn} FROM ({insertStatement}) REFERENCING (FINAL AS NEW_RECORD);";
    }
}
