/*
 * Wraps the task endpoints: create, fetch by code, and patch. Each sends its request through the
 * shared connector inside the inherited PerformExceptionHandledConnectorOperation and parses the
 * reply as a TaskResponse. Task bodies are serialized with ExcludeAllNullValues before the guarded
 * operation runs. Reply parsing checks for server errors first, then rewraps any EndpointException
 * from the base parser as TaskException.
 */
using Gartenia.ESales.ApiConnector.Models.Taskcenter;
using Gartenia.ESales.ApiConnector.Protocols;
using Gartenia.ESales.ApiConnector.Protocols.Json;
using Gartenia.ESales.ApiConnector.Protocols.TaskApi;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace Gartenia.ESales.ApiConnector.Endpoints
{
    /// <summary>
    /// Task parameters are written as Models.Taskcenter.Task because the name Task alone would
    /// clash with System.Threading.Tasks.Task, which is also imported.
    /// </summary>
    public class TaskApi : Endpoint
    {
        private readonly ESalesApiConnector connector;

        /// <summary>
        ///     Constructor for task api
        /// </summary>
        /// <param name="connector">ESalesApiConnector instance</param>
        public TaskApi(ESalesApiConnector connector)
        {
            this.connector = connector;
        }

        /// <summary>
        ///     Post a new task
        /// </summary>
        /// <param name="task">Task to create</param>
        /// <returns></returns>
        public async Task<TaskResponse> CreateTask(Models.Taskcenter.Task task)
        {
            string content = JsonConvert.SerializeObject(task, JsonSerializationBehavior.ExcludeAllNullValues);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                return await SingleTaskFromResponse(await connector.PostAsync("task", content));
            });
        }

        /// <summary>
        ///     Get task by code
        /// </summary>
        /// <param name="taskCode">The code of the requested task</param>
        /// <returns></returns>
        public async Task<TaskResponse> GetTaskByCode(string taskCode)
        {
            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // The code is appended to the path as given, so taskCode "abc" requests
                // "task/abc".
                return await SingleTaskFromResponse(await connector.GetAsync("task/" + taskCode));
            });
        }

        /// <summary>
        ///     Patch a task
        /// </summary>
        /// <param name="task">Task to be patched, identified by its code</param>
        /// <returns></returns>
        public async Task<TaskResponse> PatchTask(Models.Taskcenter.Task task)
        {
            string content = JsonConvert.SerializeObject(task, JsonSerializationBehavior.ExcludeAllNullValues);

            return await PerformExceptionHandledConnectorOperation(async () =>
            {
                // The task's own Code picks the target, and the whole serialized task is sent as
                // the body. OrderApi's patches, by contrast, copy only chosen fields.
                return await SingleTaskFromResponse(await connector.PatchAsync("task/" + task.Code, content));
            });
        }

       
        private static async Task<TaskResponse> SingleTaskFromResponse(HttpResponseMessage response)
        {
            return await ParseResponse<TaskResponse>(response);
        }

        /// <summary>
        /// Hides the inherited parser so that the reply helper above gets task-specific error
        /// translation.
        /// </summary>
        protected static async Task<TResponse> ParseResponse<TResponse>(HttpResponseMessage response)
        {
            // This runs outside the try, so server-error exceptions keep their own type.
            await ThrowExceptionOnServerError(response);
            try
            {
                // The base parser is named explicitly; an unqualified call would call this method
                // again.
                return await Endpoint.ParseResponse<TResponse>(response);
            }
            catch (EndpointException e)
            {
                // Parsing failures reach callers as TaskException, carrying the message only.
                throw new TaskException(e.Message);
            }
        }
    }
}
