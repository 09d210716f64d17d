/*
 * Reads and writes the colon-separated configuration strings of entities. Callers split a
 * configuration once with SplitConfiguration and pass the resulting array to the parse methods.
 * Those methods read colour, hit points and config index by fixed position, and the format methods
 * build strings in the same order.
 */
using System;

namespace PuzzleCore{
    public static class EntityExtensions{
        const int COLOR = 0;
        const int HIT_POINTS = 1;
        const int CONFIG_INDEX = 2;

        /// <summary>
        /// Returns the parsed value only when it exceeds defaultValue, unless lower values are
        /// accepted; e.g. "3" with default 0 gives 3, but "0" or "-2" gives 0.
        /// </summary>
        public static int ParseConfiguration(this Entity e, int defaultValue = 0, bool acceptLowerThanDefault = false){
            int result;

            if(int.TryParse(e.configuration, out result) && (acceptLowerThanDefault || result > defaultValue)){
                return result;
            }
            return defaultValue;
        }

        public static string[] SplitConfiguration(this Entity e){
            return !string.IsNullOrEmpty(e.configuration)? e.configuration.Split(':') : null;
        }

        public static EntityColor ParseColorFromSplitConfig(this Entity e, string[] splitConfig){
            int color = -1;

            // A failed TryParse sets color to 0, so only a null or single-element array keeps the
            // -1 result.
            if(splitConfig != null && splitConfig.Length > 1 && !int.TryParse(splitConfig[COLOR], out color)){
                Log.Error("Could not parse config " + splitConfig[COLOR]);
            }

            return (EntityColor)color;
        }

        public static int ParseHitPointsFromSplitConfig(this Entity e, string[] splitConfig){
            int hitPoints = 1;
            if(splitConfig != null && splitConfig.Length > 1 && !int.TryParse(splitConfig[HIT_POINTS], out hitPoints)){
                Log.Error("Could not parse config " + splitConfig[HIT_POINTS]);
            }

            return hitPoints;
        }

        public static int ParseConfigIndexFromSplitConfig(this Entity e, string[] splitConfig){
            int index = -1;
            
            // Unlike the colour and hit point readers, this needs at least three parts; a missing
            // part returns -1, an unparseable one returns 0.
            if(splitConfig == null || splitConfig.Length <= CONFIG_INDEX || !int.TryParse(splitConfig[CONFIG_INDEX], out index)){
                Log.Error("Could not parse config from splitConfig " + splitConfig);
            }

            return index;
        }
        
        public static string FormatEntityColorHpConfiguration(this Entity e, int color, int hitPoints){
            return FormatColorHpConfiguration(e.definition, color, hitPoints);
        }

        public static string FormatColorHpConfiguration(this string definition, int color, int hitPoints){
            return definition + "_" + color + ":" + hitPoints;
        }

        public static string FormatColorHpConfigConfiguration(int color, int hitPoints, int config){
            return color + ":" + hitPoints + ":" + config;
        }
    }
}
