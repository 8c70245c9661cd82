// The messages chain the fluent writers below on their Packets without importing this namespace.
global using IxvoNo.Common.Stream;

using System;
using System.IO;
using System.Text;

namespace IxvoNo.Common.Stream
{
    /// <summary>
    /// Binary values in the program's wire format, little-endian: a Guid is 16 bytes, a bool 1 byte,
    /// bytes and texts (UTF-8) carry a u32 length first (0xFFFFFFFF for a null text), arrays a u32 count,
    /// a nullable value a bool flag first. A stream either writes (new RawStream(capacity)) or reads
    /// (new RawStream(length, data)).
    /// </summary>
    public class RawStream
    {
        /// <summary>
        /// Guid.ToByteArray gives 16 bytes, and ReadGuid reads exactly this many.
        /// </summary>
        public const int GUID_SIZE = 16;
        public const int BOOLEAN_SIZE = 1;
        /// <summary>
        /// ReadText reads this length as a null text. WriteText writes uint.MaxValue itself, so the
        /// two values must stay equal.
        /// </summary>
        private const uint NullText = uint.MaxValue;

        /// <summary>
        /// The constructors and Reset set the mode. WriteRaw and ReadRaw throw
        /// InvalidOperationException when called in the other mode.
        /// </summary>
        private RawStreamModes mode;
        /// <summary>
        /// Only set in write mode. Reset drops it, so what was written is lost.
        /// </summary>
        private MemoryStream written;
        private byte[] data;
        /// <summary>
        /// In read mode this can be smaller than data.Length: reading stops at length, not at the
        /// end of the buffer.
        /// </summary>
        private int length;
        private int position;

        /// <summary>
        /// The capacity is only the MemoryStream's starting size; it grows as more is written.
        /// </summary>
        public RawStream(int capacity)
        {
            mode = RawStreamModes.Write;
            written = new MemoryStream(capacity);
        }

        public RawStream(int length, byte[] data)
        {
            Reset(length, data);
        }

        /// <summary>
        /// Puts any stream, a writing one included, into read mode over the given buffer from its
        /// start. One object can be reused for several buffers this way.
        /// </summary>
        public void Reset(int length, byte[] data)
        {
            mode = RawStreamModes.Read;
            written = null;
            this.data = data;
            this.length = length;
            position = 0;
        }

        public RawStreamModes GetMode() => mode;

        public int DataLength => mode == RawStreamModes.Write ? (int)written.Length : length;

        /// <summary>Write mode: the bytes written. Read mode: the whole buffer, wherever reading stands.</summary>
        public virtual byte[] GetRawContent() => mode == RawStreamModes.Write ? written.ToArray() : data;

        /// <summary>
        /// Every typed writer in RawStreamWriters ends here. In read mode this throws before
        /// anything is written.
        /// </summary>
        internal void WriteRaw(byte[] bytes)
        {
            if (mode != RawStreamModes.Write) throw new InvalidOperationException("the stream is in read mode");
            written.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Copies the bytes out and advances position. A negative count or one past length throws
        /// EndOfStreamException and leaves position as it was. For example, with length 10 and
        /// position 8, asking for 4 bytes fails because 12 &gt; 10.
        /// </summary>
        private byte[] ReadRaw(int count)
        {
            if (mode != RawStreamModes.Read) throw new InvalidOperationException("the stream is in write mode");
            if (count < 0 || position + count > length) throw new EndOfStreamException($"can't read {count} bytes at {position} of {length}");
            var result = new byte[count];
            Array.Copy(data, position, result, 0, count);
            position += count;
            return result;
        }

        /// <summary>
        /// Hands the writing to the value itself. The result is typed RawStream, so a chain that
        /// goes through here loses its subtype, unlike the extension writers.
        /// </summary>
        public RawStream Write<T>(T value) where T : IStreamable
        {
            value.WriteToStream(this);
            return this;
        }

        /// <summary>
        /// Writes the element count as a u32, then each element in order; this is the layout
        /// ReadArray expects. A null array throws NullReferenceException.
        /// </summary>
        public RawStream WriteArray<T>(T[] values) where T : IStreamable
        {
            this.WriteUInt32((uint)values.Length);
            foreach (var value in values) Write(value);
            return this;
        }

        public byte ReadByte() => ReadRaw(1)[0];
        /// <summary>
        /// Any non-zero byte reads as true, not just 1.
        /// </summary>
        public bool ReadBoolean() => ReadByte() != 0;
        public ushort ReadUInt16() => BitConverter.ToUInt16(ReadRaw(2), 0);
        public int ReadInt32() => BitConverter.ToInt32(ReadRaw(4), 0);
        public uint ReadUInt32() => BitConverter.ToUInt32(ReadRaw(4), 0);
        public float ReadSingle() => BitConverter.ToSingle(ReadRaw(4), 0);
        public Guid ReadGuid() => new Guid(ReadRaw(GUID_SIZE));
        /// <summary>
        /// Always consumes the flag byte. The value's bytes are read only when the flag is true.
        /// </summary>
        public Guid? ReadGuidNullable() => ReadBoolean() ? ReadGuid() : (Guid?)null;
        public float? ReadSingleNullable() => ReadBoolean() ? ReadSingle() : (float?)null;
        /// <summary>
        /// The u32 length is cast to int. A length above int.MaxValue turns negative, and ReadRaw
        /// rejects it.
        /// </summary>
        public byte[] ReadBytes() => ReadRaw((int)ReadUInt32());

        /// <summary>
        /// Checks for the null marker before casting the length. For example, FF FF FF FF gives
        /// null, 03 00 00 00 followed by three bytes gives a three-byte UTF-8 text, and a length of
        /// 0 gives an empty string, which is not null.
        /// </summary>
        public string ReadText()
        {
            var byteCount = ReadUInt32();
            return byteCount == NullText ? null : Encoding.UTF8.GetString(ReadRaw((int)byteCount));
        }

        public Guid[] ReadGuidArray() => ReadArrayOf(ReadGuid);
        public string[] ReadTextArray() => ReadArrayOf(ReadText);

        /// <summary>
        /// Creates the value with its parameterless constructor, then lets it fill itself from the
        /// stream at the current position.
        /// </summary>
        public T Read<T>() where T : IStreamable, new()
        {
            var value = new T();
            value.ReadFromStream(this);
            return value;
        }

        public T[] ReadArray<T>() where T : IStreamable, new() => ReadArrayOf(Read<T>);

        /// <summary>
        /// Reads the u32 count and sizes the array from it first, then calls readOne once per slot
        /// in order. Each call consumes its own bytes, so the elements must follow one another with
        /// no gaps.
        /// </summary>
        private T[] ReadArrayOf<T>(Func<T> readOne)
        {
            var result = new T[ReadUInt32()];
            for (int i = 0; i < result.Length; i++) result[i] = readOne();
            return result;
        }
    }

