using alsanor.switchcraft.experimental;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>X1: the drawing test scene, started on its own, paints where the finger drags with the technique
    /// chosen in its dropdown.</summary>
    public class DrawingTestSceneTests : Player
    {
        static readonly Vector2[] stroke = { new Vector2(100, 100), new Vector2(540, 960), new Vector2(600, 1000) };

        [Fact]
        public void PaintsTheStrokeWithTheChosenTechnique()
        {
            Program.Start("DrawSymbolTestScene");
            var scene = Object.FindObjectOfType<DrawSymbolTestScene>();

            Assert.Equal("", Program.Drag("DrawSymbolTestScene", stroke));
            var colors = scene.screenMeshPainting.meshFilter.sharedMesh.colors;
            Assert.Contains(scene.colors[1].color, colors);
            Assert.Contains(scene.colors[0].color, colors);
            Program.Click("paintingTechDropdown");
            Program.Click("Item 1: subdivTrails");
            Run(0.1f);
            Assert.False(scene.screenMeshPainting.gameObject.activeSelf);
            Assert.False(scene.subdivTrailPainting.lineRenderer.enabled);
            Assert.Equal("", Program.Drag("DrawSymbolTestScene", stroke));

            Assert.True(scene.subdivTrailPainting.lineRenderer.enabled);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void TheDpiSliderDraggedSetsThePaintingsDpiFromWhereTheFingerStops()
        {
            Program.Start("DrawSymbolTestScene");

            Assert.Equal("", Program.Drag("dpiSlider", 0.2f, 0.5f, 0.75f, 0.5f));

            Assert.Equal(9, Object.FindObjectOfType<DrawSymbolTestScene>().screenMeshPainting.Dpi);
            Assert.Contains("DrawSymbolTestScene/dpiValue: 9", Program.Show());
        }
    }
}
