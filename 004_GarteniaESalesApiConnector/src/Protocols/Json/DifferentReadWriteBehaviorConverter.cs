/*
 * JSON converter that sends reading to one converter and writing to another. Both are created by
 * reflection from a type and its constructor arguments.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

internal class DifferentReadWriteBehaviorConverter : JsonConverter
{
    protected Type readBehaviorType;
    protected JsonConverter? readBehavior;

    protected Type writeBehaviorType;
    protected JsonConverter? writeBehavior;

    public DifferentReadWriteBehaviorConverter(Type readBehaviorType, object?[] readBehaviorParams, Type writeBehaviorType, object?[] writeBehaviorParams)
    {
        this.readBehaviorType = readBehaviorType;
        // The "as" cast leaves the field null when the created object is not a JsonConverter.
        // Activator throws if no constructor matches the parameters.
        readBehavior = Activator.CreateInstance(readBehaviorType, readBehaviorParams) as JsonConverter;

        this.writeBehaviorType = writeBehaviorType;
        writeBehavior = Activator.CreateInstance(writeBehaviorType, writeBehaviorParams) as JsonConverter;
    }


    /// <summary>
    /// The type is handled only when both converters exist and both accept it.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        return readBehavior != null &&
               writeBehavior != null &&
               readBehavior.CanConvert(objectType) &&
               writeBehavior.CanConvert(objectType);
    }

    /// <summary>
    /// If a converter is null, reading returns null and writing outputs nothing.
    /// </summary>
    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        return readBehavior?.ReadJson(reader, objectType, existingValue, serializer);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        writeBehavior?.WriteJson(writer, value, serializer);
    }
}
