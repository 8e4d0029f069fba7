/*
 * Creates, updates and fetches taskcenter tasks; the alias keeps the model type apart from Task.
 */
using TaskcenterTask = Gartenia.ESales.ApiConnector.Models.Taskcenter.Task;

namespace Gartenia.VelroNex.Core.ESales.Api;

public interface ITaskApiConnector
{
    Task<TaskcenterTask> Create(TaskcenterTask entity);
    Task<TaskcenterTask> Update(TaskcenterTask entity);
    Task<TaskcenterTask> Get(string taskCode);
}
