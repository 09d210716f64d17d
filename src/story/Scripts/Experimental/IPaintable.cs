/*
 * Declares what a painting technique offers its caller: settings for dots per inch, start color
 * and edge bleeding, an image to paint on, clearing, and stroke calls that each take a screen
 * point and a color.
 */
using UnityEngine;

namespace alsanor.switchcraft.experimental
{
    /// <summary>A painting technique of the drawing test scene.</summary>
    public interface IPaintable
    {
        int Dpi { get; set; }
        Color StartColor { set; }
        bool BleedEdges { set; }
        void SetImage(Sprite image);
        void Clear();
        void Initialize();
        float GetMinCellSize();
        void StartPaint(Vector2 screenPoint, Color color);
        void Paint(Vector2 screenPoint, Color color, bool apply = true);
        void EndPaint(Vector2 screenPoint, Color color);
        void ApplyColors();
    }
}
