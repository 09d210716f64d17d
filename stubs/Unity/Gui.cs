// Stand-in for Unity's immediate-mode GUI pieces the scripts use: GUIContent, and TextEditor with the clipboard
// (GUIUtility.systemCopyBuffer), which here is a string kept in the process, not the desktop's.
using System;

namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent(string text) { }
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        public string text = "";
        int cursorIndex, selectIndex;

        public void SelectAll()
        {
            cursorIndex = 0;
            selectIndex = text.Length;
        }

        /// <summary>Puts the selected text on the clipboard; without a selection, nothing.</summary>
        public void Copy()
        {
            if (cursorIndex == selectIndex) return;
            int from = Math.Min(cursorIndex, selectIndex);
            GUIUtility.systemCopyBuffer = text.Substring(from, Math.Abs(selectIndex - cursorIndex));
        }
    }
}
