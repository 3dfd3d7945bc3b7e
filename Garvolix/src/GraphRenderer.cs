using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public partial class GraphRenderer : MonoBehaviour 
{
    [SerializeField]
    private RectTransform graphBackground;
    [SerializeField]
    private MeshFilter graph;
    [SerializeField]
    private MeshFilter graphLine;
    
    /// <summary>
    /// The values function should be a list of y-values sorted in order.
    /// </summary>
    public void SetupGraph(List<int> values)
    {
        // Make sure we have enough values
        if (values.Count < 2) return;
        
        // Each value gives two vertices, one on the baseline and one at its height, so vertex 2i
        // is bottom and 2i+1 is top.
        int valuesCount = values.Count;
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        
        // Find the max value			
        float maxValue = Mathf.Max(values.ToArray());
        // Keeps maxValue at least 1, so all-zero or negative input still divides safely and the
        // graph stays flat.
        maxValue = Mathf.Max(maxValue, 1f); // Stop divide by zero.
        
        // Go through the graph and build up the two triangles that make up every line segment.
        for (int i = 0; i < valuesCount; i++)
        {
            // Spreads points evenly from 0 to 1; with 5 values, x is 0, 0.25, 0.5, 0.75, 1.
            float xCoord = (float)i / (float)(valuesCount - 1); // -1 because we're fitting the range, versus counting.
            float yCoord = values[i] / maxValue;
            
            // We want to start at y = 0 so it looks like the graph fans out, so do those first.
            vertices.Add(new Vector3(xCoord * graphBackground.rect.width, 0, 0));
            uvs.Add(new Vector2(xCoord, 0));
            
            // Then do the actual point.
            Vector3 point = new Vector3(xCoord * graphBackground.rect.width, yCoord * graphBackground.rect.height, 0);
            Vector2 uvCoord = new Vector2(xCoord, yCoord);
            vertices.Add(point);
            uvs.Add(uvCoord);
        }
        
        // Wind up making the triangles that use the vertices
        List<int> triangles = new List<int>();
        // One quad per neighbouring pair of values: bottom i, top i+1, next bottom i+2, next top
        // i+3, split into two triangles.
        for (int i = 0; i < vertices.Count - 2; i += 2)
        {
            triangles.Add(i);
            triangles.Add(i + 1); // Bottom vertices come before the top ones
            triangles.Add(i + 2);
            triangles.Add(i + 1);
            triangles.Add(i + 3);
            triangles.Add(i + 2);
        }
        
        Mesh graphMesh = new Mesh();
        
        graphMesh.SetVertices(vertices);
        graphMesh.SetUVs(0, uvs);
        graphMesh.SetTriangles(triangles.ToArray(), 0);
        this.graph.mesh = graphMesh;
        
        // Now build the line
        List<Vector3> lineVertices = new List<Vector3>();	// Actual vertices on the mesh we're generating
        List<Vector3> lineUVs = new List<Vector3>();
        List<int> lineTriangles = new List<int>();			// List of all the triangles in the mesh.
        
        // Offset in the same units as the background rect, set by hand to suit how dense the graph
        // is.
        float lineWidth = 3f;	// Width for offseting. If the graph is sparse then this should be lower, if it's a dense graph it should be higher.
        // Vector3.zero marks "no segment yet"; only the first pass sets up the starting edge.
        Vector3 prevOuterPoint = Vector3.zero;	// Keeps track of the outermost point of the previous line, so we can build off it.
        
        for (int i = 0; i < valuesCount - 1; i++) 
        {
            // Calculate the position for this line.
            float xCoord = (float)i / (float)(valuesCount - 1);
            float yCoord = values[i] / maxValue;
            
            // Pull out the coordinate for the second point of the line so we can find the difference.
            float nextXCoord = (float)(i + 1) / (float)(valuesCount - 1);
            float nextYCoord = values[i + 1] / maxValue;
            
            // ReBuild the actual point, instead of the 0-1 uv coords
            Vector3 point = new Vector3(xCoord * graphBackground.rect.width, yCoord * graphBackground.rect.height, 0);
            Vector3 nextPoint = new Vector3(nextXCoord * graphBackground.rect.width, nextYCoord * graphBackground.rect.height, 0);
            
            // Calculate the normal
            // http://www.2dcurves.com/tutorial/tutorialbuildinglines.html
            // http://wiki.unity3d.com/index.php?title=3d_Math_functions
            Vector3 lineDirection = nextPoint - point;
            // Rotating the direction 90 degrees gives the side the line thickens toward.
            Vector3 lineNormal = new Vector3(-lineDirection.y, lineDirection.x).normalized;
            Vector3 normalLine = lineNormal * lineWidth; // Make it the width of our line
            
            // Get the outer point of the other side of the line
            Vector3 otherOuterPoint = nextPoint - normalLine;
            
            // If this is the first line in the graph then create the beginning offset
            // bit of the line.
            if( prevOuterPoint == Vector3.zero )
            {
                prevOuterPoint = (point - normalLine);
                // Moves the start point onto the left edge (x = 0), so the line begins flush with
                // the graph.
                LineLineIntersection( out prevOuterPoint, Vector2.zero, Vector2.up, prevOuterPoint, otherOuterPoint );
            }
            
            // Add the vertices to the mesh
            lineVertices.Add(prevOuterPoint); // This is our branch point, overlaps!
            lineVertices.Add(point);
            lineVertices.Add(nextPoint);
            
            // The last segment's outer point is clipped to the right edge of the background.
            if( i == valuesCount - 2)
            {
                LineLineIntersection( out prevOuterPoint, prevOuterPoint, otherOuterPoint, new Vector2( graphBackground.rect.width, 0 ), new Vector2( graphBackground.rect.width, 1f ) );
            }
            else
            {
                // Predictively relocate the point where it overlaps the next line's starting edge,
                // by emulating the next segment's normal calculation.
                
                float nextXCoord2 = (float)(i + 2) / (float)(valuesCount - 1);
                float nextYCoord2 = values[i + 2] / maxValue;
                Vector3 nextPoint2 = new Vector3(nextXCoord2 * graphBackground.rect.width, nextYCoord2 * graphBackground.rect.height, 0);

                Vector3 lineDirection2 = nextPoint2 - nextPoint;
                Vector3 lineNormal2 = new Vector3(-lineDirection2.y, lineDirection2.x).normalized;
                Vector3 normalLine2 = lineNormal2 * lineWidth;

                Vector3 nextInner = nextPoint2 - normalLine2;
                Vector3 otherNextInner = nextPoint - normalLine2;

                LineLineIntersection(out prevOuterPoint, prevOuterPoint, otherOuterPoint, otherNextInner, nextInner);
            }

            lineVertices.Add(prevOuterPoint); // This will either be adjusted on the next line to continue the chain or if this is the last line to adjsut the mesh to finish itself off.
            
            // Tell Unity which direction each mesh's triangles are facing.
            int curVert = i * 4;
            lineTriangles.Add(curVert);
            lineTriangles.Add(curVert + 1);
            lineTriangles.Add(curVert + 2);
            lineTriangles.Add(curVert);
            lineTriangles.Add(curVert + 2);
            lineTriangles.Add(curVert + 3);
        }

        // The line is drawn without a texture, so every UV is zero, but the UV count must still
        // match the vertex count.
        for (int i = 0; i < lineVertices.Count; ++i) {
            lineUVs.Add(Vector2.zero);
        }
        
        Mesh lineMesh = new Mesh();
        lineMesh.SetVertices(lineVertices);
        lineMesh.SetUVs(0, lineUVs);
        lineMesh.SetTriangles(lineTriangles.ToArray(), 0);
        graphLine.mesh = lineMesh;
    }

    /// <summary>
    /// The crossing of the line through a1 and a2 with the line through b1 and b2, in the graph's
    /// plane (z = 0). Parallel lines have no crossing: the result is zero and false is returned.
    /// </summary>
    internal static bool LineLineIntersection(out Vector3 intersection, Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2)
    {
        Vector2 da = a2 - a1;
        Vector2 db = b2 - b1;
        float denominator = da.x * db.y - da.y * db.x;
        if (Mathf.Approximately(denominator, 0f))
        {
            intersection = Vector3.zero;
            return false;
        }
        float t = ((b1.x - a1.x) * db.y - (b1.y - a1.y) * db.x) / denominator;
        intersection = new Vector3(a1.x + da.x * t, a1.y + da.y * t, 0f);
        return true;
    }
}
