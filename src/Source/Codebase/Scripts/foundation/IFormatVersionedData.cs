namespace alsanor.spiritbubbles.foundation
{
    /// <summary>Serialized data with the version of the format it was written in.</summary>
    public interface IFormatVersionedData
    {
        string Data { get; }
        int FormatVersion { get; }
    }
}
