/*
 * Draws a twelve-spoke spinner as a UI graphic by generating its mesh directly. Each spoke lies
 * along a ray from the rect center and is sized from the shorter side of the rect. Each spoke is
 * built from eight vertices and six triangles. The texture is taken from the material.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpinner : MaskableGraphic
{
    const int numSegments = 12;
    const float innerRadius = 0.4f;
    const float outerRadius = 0.9f;
    const float thickness = 0.1f;

    public override Texture mainTexture
    {
        get { return material.mainTexture; }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();

        Color32 color32 = color;

        Rect rect = GetPixelAdjustedRect();
        Vector2 center = new Vector2(rect.x + rect.width / 2.0f, rect.y + rect.height / 2.0f);
        // Radii are fractions of half the shorter side. For a 200 by 100 rect, outerSize is 50, so
        // spokes run from 20 to 45 units out, and the tangent of 5 on each side makes them 10
        // wide.
        float min = Mathf.Min(rect.width, rect.height);
        float outerSize = min / 2.0f;
        for (int i = 0; i < numSegments; ++i)
        {
            // The angle steps 30 degrees per spoke, and the negative sign orders the spokes
            // clockwise.
            float angle = -2 * Mathf.PI * i / numSegments;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            Vector2 outwardNormal = outerSize * new Vector2(cos, sin);
            Vector2 tangent = min * thickness / 2.0f * new Vector2(sin, -1 * cos);
            // UV x is 2i or 2i+1 for a spoke's two edges. UV y is 0 at the inner end, 0.5 across
            // the middle band and 1 at the tip.
            vh.AddVert(center + innerRadius * outwardNormal - tangent, color32, new Vector2(2 * i, 0));
            vh.AddVert(center + innerRadius * outwardNormal + tangent, color32, new Vector2(2 * i + 1, 0));
            vh.AddVert(center + 0.5f * outwardNormal + tangent, color32, new Vector2(2 * i + 1, 0.5f));
            vh.AddVert(center + 0.5f * outwardNormal - tangent, color32, new Vector2(2 * i, 0.5F));
            vh.AddVert(center + (outerRadius - thickness) * outwardNormal + tangent, color32, new Vector2(2 * i + 1, 0.5f));
            vh.AddVert(center + (outerRadius - thickness) * outwardNormal - tangent, color32, new Vector2(2 * i, 0.5F));
            vh.AddVert(center + outerRadius * outwardNormal - tangent, color32, new Vector2(2 * i, 1));
            vh.AddVert(center + outerRadius * outwardNormal + tangent, color32, new Vector2(2 * i + 1, 1));

            // Eight vertices are added per spoke, so spoke i's indices start at 8i.
            int index = (8 * i);

            vh.AddTriangle(index, index + 2, index + 1);
            vh.AddTriangle(index + 3, index + 2, index);
            vh.AddTriangle(index + 2, index + 3, index + 4);
            vh.AddTriangle(index + 5, index + 4, index + 3);
            vh.AddTriangle(index + 4, index + 5, index + 6);
            vh.AddTriangle(index + 7, index + 4, index + 6);
        }
    }
}
