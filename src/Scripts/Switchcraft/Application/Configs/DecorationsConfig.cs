/*
 * Holds display data for each decoration: its name, menu and hub sprites, and trivia, in a
 * ScriptableObject list. GetDescription returns the first entry with a matching id, or null when
 * there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace alsanor.switchcraft.application
{
    public class DecorationsConfig : ScriptableObject
    {
        public List<Entry> entries = new List<Entry>();

        [Serializable]
        public class Entry
        {
            public string decorationId;
            public string displayName;
            public Sprite menuSprite;
            public Sprite hubSprite;
            public string trivia;
        }
        
        public Entry GetDescription(string decorationId) { 
            return entries.Find(e => e.decorationId == decorationId);
        }

        /// <summary>
        /// Returns the text before the first underscore, e.g. "lamp_red_2" gives "lamp". An id
        /// without an underscore is returned whole.
        /// </summary>
        public static string GetSlotId(string decorationId) {
            return decorationId.Split(new char[] { '_' }).First();
        }   
    }
}
