/*
 * Ready-made serializer settings that either drop or keep every null-valued property.
 */
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

public class JsonSerializationBehavior : JsonSerializerSettings
{
    /// <summary>
    /// Each access returns a new instance, so changing one result leaves the next unaffected.
    /// </summary>
    public static JsonSerializationBehavior ExcludeAllNullValues => new()
    {
        NullValueHandling = NullValueHandling.Ignore
    };

    public static JsonSerializationBehavior IncludeAllNullValues => new()
    {
        NullValueHandling = NullValueHandling.Include
    };
}
