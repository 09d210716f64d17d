// Part of the Unity stand-in, in its own namespace (Unity has none of this): the keyboard's text, as the host or a
// test types it into the input field that the EventSystem has selected and that is focused, where Unity's input
// fields read typed characters from the keyboard.
using System;

namespace UnityEngine.StandIn
{
    internal interface ITypingTarget
    {
        void Type(char c);
        void Submit();
    }

    public static class TextEntry
    {
        /// <summary>Types the characters into the focused input field; '\b' is backspace.</summary>
        public static void Type(string text)
        {
            foreach (var c in text) Target()?.Type(c);
        }

        /// <summary>Enter on a single-line field: the edit ends.</summary>
        public static void Submit() => Target()?.Submit();

        static ITypingTarget Target()
        {
            var es = EventSystems.EventSystem.current;
            var go = es != null ? es.currentSelectedGameObject : null;
            return go != null ? go.GetComponent<ITypingTarget>() : null;
        }

        /// <summary>The text after one key: with all text selected (after focus) the key replaces it; a character
        /// the validator turns into '\0' is dropped.</summary>
        internal static string Edit(string text, ref bool replaceAll, char c, Func<string, int, char, char> validate)
        {
            var kept = replaceAll ? "" : text;
            if (c == '\b')
            {
                replaceAll = false;
                return kept.Length == 0 ? "" : kept.Substring(0, kept.Length - 1);
            }
            c = validate(kept, kept.Length, c);
            if (c == '\0') return text;
            replaceAll = false;
            return kept + c;
        }
    }
}
