/*
 * In play and edit mode, moves the renderer to the behind-fields sorting layer and gives the
 * object a new quad mesh named after it, with all four vertices at the origin.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CreateQuadMesh : MonoBehaviour
{
    private void Awake()
    {
        PuzzleCore.SortingLayerConstants.MoveToBehindFieldsLayer(GetComponent<Renderer>());

        // Triangles 0,1,2 and 2,3,0 share the diagonal from vertex 0 to vertex 2.
        GetComponent<MeshFilter>().sharedMesh = new Mesh
        {
            name = name,
            vertices = new[]
            {
                Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero
            },
            uv = new[]
            {
                new Vector2 (0, 0),
                new Vector2 (0, 1),
                new Vector2(1, 1),
                new Vector2 (1, 0)
            },
            triangles = new[]
            {
                0, 1, 2,
                2, 3, 0
            }
        };
    }
}
