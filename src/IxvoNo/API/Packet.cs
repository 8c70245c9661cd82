/*
 * Wraps a RawStream as a network message tagged with a client opcode. On the wire a message has a
 * 6-byte header, a 2-byte opcode and a 4-byte content length, followed by the content. Outgoing
 * packets are written body first and only get the header when GetRawContent runs in write mode.
 * The byte-array constructor consumes the header, so later reads start at the content.
 */
using System;

using IxvoNo.Common.Stream;
using IxvoNo.Common;

using Enums = IxvoNo.API.Enums;

namespace IxvoNo.API
{
    public class Packet : RawStream
    {
        public readonly Enums.ClientOpCode opCode;

        public const byte PacketHeaderSize = 0x06;
        private static readonly RawStream packetHeaderAnalyzerInstance = new RawStream(16, (byte[])null);

        public Packet(Enums.ClientOpCode opCode, int contentLength = 0)
            : base(contentLength)
        {
            this.opCode = opCode;
        }

        public Packet(byte[] data)
            : base(data.Length, data)
        {
            this.opCode = (Enums.ClientOpCode)ReadUInt16();
            var contentLength = ReadUInt32();
            // A mismatch is only logged and reading goes on; e.g. a 10-byte body needs a 16-byte
            // array.
            if((contentLength + PacketHeaderSize) != data.Length)
            {
                LogHelper.Collector.LogError(this, $"mismatch packet size in header ({contentLength}) and data array ({data.Length - PacketHeaderSize})!");
            }
        }

        public override byte[] GetRawContent()
        {
            if(GetMode() == RawStreamModes.Write)
            {
                // The header is built in the order the reading constructor expects: the opcode,
                // then the content through WriteBytes, whose length field takes the header's last
                // 4 bytes.
                var content = base.GetRawContent();
                return (new RawStream((content.Length + PacketHeaderSize)))
                    .WriteUInt16((ushort)opCode)
                    .WriteBytes(content)
                    .GetRawContent();
            }
            else
            {
                return base.GetRawContent();
            }
        }

        public override string ToString()
        {
            var content = GetRawContent();
            string data;
            // Dumps stop at 512 bytes to keep log lines bounded, and the size shown leaves out the
            // 6 header bytes.
            if(content.Length > 512)
            {
                data = $"[{BitConverter.ToString(content, 0, 512)}...] (only {512} first bytes are shown)";
            }
            else
            {
                data = $"[{BitConverter.ToString(content, 0, content.Length)}]";
            }
            return $"Opcode [{opCode}] (size:{content.Length - PacketHeaderSize}), data {data}";
        }

        public static uint GetContentLengthFromPacketHeader(byte[] packet)
        {
            if((packet == null) || (packet.Length < PacketHeaderSize))
            {
                LogHelper.Collector.LogError(null, $"can't get packet size from {packet?.Length ?? 0} first bytes");
            }
            // Reuses one static stream instead of allocating on each call, and skips the opcode to
            // reach the length field.
            packetHeaderAnalyzerInstance.Reset(PacketHeaderSize, packet);
            packetHeaderAnalyzerInstance.ReadUInt16();
            return packetHeaderAnalyzerInstance.ReadUInt32();
        }
    }
}
