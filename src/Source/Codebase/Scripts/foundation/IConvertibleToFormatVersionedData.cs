/*
 * Implemented by objects that can give their own versioned serialized form.
 */
namespace alsanor.spiritbubbles.foundation
{
    public interface IConvertibleToFormatVersionedData
    {
        IFormatVersionedData ToFormatVersionedData();
    }
}
