/*
 * Implemented by replies sent in parts; EndOfTransmission marks the final part.
 */
namespace Gartenia.VelroNex.Protocol.Messages.Api;

public interface IDivisible
{
    bool EndOfTransmission { get; set; }
}
