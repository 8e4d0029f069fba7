/*
 * Outcome of a configuration save, plus an extra AlreadyApplied boolean flag.
 */
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages.Config;

public class ConfigSaveResponse : ResultResponse
{
    public bool AlreadyApplied { get; set; }
}
