using System.Data;
using Gartenia.VelroNex.Core.Talvalix.Api;

namespace Gartenia.VelroNex.Core.Talvalix.Database;

/// <summary>
///     Abstraction for database result builders.
/// </summary>
/// <typeparam name="TResult">Type of result.</typeparam>
public abstract class ResultBuilder<TResult>
{
    /// <summary>
    ///     The result validator instance.
    /// </summary>
    protected IResultValidator<TResult>? resultValidator = null;

    /// <summary>
    ///     Gets the fields.
    /// </summary>
    /// <returns>List of fields to be read.</returns>
    public abstract List<string> Fields();

    /// <summary>
    ///     Sets the result validator.
    /// </summary>
    /// <param name="validator">Result validator instance.</param>
    public void SetResultValidator(IResultValidator<TResult>? validator) => this.resultValidator = validator;

    /// <summary>
    ///     Validates the result.
    /// </summary>
    /// <param name="result">Result instance to validate.</param>
    /// <exception cref="ResultValidationException">When invalid.</exception>
    public void Validate(TResult result) => this.resultValidator?.Validate(result);

    /// <summary>
    ///     Gets a string value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>String value of field or null.</returns>
    protected string? GetString(IDataReader reader, string field)
    {
        // The index is the field's position in Fields(), so the list order must match the column
        // order of the query; a field not in the list gives -1.
        var key = this.MapFieldNameToKey(field);

        // Every read error is rewrapped with the field name so that a failing column can be found
        // in the message.
        try
        {
            // A field not in the list, or a database null, returns null instead of throwing.
            return key >= 0 && !reader.IsDBNull(key) ? reader.GetString(key) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a string value as int.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>Int value of field or null.</returns>
    protected int? GetStringAsInt(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // The column is read as text and parsed; non-numeric text such as an empty string
            // throws and is rewrapped with the field name.
            return key >= 0 && !reader.IsDBNull(key) ? int.Parse(reader.GetString(key)) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a int value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>Int value of field or null.</returns>
    protected int? GetInt(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // GetInt32 expects an integer column; other column types fail inside the try and are
            // rewrapped.
            return key >= 0 && !reader.IsDBNull(key) ? reader.GetInt32(key) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets an int as string value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>String value from int value of field or null.</returns>
    protected string? GetIntAsString(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // The number is formatted with the current culture's default integer format.
            return key >= 0 && !reader.IsDBNull(key) ? reader.GetInt32(key).ToString() : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a float value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>Float value of field or null.</returns>
    protected float? GetFloat(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // The decimal column is narrowed to float, so values with more than about seven
            // significant digits lose precision.
            return key >= 0 && !reader.IsDBNull(key) ? (float)reader.GetDecimal(key) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a double value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>Double value of field or null.</returns>
    protected double? GetDouble(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // Converting decimal to double can round values that have many significant digits.
            return key >= 0 && !reader.IsDBNull(key) ? (double)reader.GetDecimal(key) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a DateOnly value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>DateOnly value of field or null.</returns>
    protected DateOnly? GetDate(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // Any time of day held in the column is dropped.
            return key >= 0 && !reader.IsDBNull(key) ? DateOnly.FromDateTime(reader.GetDateTime(key)) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Gets a DateTime value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>DateTime value of field or null.</returns>
    protected DateTime? GetDateTime(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            // The stored value is treated as local machine time, so the result depends on the time
            // zone of the host.
            return key >= 0 && !reader.IsDBNull(key) ? this.ConvertLocalDateTimeToUtc(reader.GetDateTime(key)) : null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Converts local DateTime to UTC.
    /// </summary>
    /// <param name="localDateTime">DateTime to be converted to UTC</param>
    /// <returns>Converted UTC DateTime</returns>
    protected DateTime ConvertLocalDateTimeToUtc(DateTime localDateTime)
        => TimeZoneInfo.ConvertTimeToUtc(localDateTime, TimeZoneInfo.Local);

    /// <summary>
    ///     Gets a TimeOnly value.
    /// </summary>
    /// <param name="reader">Database reader on active result set.</param>
    /// <param name="field">Queried field as string.</param>
    /// <returns>TimeOnly value of field or null.</returns>
    protected TimeOnly? GetTime(IDataReader reader, string field)
    {
        var key = this.MapFieldNameToKey(field);

        try
        {
            if (key >= 0 && !reader.IsDBNull(key))
            {
                // The cast needs the provider to return a TimeSpan for this column; any other type
                // throws InvalidCastException, which is rewrapped below.
                var timespan = (TimeSpan)reader.GetValue(key);

                return TimeOnly.FromTimeSpan(timespan);
            }

            return null;
        }
        catch (Exception e)
        {
            throw new TalvalixDBException($"{e.Message} (Betroffenes Datenbankfeld: '{field}')", e);
        }
    }

    /// <summary>
    ///     Maps queried field name to database reader index.
    /// </summary>
    /// <param name="field">Queried field name.</param>
    /// <returns>Database reader index of queried field name.</returns>
    private int MapFieldNameToKey(string field) => this.Fields().IndexOf(field);
}
