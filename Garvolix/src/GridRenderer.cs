/*
 * Builds a line mesh for a grid on the XZ plane and assigns it to the MeshFilter on the same
 * GameObject, which must exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridRenderer : MonoBehaviour
{
	public Material gridMaterial;


	//Grid based rendering explained - http://stackoverflow.com/a/15808847

	public void CreateGrid(int horizontalSize, int verticalSize, int stride)
	{
		int horizontalLines = horizontalSize / stride;
		int verticalLines = verticalSize / stride;

		// Only interior lines are drawn: with a size of 100 and stride 10 there are 10 steps but
		// lines only at 10 through 90, so each axis gives steps minus one lines, each needing 4
		// vertices and 6 indices.
		int vertexCount = (horizontalLines + verticalLines - 2) * 4;
		int indexCount = (horizontalLines + verticalLines - 2) * 6;

		var mesh = new Mesh();

		var verts = new List<Vector3>();
		verts.Capacity = vertexCount;

		var colors = new List<Color32>();
		colors.Capacity = vertexCount;

		var indices = new int[indexCount];

		var fullColour = new Color32(255, 255, 255, 255);
		var zeroColour = new Color32(255, 255, 255, 0);

		int v = 0;

		int i = 0;

		for (int x = 1; x < horizontalLines; x++)
		{
			verts.Add(new Vector3(x*stride, 0f, 0f));
			verts.Add(new Vector3(x*stride, 0f, stride));
			verts.Add(new Vector3(x*stride, 0f, verticalSize - stride));
			verts.Add(new Vector3(x*stride, 0f, verticalSize));

			// Each line is three segments whose outer ends have zero alpha, so the first and last
			// stride fade in and out while the middle stays opaque.
			colors.Add(zeroColour); colors.Add(fullColour); colors.Add(fullColour); colors.Add(zeroColour);

			// Indices pair consecutive vertices as v to v+1, v+1 to v+2 and v+2 to v+3; the extra
			// increment moves v past the fourth vertex to the next line.
			indices[i++] = v; indices[i++] = ++v; // incr v
			indices[i++] = v; indices[i++] = ++v; // incr v
			indices[i++] = v; indices[i++] = ++v; // incr v
			v++;
		}

		for (int z = 1; z < verticalLines; z++)
		{
			verts.Add(new Vector3(0f, 0f, z*stride));
			verts.Add(new Vector3(stride, 0f, z*stride));
			verts.Add(new Vector3(horizontalSize - stride, 0f, z*stride));
			verts.Add(new Vector3(horizontalSize, 0f, z*stride));

			colors.Add(zeroColour); colors.Add(fullColour); colors.Add(fullColour); colors.Add(zeroColour);

			indices[i++] = v; indices[i++] = ++v;
			indices[i++] = v; indices[i++] = ++v;
			indices[i++] = v; indices[i++] = ++v;
			v++;
		}

		mesh.SetVertices(verts);
		mesh.SetIndices(indices, MeshTopology.Lines, 0);
		mesh.SetColors(colors);

		MeshFilter filter = gameObject.GetComponent<MeshFilter>();
		filter.mesh = mesh;
	}
}
