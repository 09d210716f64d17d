/*
 * Maps character identifiers to a colour and a display name, stored in a ScriptableObject list
 * that is searched in order. Both lookups fall back when nothing matches: the colour to
 * defaultColor, the name to the identifier itself.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using alsanor.spiritbubbles;

namespace alsanor.switchcraft.application
{
    public class CharacterDescriptionsConfig : ScriptableObject, ICharacterColorsConfig, IInjectable
    {
        public Color defaultColor;
        /// <summary>
        /// Find returns the first match, so if two entries share a character, the first one wins.
        /// </summary>
        public List<Entry> entries = new List<Entry>();

        [Serializable]
        public class Entry
        {
            public string character;
            public string displayName;
            public Color color;
        }

        public Color GetColor(string character) {

            var entry = entries.Find(e => e.character == character);
            return entry != null ? entry.color : defaultColor;
        }

        public string GetDisplayName(string character) {
            var entry = entries.Find(e => e.character == character);
            // The raw identifier is returned both when no entry matches and when the matching
            // entry has a null or empty displayName.
            return entry != null && !String.IsNullOrEmpty(entry.displayName) ? entry.displayName : character;
        }
    }
}
