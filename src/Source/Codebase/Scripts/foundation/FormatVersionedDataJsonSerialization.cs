/*
 * Packs an IFormatVersionedData's version number and data string into a private envelope and
 * converts it to and from JSON with Newtonsoft. Deserialize returns null for null or empty text,
 * and for text that fails to parse, which it logs first; a parsed envelope becomes a new
 * FormatVersionedData.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace alsanor.spiritbubbles.foundation
{
    /// <summary>
    /// Serializes IFormatVersionedData to/from a string 
    /// </summary>
    public static class FormatVersionedDataJsonSerialization
    {
        [Serializable]
        private class JsonSerializedFormatVersionedDataInternal
        {
            /// <summary>
            /// The public field names formatVersion and data become the JSON property names, so
            /// renaming them stops stored strings from loading.
            /// </summary>
            public int formatVersion;
            public string data;
        }

        public static string Serialize(IFormatVersionedData data)
        {
            var serializable = new JsonSerializedFormatVersionedDataInternal()
            {
                formatVersion = data.FormatVersion,
                data = data.Data
            };

            return JsonConvert.SerializeObject(serializable);
        }

        public static IFormatVersionedData Deserialize(string serialized)
        {
            if (String.IsNullOrEmpty(serialized))
            {
                return null;
            }

            JsonSerializedFormatVersionedDataInternal deserialized = null;
            try
            {
                // JSON text that is the literal null parses to a null envelope without throwing
                // and falls through to the final null return.
                deserialized = JsonConvert.DeserializeObject<JsonSerializedFormatVersionedDataInternal>(serialized);
            }
            catch (Exception e)
            {
                SBDebug.LogError(e, "Error in FormatVersionedDataJsonSerialization Deserialize");
            }

            if (deserialized != null)
            {
                return new FormatVersionedData(deserialized.data, deserialized.formatVersion);
            }

            return null;
        }
    }
}
