using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

/// <summary>
/// Custom JsonConverter that can be used to only serialize certain properties of a model.
/// This is used in requests that use the same model as of a GET request but only needs the the IDs of the given object.
/// </summary>
internal class SelectedPropertyWriteConverter : JsonConverter
{
    /// <summary>
    /// The properties that should be serialized.
    /// </summary>
    public string[] SelectedProperties { get; private set; }

    /// <inheritdoc />
    public override bool CanRead => false;

    /// <inheritdoc />
    public override bool CanWrite => true;

    /// <summary>
    /// Create a new <see cref="SelectedPropertyWriteConverter"/> using an arbitrary list of properties.
    /// </summary>
    /// <param name="properties">The array of properties which should be serialized.</param>
    private SelectedPropertyWriteConverter(string[] properties)
    {
        // Stores the JSON property names to write. The public overloads take one to six names,
        // matching the extra arguments a JsonConverter attribute can pass, as in the "id",
        // "container_note" list on Container.
        SelectedProperties = properties;
    }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1) : this(new string[] { p1 })
    { }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1, string p2) : this(new string[] { p1, p2 })
    { }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1, string p2, string p3) : this(new string[] { p1, p2, p3 })
    { }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1, string p2, string p3, string p4) : this(new string[] { p1, p2, p3, p4 })
    { }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1, string p2, string p3, string p4, string p5) : this(new string[] { p1, p2, p3, p4, p5 })
    { }

    /// <inheritdoc cref="SelectedPropertyWriteConverter(string[])" />
    public SelectedPropertyWriteConverter(string p1, string p2, string p3, string p4, string p5, string p6) : this(new string[] { p1, p2, p3, p4, p5, p6 })
    { }

    /// <inheritdoc />
    public override bool CanConvert(Type objectType)
    {
        // Any type is accepted, so which types are written this way is decided only by where the
        // attribute is placed.
        return true;
    }

    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, [AllowNull] object existingValue, JsonSerializer serializer)
    {
        // CanRead is false, so Newtonsoft reads these types with its default handling and does not
        // call this method.
        throw new NotSupportedException();
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, [AllowNull] object value, JsonSerializer serializer)
    {
        // A null value is written as JSON null, not as an empty object.
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        var type = value.GetType();
        // The value must resolve to an object contract; a primitive or collection value would fail
        // this cast.
        var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(type);

        writer.WriteStartObject();
        foreach (var property in contract.Properties)
        {
            // A property is written only if it is selected and the serializer would write it
            // anyway: not ignored, readable, and allowed by ShouldSerialize.
            if (PropertyIsNotWritable(property, value)) continue;

            var propertyValue = property.ValueProvider?.GetValue(value);
            // A property-level NullValueHandling overrides the serializer setting. Nulls are
            // skipped only when the result is Ignore; otherwise they are written as null.
            if (null == propertyValue && (property.NullValueHandling ?? serializer.NullValueHandling) == NullValueHandling.Ignore) continue;

            var propertyName = property.PropertyName ?? property.UnderlyingName;
            if (null == propertyName) continue;

            writer.WritePropertyName(propertyName);
            WritePropertyValue(writer, property, propertyValue, serializer);
        }

        writer.WriteEndObject();
    }

    private bool PropertyIsNotWritable(JsonProperty property, object value)
        => !IsSelectedProperty(property)
            || property.Ignored
            || !property.Readable
            || (property.ShouldSerialize != null && !property.ShouldSerialize(value));

    private bool IsSelectedProperty(JsonProperty property)
    {
        // Compares the JSON name, not the C# member name, and the match is case-sensitive. For
        // example, "container_note" selects Note, but "Note" would not.
        if (SelectedProperties.Contains(property.PropertyName))
        {
            return true;
        }

        return false;
    }

    private static void WritePropertyValue(JsonWriter writer, JsonProperty property, [AllowNull] object? propertyValue, JsonSerializer serializer)
    {
        // A converter on the property itself comes first. Otherwise the serializer picks
        // converters by the value's type.
        if (property.Converter != null)
        {
            property.Converter.WriteJson(writer, propertyValue, serializer);
            return;
        }

        serializer.Serialize(writer, propertyValue);
    }
}
