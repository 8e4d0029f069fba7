/*
 * Converts envelopes to UTF-8 JSON with Newtonsoft.Json and back. A failure in either direction, a
 * null result included, reaches the caller as a ProtocolException that carries the original error
 * text.
 */
using System.Text;
using Gartenia.VelroNex.Protocol.Exceptions;
using Gartenia.VelroNex.Protocol.Messages;
using Newtonsoft.Json;

namespace Gartenia.VelroNex.Protocol.Transport.Packing;

public class JsonEnvelopePacker<TMessage>: Api.IPackingStrategy<Envelope>
{
    /// <summary>
    /// MissingMemberHandling.Error makes deserialization throw when the JSON has a property the
    /// target type lacks, so unexpected input fails instead of being dropped.
    /// </summary>
    private readonly JsonSerializerSettings settings = new() { MissingMemberHandling = MissingMemberHandling.Error };

    public byte[] Pack<T>(T envelope)
        where T : Envelope
    {
        try
        {
            // Json.NET writes the envelope's byte-array body as a Base64 string.
            var jsonEncodedEnvelope = JsonConvert.SerializeObject(envelope, this.settings);
            return Encoding.UTF8.GetBytes(jsonEncodedEnvelope);
        }
        catch (Exception exception)
        {
            throw ProtocolException.ForEnvelopePackingFailed(exception.Message);
        }
    }

    public T UnpackAs<T>(byte[] packedEnvelope) where T : Envelope
    {
        try
        {
            var jsonEncodedEnvelope = Encoding.UTF8.GetString(packedEnvelope);

            var envelope = JsonConvert.DeserializeObject<T>(jsonEncodedEnvelope, this.settings);

            // The JSON literal null deserializes without error but yields null, so it is rejected
            // here.
            if (envelope == null)
            {
                throw ProtocolException.ForEnvelopeUnpackingFailed("Resulting envelop was NULL");
            }

            return envelope;
        }
        catch (Exception exception)
        {
            throw ProtocolException.ForEnvelopeUnpackingFailed(exception.Message);
        }
    }
}
