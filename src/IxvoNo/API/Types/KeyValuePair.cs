/*
 * Streams a key and a value as two texts, key first, and ToPair turns them into the
 * KeyValuePairs.Pair used by product options.
 */
using IxvoNo.DTS;
using static IxvoNo.DTS.ProductsList;

using IxvoNo.Common;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Types
{
    public struct KeyValuePair : IStreamable
    {
        public string key;
        public string value;

        public void ReadFromStream(RawStream stream)
        {
            key = stream.ReadText();
            value = stream.ReadText();
        }

        public void WriteToStream(RawStream stream)
        {
            stream.WriteText(key);
            stream.WriteText(value);
        }

        public KeyValuePairs.Pair ToPair()
        {
            return new KeyValuePairs.Pair(key, value);
        }
    }
}
