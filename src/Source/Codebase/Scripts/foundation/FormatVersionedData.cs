/*
 * An immutable pair of a data string and its format version that implements both
 * IFormatVersionedData and Alsanor.Core.Data.ISbsData; the copy constructors take either
 * interface, so values convert between the two. Serialize and Deserialize pass to
 * FormatVersionedDataJsonSerialization.
 */
namespace alsanor.spiritbubbles.foundation
{
    public class FormatVersionedData : IFormatVersionedData, Alsanor.Core.Data.ISbsData
    {
        public FormatVersionedData(string data, int formatVersion)
        {
            Data = data;
            FormatVersion = formatVersion;
        }

        public FormatVersionedData(IFormatVersionedData other) : this(other.Data, other.FormatVersion)
        {
        }

        public FormatVersionedData(Alsanor.Core.Data.ISbsData other) : this(other.Data, other.FormatVersion)
        {
        }

        public string Data { get; }
        public int FormatVersion { get; }

        public static string Serialize(IFormatVersionedData data)
        {
            return FormatVersionedDataJsonSerialization.Serialize(data);
        }

        public static IFormatVersionedData Deserialize(string serialized)
        {
            return FormatVersionedDataJsonSerialization.Deserialize(serialized);
        }
    }
}
