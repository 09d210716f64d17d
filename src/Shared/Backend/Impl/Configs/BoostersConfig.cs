/*
 * Booster settings keyed by string. GetBooster searches the values by their own type field rather
 * than by the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace alsanor.switchcraft.application
{
    public class BoostersConfig : IConfig
    {
        [Serializable]
        public class BoostersConfigItem
        {
            public string type;
            public bool isPreGame;
            public int index;
            public string name;
            public string description;
            public int price;
            public int amount;
            public int tutorialAtLevel;
            public int tutorialFreeAmount;
        }

        public Dictionary<string, BoostersConfigItem> boosters = new Dictionary<string, BoostersConfigItem>();

        public BoostersConfigItem GetBooster(string type)
        {
            // Linear scan that returns null when no item matches. With duplicate types, whichever
            // item the dictionary enumerates first wins.
            return boosters.Values.FirstOrDefault(t => t.type == type);
        }
    }
}
