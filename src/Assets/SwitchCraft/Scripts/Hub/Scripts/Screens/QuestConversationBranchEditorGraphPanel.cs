/*
 * Draws the links between step panels in the conversation branch editor as thick lines with a
 * bend. Configure turns every "next" link of every panel into a start, corner and end point in
 * this graphic's local space, then marks the graphic dirty. Unity then calls OnPopulateMesh, which
 * builds seven vertices and five triangles for each stored line. The lines depend on panel
 * positions at the time Configure runs, so it must be called again after the panels move.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace alsanor.switchcraft.hub
{
    public class QuestConversationBranchEditorGraphPanel : MaskableGraphic
    {
        /// <summary>
        /// A path of two straight segments, start to middle and middle to end.
        /// </summary>
        struct Line {
            public Vector3 start;
            public Vector3 middle;
            public Vector3 end;
        }

        /// <summary>
        /// The bend offset is how far in local units the corner sits from the start or end height;
        /// the thickness is the width of each segment.
        /// </summary>
        const float LINE_BEND_OFFSET = 50.0f;
        const float LINE_THICKNESS = 10.0f;

        readonly List<Line> _lines = new List<Line>();

        /// <summary>
        /// Expects each id in a step's next list to belong to a panel in the same list, because the
        /// target panel is looked up by id there.
        /// </summary>
        public void Configure(List<QuestConversationBranchEditorStepPanel> stepPanels)
        {
            _lines.Clear();

            foreach (var stepPanel in stepPanels)
            {
                foreach (int nextStepId in stepPanel.StepAndLane.step.next)
                {
                    // Anchor positions are in world space; the mesh is built in this graphic's
                    // local space, so both ends are converted.
                    Vector3 start = transform.InverseTransformPoint(stepPanel.GetPosition());
                    start.z = -1.0f; // make sure lines render below 
                    start.x -= 5.0f; // render below anchor
                    var nextStepPanel = stepPanels.Find(sp => sp.StepAndLane.step.id == nextStepId);
                    Vector3 end = transform.InverseTransformPoint(nextStepPanel.GetPosition());
                    end.z = -1.0f; // make sure lines render below 
                    end.x -= 5.0f; // render below anchor

                    Vector3 middle;
                    // Target in the same column (within 0.01): the middle equals the end and the
                    // path is straight. Target to the right, e.g. start (0,0) and end (100,-200):
                    // the corner is (100,-50). Target to the left, e.g. start (100,0) and end
                    // (0,-200): the corner is (100,-150).
                    if (System.Math.Abs(start.x - end.x) < 0.01f) {
                        middle = end;
                    } else if (start.x < end.x) {
                        middle = new Vector3(end.x, start.y - LINE_BEND_OFFSET, end.z);
                    } else {
                        middle = new Vector3(start.x, end.y + LINE_BEND_OFFSET, end.z);
                    }

                    _lines.Add(new Line {start = start, middle = middle, end = end});
                }
            }

            // Marks the layout, vertices and material dirty, so Unity rebuilds the mesh from the
            // new lines.
            SetAllDirty();
        }

        public override Texture mainTexture
        {
            get
            {
                // Uses the material's texture, so the lines are tinted by whatever texture that
                // material carries.
                return material.mainTexture;
            }
        }
        
        /// <summary>
        /// For each line, the vertices are laid out as 0 start, 1 start offset, 2 middle, 3 middle
        /// offset along the first segment's normal, 4 middle offset along the second segment's
        /// normal, 5 end and 6 end offset. Triangles (0,1,2) and (2,1,3) fill the first segment,
        /// (2,3,4) fills the joint wedge, and (2,4,5) and (5,4,6) fill the second segment.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();

            // All vertices share the graphic's color and a zero UV.
            Color32 color = this.color;
            int vertIndex = 0;

            for (int i = 0; i < _lines.Count; i++)
            {
                var line = _lines[i];

                Vector3 firstSegmentDir = line.middle - line.start;
                Vector3 secondSegmentDir = line.end - line.middle;

                // The normal comes from rotating the direction 90 degrees counterclockwise, so
                // thickness grows to one side only. In the straight case the second direction is
                // zero and normalizes to zero, so the second segment's triangles have no area.
                Vector3 firstSegmentRightDir = new Vector3(-firstSegmentDir.y, firstSegmentDir.x).normalized;
                Vector3 secondSegmentRightDir = new Vector3(-secondSegmentDir.y, secondSegmentDir.x).normalized;

                // start 0
                vh.AddVert(line.start, color, Vector2.zero);
                vh.AddVert(line.start + firstSegmentRightDir * LINE_THICKNESS, color, Vector2.zero);

                // middle 2
                vh.AddVert(line.middle, color, Vector2.zero);
                vh.AddVert(line.middle + firstSegmentRightDir * LINE_THICKNESS, color, Vector2.zero);
                vh.AddVert(line.middle + secondSegmentRightDir * LINE_THICKNESS, color, Vector2.zero);

                // end 5
                vh.AddVert(line.end, color, Vector2.zero);
                vh.AddVert(line.end + secondSegmentRightDir * LINE_THICKNESS, color, Vector2.zero);
                
                vh.AddTriangle(vertIndex, 1 + vertIndex, 2 + vertIndex);
                vh.AddTriangle(2 + vertIndex, 1 + vertIndex, 3 + vertIndex);
                vh.AddTriangle(2 + vertIndex, 3 + vertIndex, 4 + vertIndex);
                vh.AddTriangle(2 + vertIndex, 4 + vertIndex, 5 + vertIndex);
                vh.AddTriangle(5 + vertIndex, 4 + vertIndex, 6 + vertIndex);

                vertIndex += 7; // number of verts per line. If you add one vert, update this!
            }
        }
    }
}
