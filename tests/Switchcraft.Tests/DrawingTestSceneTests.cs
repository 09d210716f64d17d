using System.Linq;
using alsanor.switchcraft.experimental;
using Switchcraft.Host;
using UnityEngine;
using Xunit;

namespace Switchcraft.Tests
{
    /// <summary>The drawing test scene, started on its own, paints where the finger drags with the technique
    /// chosen in its dropdown.</summary>
    public class DrawingTestSceneTests : Player
    {
        [Fact]
        public void PaintsTheCellsAlongTheStrokeWithTheChosenTechnique()
        {
            Program.Start("DrawSymbolTestScene");
            var scene = Object.FindObjectOfType<DrawSymbolTestScene>();

            Assert.Equal("", Program.Drag("DrawSymbolTestScene", 0.1f, 0.1f, 0.1f, 0.9f, 0.9f, 0.9f));
            var mesh = scene.screenMeshPainting.meshFilter.sharedMesh;
            // Each cell has four vertices. A cell counts as painted when its first vertex has the
            // colour of colors[1], and that vertex is its corner.
            var painted = Enumerable.Range(0, mesh.vertices.Length / 4).Where(c => mesh.colors[4 * c] == scene.colors[1].color).Select(c => (Vector2)mesh.vertices[4 * c]);
            // The panel spans -50..50 in cells of 50 x 25 (their bottom left corners): up the left column, then along the top row.
            Assert.Equal(new[] { new Vector2(-50, -50), new Vector2(-50, -25), new Vector2(-50, 0), new Vector2(-50, 25), new Vector2(0, 25) }, painted);
            Program.Click("paintingTechDropdown");
            // Choosing subdivTrails hides the mesh painting; the line renderer stays off until the
            // next stroke.
            Program.Click("Item 1: subdivTrails");
            Run(0.1f);
            Assert.False(scene.screenMeshPainting.gameObject.activeSelf);
            Assert.False(scene.subdivTrailPainting.lineRenderer.enabled);
            Assert.Equal("", Program.Drag("DrawSymbolTestScene", 0.1f, 0.1f, 0.1f, 0.9f, 0.9f, 0.9f));

            Assert.True(scene.subdivTrailPainting.lineRenderer.enabled);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
        }

        [Fact]
        public void TheDpiSliderDraggedSetsThePaintingsDpiFromWhereTheFingerStops()
        {
            Program.Start("DrawSymbolTestScene");

            // Dragging from 0.2 to 0.75 across the slider stops it at a value of 9.
            Assert.Equal("", Program.Drag("dpiSlider", 0.2f, 0.5f, 0.75f, 0.5f));

            Assert.Equal(9, Object.FindObjectOfType<DrawSymbolTestScene>().screenMeshPainting.Dpi);
            Assert.Contains("DrawSymbolTestScene/dpiValue: 9", Program.Show());
        }
    }
}
