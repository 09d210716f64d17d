using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alsanor.Coroutines;

namespace PuzzleCore
{
    [System.Serializable]
    public class PowerUpConfig : System.ICloneable, ISerializationCallbackReceiver
    {
        [System.Serializable]
        public class ChargeConfig
        {
            public string type;
            public int[] single;
            public int[] multi;
        }

        /// <summary>
        /// Array mirror of charge that Unity can serialize, since Unity does not serialize a
        /// Dictionary; it is rebuilt from charge before each serialization.
        /// </summary>
        [SerializeField] private ChargeConfig[] _charge;

        public bool enabled;
        public Dictionary<string, ChargeConfig> charge = new Dictionary<string, ChargeConfig>();

        public void OnBeforeSerialize()
        {
            _charge = null;
            if (charge != null)
            {
                _charge = new ChargeConfig[charge.Count];
                var i = 0;
                foreach (var c in charge)
                {
                    // Stamps the dictionary key into type so the key survives in the array and can
                    // rebuild the map on load.
                    c.Value.type = c.Key;
                    _charge[i++] = c.Value;
                }
            }
        }

        public void OnAfterDeserialize()
        {
            if (_charge != null)
            {
                for (int i = 0; i < _charge.Length; i++)
                {
                    // Entries are added without clearing charge first, and a repeated type keeps
                    // the later entry.
                    charge[_charge[i].type] = _charge[i];
                }
            }
        }

        public ChargeConfig GetChargeConfig(string type)
        {
            ChargeConfig config;
            // A type missing from charge, or one whose single array is null or empty, yields null;
            // multi is not checked.
            if (charge.TryGetValue(type, out config) && config.single != null && config.single.Length > 0)
            {
                return config;
            }

            return null;
        }

        public object Clone()
        {
            // Each ChargeConfig is a new object, but its single and multi arrays are shared with
            // the source, and type stays unset until the next OnBeforeSerialize.
            return new PowerUpConfig
            {
                enabled = enabled,
                charge = charge.ToDictionary(
                    c => c.Key,
                    c => new ChargeConfig
                    {
                        single = c.Value.single,
                        multi = c.Value.multi
                    })
            };
        }
    }
}
