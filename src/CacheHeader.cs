/*
 * Reads and writes a cache header's version, database and session fields through a RawStream.
 */
using System;
using IxvoNo.Common.Stream;

public struct CacheHeader : IStreamable
{
    public ushort ClientVersion;
    public byte   DatabaseID;
    public Guid   SessionID;

    public void ReadFromStream(RawStream stream)
    {
        ClientVersion = stream.ReadUInt16();
        DatabaseID = stream.ReadByte();
        SessionID = stream.ReadGuid();
    }

    public void WriteToStream(RawStream stream)
    {
        // Field order must match ReadFromStream, otherwise reads land on the wrong bytes.
        stream.WriteUInt16(ClientVersion);
        stream.WriteByte(DatabaseID);
        stream.WriteGuid(SessionID);
    }
}
