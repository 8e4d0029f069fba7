/*
 * Tests the enveloped packer, which wraps a message in an envelope recording its type and unpacks
 * it only as that type.
 */
using Gartenia.VelroNex.Protocol.Exceptions;
using Gartenia.VelroNex.Protocol.Messages;
using Gartenia.VelroNex.Protocol.Messages.Config;
using Gartenia.VelroNex.Protocol.Messages.Connection;
using Gartenia.VelroNex.Protocol.Transport.Packing;

namespace Gartenia.VelroNex.Tests.Protocol;

public class PackerTests
{
    private readonly EnvelopedMessagePacker packer = new(new JsonMessagePacker(), new JsonEnvelopePacker<Envelope>());

    [Fact]
    public void AMessageRoundTripsThroughItsEnvelopeAndOnlyAsItsOwnType()
    {
        var packed = packer.Pack(new ConnectionRequest { ClientVersion = new Version(1, 2, 3) });

        Assert.Equal(new Version(1, 2, 3), packer.UnpackAs<ConnectionRequest>(packed).ClientVersion);
        // A plain envelope packer reads the same bytes, which shows the packed form is an envelope
        // that knows it holds a ConnectionRequest.
        Assert.True(new JsonEnvelopePacker<Envelope>().UnpackAs<Envelope>(packed).Contains<ConnectionRequest>());
        // Asking for another message type throws ProtocolException rather than returning a wrong
        // object, and so does a JSON null body.
        Assert.Throws<ProtocolException>(() => packer.UnpackAs<CheckConfigCompleteRequest>(packed));
        Assert.Throws<ProtocolException>(() => packer.UnpackAs<ConnectionRequest>("null"u8.ToArray()));
    }
}