    /// <summary>The writers return the stream they were called on, so a chain keeps its type (a Packet stays a Packet).</summary>
    public static class RawStreamWriters
    {
        /// <summary>
        /// Each writer is generic over the stream type and returns the same object it was given, so
        /// a Packet chain stays typed Packet.
        /// </summary>
        public static S WriteByte<S>(this S stream, byte value) where S : RawStream => Raw(stream, new[] { value });
        /// <summary>
        /// true is written as 1 and false as 0. ReadBoolean accepts any non-zero byte.
        /// </summary>
        public static S WriteBoolean<S>(this S stream, bool value) where S : RawStream => stream.WriteByte(value ? (byte)1 : (byte)0);
        public static S WriteUInt16<S>(this S stream, ushort value) where S : RawStream => Raw(stream, BitConverter.GetBytes(value));
        public static S WriteInt32<S>(this S stream, int value) where S : RawStream => Raw(stream, BitConverter.GetBytes(value));
        public static S WriteUInt32<S>(this S stream, uint value) where S : RawStream => Raw(stream, BitConverter.GetBytes(value));
        public static S WriteSingle<S>(this S stream, float value) where S : RawStream => Raw(stream, BitConverter.GetBytes(value));
        public static S WriteGuid<S>(this S stream, Guid value) where S : RawStream => Raw(stream, value.ToByteArray());
        /// <summary>
        /// Writes the length first, then the raw bytes. A null array throws NullReferenceException.
        /// </summary>
        public static S WriteBytes<S>(this S stream, byte[] value) where S : RawStream => Raw(stream.WriteUInt32((uint)value.Length), value);

        /// <summary>
        /// A null text writes only the marker, with no bytes after it. Otherwise the count is in
        /// UTF-8 bytes, not characters: "é" is written with a count of 2.
        /// </summary>
        public static S WriteText<S>(this S stream, string value) where S : RawStream =>
            value == null ? stream.WriteUInt32(uint.MaxValue) : stream.WriteBytes(Encoding.UTF8.GetBytes(value));

        /// <summary>
        /// Writes a one-byte flag, followed by the four float bytes only when there is a value.
        /// ReadSingleNullable reads it back the same way.
        /// </summary>
        public static S WriteSingleNullable<S>(this S stream, float? value) where S : RawStream =>
            value.HasValue ? stream.WriteBoolean(true).WriteSingle(value.Value) : stream.WriteBoolean(false);

        /// <summary>
        /// Writes the count as a u32, then 16 bytes per id. ReadGuidArray reads back the same
        /// layout.
        /// </summary>
        public static S WriteGuidArray<S>(this S stream, Guid[] values) where S : RawStream
        {
            stream.WriteUInt32((uint)values.Length);
            foreach (var value in values) stream.WriteGuid(value);
            return stream;
        }

        /// <summary>
        /// Sends the bytes through WriteRaw and returns the caller's own stream object, which keeps
        /// its subtype.
        /// </summary>
        private static S Raw<S>(S stream, byte[] bytes) where S : RawStream
        {
            stream.WriteRaw(bytes);
            return stream;
        }
    }
}
