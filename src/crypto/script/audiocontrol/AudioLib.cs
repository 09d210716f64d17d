/// <summary>
/// Enums naming the audio channels, whether a sub-item is a clip or an item, and the ways to pick
/// among sub-items.
/// </summary>
public enum AudioChannelType 
    {
        Default,
        Music,
        Ambience,
    }

public enum AudioSubItemType
    {
        Clip,
        Item,
    }

public enum AudioPickSubItemMode
    {
        Disabled,
        Random,
        RandomNotSameTwice,
        Sequence,
        SequenceWithRandomStart,
        AllSimultaneously,
        TwoSimultaneously,
        StartLoopSequenceWithFirst,
        RandomNotSameTwiceOddsEvens,
    }
