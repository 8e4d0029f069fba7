/*
 * A single resource kind, Container, tagged with the string container.
 */
namespace Gartenia.ESales.ApiConnector.Models.Resource
{
    public enum ResourceType
    {
        [StringValue("container")]
        Container
    }
}
