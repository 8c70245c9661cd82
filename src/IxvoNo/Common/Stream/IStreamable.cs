/*
 * Types that write themselves into a RawStream and read themselves back.
 */
namespace IxvoNo.Common.Stream
{
    public interface IStreamable
    {
        void ReadFromStream(RawStream stream);
        void WriteToStream(RawStream stream);
    }

    public enum RawStreamModes : byte
    {
        Read,
        Write
    }
}
