/*
 * Converts messages to UTF-8 JSON with Newtonsoft.Json and back. Packing wraps any error in a
 * ProtocolException. Unpacking leaves Json.NET's own exceptions unwrapped, so callers can see
 * either kind.
 */
using System.Text;
using Gartenia.VelroNex.Protocol.Exceptions;
using Gartenia.VelroNex.Protocol.Messages.Api;
using Newtonsoft.Json;

namespace Gartenia.VelroNex.Protocol.Transport.Packing;

public class JsonMessagePacker: Api.IPackingStrategy<Message>
{
    /// <summary>
    /// With MissingMemberHandling.Error, unpacking a message as a type missing one of its JSON
    /// properties throws. For example, a subclass's extra property fails when the data is read as
    /// its base.
    /// </summary>
    private readonly JsonSerializerSettings settings = new() { MissingMemberHandling = MissingMemberHandling.Error };

    public byte[] Pack<T>(T message)
        where T : Message
    {
        try
        {
            var jsonEncodedMessage = JsonConvert.SerializeObject(message, this.settings);
            return Encoding.UTF8.GetBytes(jsonEncodedMessage);
        }
        catch (Exception exception)
        {
            throw ProtocolException.ForMessagePackingFailed(exception.Message);
        }
    }

    public T UnpackAs<T>(byte[] packedMessage)
        where T : Message
    {
        var jsonEncodedMessage = Encoding.UTF8.GetString(packedMessage);
        
        // Deserializes into the requested T only, using T's members and not any type recorded in
        // the data.
        var message = JsonConvert.DeserializeObject<T>(jsonEncodedMessage, this.settings);

        if (message == null)
        {
            throw ProtocolException.ForMessageUnpackingFailed("Resulting message was NULL");
        }
        
        return message;
    }
}
