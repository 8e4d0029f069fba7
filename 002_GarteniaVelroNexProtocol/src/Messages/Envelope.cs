/*
 * Pairs a packed message body with the full name of its type. Contains compares that name with
 * typeof(T).ToString(), so a base class or a different generic argument does not match.
 */
using System.Diagnostics.CodeAnalysis;
using Gartenia.VelroNex.Protocol.Messages.Api;

namespace Gartenia.VelroNex.Protocol.Messages;

public class Envelope
{
    public Envelope()
    {
    }

    public required string MessageType { get; init; }

    public bool Contains<TMessage>() => this.MessageType == typeof(TMessage).ToString();
    
    public static Envelope WithMessage<TMessage>(byte[] message) =>
        new() { MessageType = typeof(TMessage).ToString(), Message = message };

    public byte[] Message { get; init; } = [];
}
