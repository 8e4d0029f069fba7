/*
 * Reads and updates string values, each addressed by a path and a code.
 */
namespace Gartenia.VelroNex.Core.ESales.Api;

public interface IConfigApiConnector
{
    Task<string> Get(string path, string code);
    Task<string> Update(string path, string code, string value);
}
