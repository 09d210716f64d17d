/*
 * Builds the two background meshes for the board. Each cell is first classified as solid or not
 * into a flag grid padded by two empty cells on each side. The board mesh then gets one quad per
 * solid cell. The border mesh gets one quad per cell corner where solid and non-solid cells meet,
 * textured from a 4x4 atlas indexed by the corner's pattern. Both builders share the vertex, UV
 * and triangle lists and clear them first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleCore
{
	public class BackgroundWithBorder : Feature
	{
		/// <summary>
		/// Width and height of one tile in the 4x4 border atlas.
		/// </summary>
		private const float UV_TILE_SIZE = 0.25f;

		[Inject]
		protected BoardView boardView;

		readonly List<Vector3> vertices = new List<Vector3>();
		readonly List<Vector2> uv = new List<Vector2>();
		readonly List<int> triangles = new List<int>();

		public void OnUpdateBoardBackgrounds(IntVector2 size, Grid grid)
		{
			// Cells with no field count as solid, as do fields that neither block nor spawn.
			var isSolid = PopulateFlags(size, grid, field => field == null || (!field.blocking && field.spawning == null));

			boardView.borderMeshFilter.sharedMesh = PopulateBorderMesh(size, isSolid);
			boardView.boardMeshFilter.sharedMesh = PopulateBoardMesh(size, isSolid);
		}

		bool[,] PopulateFlags(IntVector2 size, Grid grid, System.Func<Entity, bool> func)
		{
			// The two-cell margin stays false, so the border loop can read index x + 1 at the last
			// column without leaving the array.
			var isSolid = new bool[size.x + 4, size.y + 4];

			for (int y = 0; y < size.y; y++)
			{
				for (int x = 0; x < size.x; x++)
				{
					var iPos = new IntVector2(x + 2, y + 2);
					var field = grid.GetField(x, y);
					isSolid[iPos.x, iPos.y] = func(field);
				}
			}

			return isSolid;
		}

		Mesh PopulateBorderMesh(IntVector2 size, bool[,] isSolid)
		{
			var mr = boardView.borderMeshFilter.GetComponent<Renderer>();
			var tex = mr.material.mainTexture;
			// Each UV is inset by one texel width so a quad samples only inside its atlas tile.
			float halfPixelOffsetUV = 1f / tex.width;
			SortingLayerConstants.MoveToBoardBackgroundLayer(mr);

			vertices.Clear();
			uv.Clear();
			triangles.Clear();

			// Padded indices 1 through size + 1 cover every corner, including the outer edge. ix =
			// x - 2 puts the quad between grid cells ix and ix + 1, centred on their shared
			// corner.
			for (int y = 1, iy = -1; y < size.y + 2; y++, iy++)
			{
				for (int x = 1, ix = -1; x < size.x + 2; x++, ix++)
				{
					// The four neighbours of the corner set bits: 1 is (x, y), 2 is (x, y + 1), 4
					// is (x + 1, y + 1), 8 is (x + 1, y). A bit is set when that cell is not
					// solid.
					int borderShape = 0;

					if(!isSolid[x, y])
					{
						borderShape += 1;
					}

					if(!isSolid[x, y + 1])
					{
						borderShape += 2;
					}

					if(!isSolid[x + 1, y + 1])
					{
						borderShape += 4;
					}

					if(!isSolid[x + 1, y])
					{
						borderShape += 8;
					}

					// A corner that is all solid or all empty has no edge to draw.
					if(borderShape == 0 || borderShape == (1 | 2 | 4 | 8))
					{
						continue;
					}

					var vertexOffset = vertices.Count;
					// Indices 0,2,1 and 3,2,0 give clockwise triangles over the vertices added
					// below.
					triangles.Add(vertexOffset);
					triangles.Add(vertexOffset + 2);
					triangles.Add(vertexOffset + 1);
					triangles.Add(vertexOffset + 3);
					triangles.Add(vertexOffset + 2);
					triangles.Add(vertexOffset);

					vertices.Add(new Vector3(ix + 0, iy + 0, 0));
					vertices.Add(new Vector3(ix + 1, iy + 0, 0));
					vertices.Add(new Vector3(ix + 1, iy + 1, 0));
					vertices.Add(new Vector3(ix + 0, iy + 1, 0));

					// Bits 1 and 2 choose the atlas column and bits 4 and 8 choose the row from
					// the top. For example, shape 5 gives column 1 (u 0.25) and row 1 (top v
					// 0.75), so the tile spans u 0.25 to 0.5 and v 0.5 to 0.75.
					var borderShapeX = (borderShape & (1 | 2)) * UV_TILE_SIZE;
					var borderShapeY = 1f - ((borderShape & (4 | 8)) / 4) * UV_TILE_SIZE;
					uv.Add(new Vector2(borderShapeX + 0 + halfPixelOffsetUV, borderShapeY - UV_TILE_SIZE + halfPixelOffsetUV));
					uv.Add(new Vector2(borderShapeX + UV_TILE_SIZE - halfPixelOffsetUV, borderShapeY - UV_TILE_SIZE + halfPixelOffsetUV));
					uv.Add(new Vector2(borderShapeX + UV_TILE_SIZE - halfPixelOffsetUV, borderShapeY - halfPixelOffsetUV));
					uv.Add(new Vector2(borderShapeX + 0 + halfPixelOffsetUV, borderShapeY - halfPixelOffsetUV));
				}
			}

			var mesh = new Mesh()
			{
				name = "Border",
				vertices = vertices.ToArray(),
				uv = uv.ToArray(),
				triangles = triangles.ToArray()
			};
			// Passing true drops the CPU-side copy. The shared lists were already copied by
			// ToArray, so reusing them later cannot alter this mesh.
			mesh.UploadMeshData(true);

			return mesh;
		}

		Mesh PopulateBoardMesh(IntVector2 size, bool[,] isSolid)
		{
			var mr = boardView.boardMeshFilter.GetComponent<Renderer>();
			SortingLayerConstants.MoveToPuzzleCoreBackgroundLayer(mr);
			vertices.Clear();
			uv.Clear();
			triangles.Clear();

			// Only real cells are covered here (padded indices 2 through size + 1), and the half
			// offset centres each quad on its cell's integer position.
			for (int y = 2, iy = -1; y < size.y + 2; y++, iy++)
			{
				for (int x = 2, ix = -1; x < size.x + 2; x++, ix++)
				{
					if(!isSolid[x, y])
					{
						continue;
					}

					var vertexOffset = vertices.Count;
					var half = new Vector3(0.5f, 0.5f, 0);
					triangles.Add(vertexOffset);
					triangles.Add(vertexOffset + 2);
					triangles.Add(vertexOffset + 1);
					triangles.Add(vertexOffset + 3);
					triangles.Add(vertexOffset + 2);
					triangles.Add(vertexOffset);

					vertices.Add(new Vector3(ix + 0, iy + 0, 0) + half);
					vertices.Add(new Vector3(ix + 1, iy + 0, 0) + half);
					vertices.Add(new Vector3(ix + 1, iy + 1, 0) + half);
					vertices.Add(new Vector3(ix + 0, iy + 1, 0) + half);

					// UVs step one whole unit per cell, taken from the padded index.
					uv.Add(new Vector2((float)x, (float)y - 1));
					uv.Add(new Vector2((float)x + 1, (float)y - 1));
					uv.Add(new Vector2((float)x + 1, (float)y));
					uv.Add(new Vector2((float)x, (float)y));
				}
			}

			var mesh = new Mesh()
			{
				name = "Board",
				vertices = vertices.ToArray(),
				uv = uv.ToArray(),
				triangles = triangles.ToArray()
			};
			mesh.UploadMeshData(true);

			return mesh;
		}
	}
}
