/*
 * Task-center entry identified solely by Code: the equality operators, both Equals overloads and
 * GetHashCode all reduce to it, while Clone copies all six properties.
 */
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Gartenia.ESales.ApiConnector.Models.Taskcenter;

/// <summary>
/// Inside this namespace the name Task binds to this class rather than to
/// System.Threading.Tasks.Task from the using directive, because types of the enclosing namespace
/// take precedence.
/// </summary>
public class Task
{
    [JsonProperty("code")]
    public string? Code { get; set; }

    [JsonProperty("title")]
    public string? Title { get; set; }

    [JsonProperty("description")]
    public string? Description { get; set; }

    [JsonProperty("completed")]
    [JsonConverter(typeof(IntBoolConverter))]
    public bool IsCompleted { get; set; }

    [JsonProperty("priority")]
    public TaskPriority? Priority { get; set; }

    [JsonProperty("category")]
    [JsonConverter(typeof(LowerCaseStringEnumConverter))]
    public TaskCategory? Category { get; set; }

    public static bool operator ==(Task? left, Task? right)
    {
        return ((left is not null && right is not null) && left.Equals(right)) || (left is null && right is null);
    }

    public static bool operator !=(Task? left, Task? right)
    {
        return !(left == right);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Task);
    }

    public override int GetHashCode()
    {
        HashCode hashCode = new HashCode();
        hashCode.Add(Code);
        return hashCode.ToHashCode();
    }

    public virtual bool Equals(Task? other)
    {
        // Title, completion state and the other fields are ignored, so two tasks with the same
        // Code compare equal, and so do two tasks whose Code is null.
        return other is not null && Code == other.Code;
    }

    public virtual Task Clone()
    {
        return new Task
        {
            Code = Code,
            Title = Title,
            Description = Description,
            Priority = Priority,
            IsCompleted = IsCompleted,
            Category = Category
        };
    }
}
