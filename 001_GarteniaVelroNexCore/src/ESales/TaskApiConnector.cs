/*
 * Creates, patches and looks up taskcenter tasks in eSales through the given API client. Create
 * and Update pass the response to HandleReponseMessages. Get does not; it returns null when the
 * response or its result is missing, rather than going through that check.
 */
using Gartenia.VelroNex.Core.ESales.Api;
using Gartenia.ESales.ApiConnector;
using Gartenia.ESales.ApiConnector.Endpoints;
using Gartenia.ESales.ApiConnector.Models.Taskcenter;
using TaskcenterTask = Gartenia.ESales.ApiConnector.Models.Taskcenter.Task;

namespace Gartenia.VelroNex.Core.ESales;

public class TaskApiConnector(GarteniaESalesApiConnector eSalesApiConnector) 
    : ApiConnector(eSalesApiConnector), ITaskApiConnector
{
    public async Task<TaskcenterTask?> Create(TaskcenterTask task)
    {
        var response = await this.eSalesApiConnector.Task.CreateTask(task);
        HandleReponseMessages(response);

        return response.Result.Task;
    }

    public async Task<TaskcenterTask?> Update(TaskcenterTask task)
    {
        var response = await this.eSalesApiConnector.Task.PatchTask(task);

        HandleReponseMessages(response);

        return response.Result.Task;
    }

    public async Task<TaskcenterTask?> Get(string taskCode)
    {
        var response = await this.eSalesApiConnector.Task.GetTaskByCode(taskCode);

        // Null-conditional access yields null if the response, its Result or its Task is null.
        return response?.Result?.Task;
    }
}
