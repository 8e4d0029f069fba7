/*
 * Explicit values invert the names: High is 1, Low 3, so ascending order puts High first.
 */
namespace Gartenia.ESales.ApiConnector.Models.Taskcenter
{
    public enum TaskPriority
    {
        Low = 3,
        Medium = 2,
        High = 1
    }
}
