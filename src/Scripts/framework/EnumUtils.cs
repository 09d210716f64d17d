using System;
using System.Collections.Generic;
using System.Linq;

namespace alsanor.switchcraft
{
    public static class EnumUtils
    {
        public static List<T> GetValues<T>() where T : struct, Enum
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }

        public static string[] GetNames<T>() where T : struct, Enum
        {
            return Enum.GetNames(typeof(T));
        }

        /// <summary>The value named by the text (false and the default value for null or an unknown name).</summary>
        public static bool TryParseEnum<T>(string text, out T value) where T : struct, Enum
        {
            value = default;
            return text != null && Enum.TryParse(text, out value);
        }
    }
}
