/*
 * Serializable config that pairs sound keys with sound values, kept in separate lists for item
 * sounds and location sounds.
 */
using System;
using System.Collections.Generic;

namespace alsanor.switchcraft.application
{
    [Serializable]
    public class ChapterSoundsConfig
    {
        public List<SoundReferenceConfig> itemSounds;
        public List<SoundReferenceConfig> locationSounds;
    }

    [Serializable]
    public class SoundReferenceConfig
    {
        public string soundKey;
        public string soundValue;
    }
}
