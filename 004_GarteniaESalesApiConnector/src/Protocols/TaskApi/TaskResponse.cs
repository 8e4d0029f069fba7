/*
 * Reply shapes for one task. The payload's Task is the task-center model, not the threading Task.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.ESales.ApiConnector.Models.Taskcenter;
using Newtonsoft.Json;

namespace Gartenia.ESales.ApiConnector.Protocols.TaskApi;

[ExcludeFromCodeCoverage]
public class TaskResponse : ApiResponse
{
    [JsonProperty("result")]
    public required TaskResponseResult Result { get; set; }
}

[ExcludeFromCodeCoverage]
public class TaskResponseResult : IApiResponseResult
{
    /// <summary>
    /// The model type shares its name with System.Threading.Tasks.Task, and the using directives
    /// here decide which one is meant.
    /// </summary>
    [JsonProperty("task")]
    public required Task Task { get; set; }
}
