/*
 * Contract resolver that keeps null values only for properties named in a given list. Other
 * properties are written only when they are not null. It decides per instance at write time by
 * reading the value through reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Gartenia.ESales.ApiConnector.Protocols.Json;

public class NullValueInclusionContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Names are compared with the CLR member name when one exists, not the JSON name.
    /// </summary>
    private string[] propertyNamesToIncludeWhenNull;

    /// <summary>
    /// Because of params, the resolver can be built with no names, and then every null property is
    /// left out.
    /// </summary>
    public NullValueInclusionContractResolver(params string[] propertyNamesToIncludeWhenNull)
    {
        this.propertyNamesToIncludeWhenNull = propertyNamesToIncludeWhenNull;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        // The property is written when its value is not null or when its name is listed. With list
        // ["Comment"], a null Comment is written as null, while a null Phone is left out.
        property.ShouldSerialize = instance =>
        {
            // The underlying member name is preferred over the JSON name, so listed names must
            // match the member names.
            var propertyName = GetPropertyNameForMember(property, member);
            return PropertyIsNotNullOnInstance(propertyName, instance) || PropertyShouldBeIncludedWhenNull(propertyName);
        };

        return property;
    }

    private static string GetPropertyNameForMember(JsonProperty property, MemberInfo member)
    {
        return property.UnderlyingName
               ?? property.PropertyName
               ?? throw new JsonSerializationException($"JsonProperty name could not be resolved for member {member.DeclaringType}::{member.Name}");
    }
    
    private static bool PropertyIsNotNullOnInstance(string propertyName, object instance)
    {
        return GetPropertyValueForInstance(propertyName, instance) != null;
    }

    private bool PropertyShouldBeIncludedWhenNull(string propertyName)
    {
        return propertyNamesToIncludeWhenNull.Contains(propertyName);
    }

    /// <summary>
    /// This finds only public properties on the runtime type. A field or a missing property reads
    /// as null.
    /// </summary>
    private static object? GetPropertyValueForInstance(string propertyName, object instance)
    {
        return instance.GetType()
            .GetProperty(propertyName)?
            .GetValue(instance);
    }
}
