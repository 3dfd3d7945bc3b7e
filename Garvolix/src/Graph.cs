using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Simple graph implementation. 
/// </summary>
/// <typeparam name="T">Type of graph nodes</typeparam>
class Graph<T> {
    /// <summary>
    /// Identifies vertex containing the key
    /// </summary>
    private readonly Dictionary<T, GraphVertex> vertices;

    /// <summary>
    /// Represents vertex in our graph. T can be any arbitrary type
    /// </summary>
    public class GraphVertex {
        /// <summary>
        /// Unique identifier
        /// </summary>
        public readonly T Key;
        /// <summary>
        /// Outgoing edges
        /// </summary>
        public readonly List<GraphEdge> OutEdges;
        /// <summary>
        /// Incoming edges
        /// </summary>
        public readonly List<GraphEdge> InEdges;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="key">Unique identifier of vertex</param>
        public GraphVertex(T key) {
            Key = key;
            OutEdges = new List<GraphEdge>();
            InEdges = new List<GraphEdge>();
        }


        /// <summary>
        /// "Paints" grpah vertex with readable key identifier
        /// </summary>
        /// <returns>String value identifying vertex</returns>
        public override string ToString() {
            return Key.ToString();
        }
    }

    /// <summary>
    /// Edge connecting two vertices
    /// </summary>
    public class GraphEdge {
        /// <summary>
        /// Start vertex of edge
        /// </summary>
        public readonly GraphVertex FromVertex;

        /// <summary>
        /// End vertex of edge
        /// </summary>
        public readonly GraphVertex ToVertex;

        /// <summary>
        /// Weight of edge
        /// </summary>
        public readonly float Weight;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="fromVertex">Start vertex</param>
        /// <param name="toVertex">End vertex</param>
        /// <param name="weight">Weight of edge</param>
        public GraphEdge(GraphVertex fromVertex, GraphVertex toVertex, float weight) {
            FromVertex = fromVertex;
            ToVertex = toVertex;
            Weight = weight;
        }

        /// <summary>
        /// Makes string representation of edge
        /// </summary>
        /// <returns>String representation of edge</returns>
        public override string ToString() {
            return FromVertex + " -> " + ToVertex + " (" + Weight + ")";
        }
    }

    /// <summary>
    /// Distance function in graph - distance between arbitrary nodes
    /// </summary>
    /// <param name="fromNode">Node to calculate distance from</param>
    /// <param name="toNode">Node to calculate distance to</param>
    /// <returns>Distance between nodes</returns>
    public delegate float HeuristicsDistanceDelegate(T fromNode, T toNode);

    /// <summary>
    /// Ctor
    /// </summary>
    public Graph() {
        vertices = new Dictionary<T, GraphVertex>();
    }

    /// <summary>
    /// Clears entire graph
    /// </summary>
    public void Clear() {
        vertices.Clear();
    }

    /// <summary>
    /// Tries to add vertex into graph
    /// </summary>
    /// <param name="key">Vertex to add</param>
    /// <returns>Indicator if adding was succesfull</returns>
    public bool AddVertex(T key) {
        if (!vertices.ContainsKey(key)) {
            vertices.Add(key, new GraphVertex(key));
            return true;
        }
        return false;
    }


    /// <summary>
    /// Removes vertex from graph together with all aditional edges. 
    /// </summary>
    /// <param name="key">Vertex to remove</param>
    /// <returns>GraphVertex that was removed from graph</returns>
    public GraphVertex RemoveVertex(T key) {
        GraphVertex removedVertex;
        // TryGetValue leaves removedVertex null for an unknown key, so the method then changes
        // nothing and returns null.
        vertices.TryGetValue(key, out removedVertex);
        if (removedVertex != null)
        {
            foreach (GraphEdge inEdge in removedVertex.InEdges)
            {
                // Only the first out-edge of each predecessor that points here is removed. The
                // break right after Remove keeps the foreach from continuing over a list it has
                // just changed, which would throw.
                foreach (GraphEdge edge in inEdge.FromVertex.OutEdges)
                {
                    if (edge.ToVertex == removedVertex)
                    {
                        inEdge.FromVertex.OutEdges.Remove(edge);
                        break;
                    }
                }
            }
            // The removed vertex keeps its own InEdges list, so a caller can still read its former
            // predecessors from the returned vertex. RouteManager.RemoveTempNodes depends on this.
            vertices.Remove(key);
        }
        return removedVertex;
    }

    /// <summary>
    /// Checks if the key is already in graph
    /// </summary>
    /// <param name="key">Node to check if exists</param>
    /// <returns>Indicator if node exists in graph</returns>
    public bool VertexExists(T key) {
        return vertices.ContainsKey(key);
    }

    /// <summary>
    /// Returns null for an unknown key instead of throwing as the dictionary indexer would.
    /// </summary>
    public GraphVertex GetVertex(T key)
    {
        GraphVertex graphVertex;
        vertices.TryGetValue(key, out graphVertex);
        return graphVertex;
    }

    /// <summary>
    /// Adds new edge into graph. Both nodes must already be in graph. 
    /// </summary>
    /// <param name="fromKey">Key of starting node</param>
    /// <param name="toKey">Key of ending node</param>
    /// <param name="weight">Edge weight</param>
    public void AddEdge(T fromKey, T toKey, float weight) {
        // The indexer throws KeyNotFoundException if either key was never added. Calling this
        // twice adds a second, parallel edge, because nothing checks for duplicates.
        GraphVertex from = vertices[fromKey];

        GraphVertex to = vertices[toKey];

        var edge = new GraphEdge(from, to, weight);

        from.OutEdges.Add(edge);

        to.InEdges.Add(edge);
    }

    /// <summary>
    /// Removes edge from graph together with nodes that doesn't exit other edges. 
    /// </summary>
    /// <param name="fromKey">Start node</param>
    /// <param name="toKey">End node</param>
    public void RemoveEdge(T fromKey, T toKey) {
        GraphVertex from = vertices[fromKey];

        GraphVertex to = vertices[toKey];

        // Removes a single matching edge, then breaks so the list is not enumerated after it
        // changes. An endpoint left with no edges in either direction is dropped from the graph.
        foreach (GraphEdge edge in from.OutEdges) {
            if (edge.ToVertex == to) {
                from.OutEdges.Remove(edge);
                to.InEdges.Remove(edge);
                if (from.OutEdges.Count == 0 && from.InEdges.Count == 0) {
                    vertices.Remove(fromKey);
                }
                if (to.OutEdges.Count == 0 && to.InEdges.Count == 0) {
                    vertices.Remove(toKey);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Finds path in graph accordingly to distance function. 
    /// </summary>
    /// <param name="fromNode">Starting node</param>
    /// <param name="toNode">Ending node</param>
    /// <param name="Heuristics">Distance function</param>
    /// <returns>List of edges defining path between nodes</returns>
    public List<GraphEdge> FindPath(T fromNode, T toNode, HeuristicsDistanceDelegate Heuristics) {
        // A* search. The queue stays sorted ascending by the cost so far plus the heuristic
        // estimate. Outdated entries are not removed, so a vertex can be dequeued more than once.
        var fromVertex = vertices[fromNode];
        var toVertex = vertices[toNode];
        var queue = new LinkedList<KeyValuePair<float, GraphVertex>>();
        var distanceTo = new Dictionary<GraphVertex, float>();
        var edgeTo = new Dictionary<GraphVertex, GraphEdge>();
        distanceTo[fromVertex] = 0;
        AddToSortedLinkedList(queue, new KeyValuePair<float, GraphVertex>(Heuristics(fromNode, toNode), fromVertex));

        while (queue.Count > 0) {
            // The head of the list holds the lowest estimated total cost.
            GraphVertex v = queue.First.Value.Value;
            queue.Remove(queue.First);
            // Stopping as soon as the target is dequeued gives the shortest path only when the
            // heuristic never overestimates the remaining weight.
            if (v.Equals(toVertex)) {
                break;
            }

            for (int i = 0; i < v.OutEdges.Count; i++) {
                GraphEdge next = v.OutEdges[i];
                float newDist = distanceTo[v] + next.Weight;

                // Relax the edge when the vertex is reached for the first time or by a cheaper
                // route.
                if (!distanceTo.ContainsKey(next.ToVertex) || newDist < distanceTo[next.ToVertex]) {
                    distanceTo[next.ToVertex] = newDist;
                    edgeTo[next.ToVertex] = next;
                    var distance = newDist + Heuristics(next.ToVertex.Key, toNode);
                    AddToSortedLinkedList(queue, new KeyValuePair<float, GraphVertex>(distance, next.ToVertex));
                }
            }
        }
        // Returns null if the target was never reached. It also returns null when fromNode equals
        // toNode, since the loop breaks before any edgeTo entry is made.
        List<GraphEdge> path = ReconstructPath(edgeTo, fromVertex, toVertex);

        return path;
    }

    /// <summary>
    /// Adds GraphVertex into sorted list respecting its Key (distance).
    /// Can probably be done more effectively. 
    /// </summary>
    /// <param name="list">List to insert</param>
    /// <param name="newItem">KeyValuePair to add</param>
    private void AddToSortedLinkedList(LinkedList<KeyValuePair<float, GraphVertex>> list, KeyValuePair<float, GraphVertex> newItem) {
        // Linear scan, so each insert costs O(n). Because the test is >=, a new item goes before
        // existing items with an equal key. Example: for keys [2,5,5], inserting 5 places it at
        // index 1.
        LinkedListNode<KeyValuePair<float, GraphVertex>> node = list.First;
        while (node != null) {
            if (node.Value.Key >= newItem.Key) {
                break;
            }
            node = node.Next;
        }
        if (node != null) {
            list.AddBefore(node, newItem);
        } else {
            list.AddLast(newItem);
        }
    }
    /// <summary>
    /// Build path according to information in Dictionary edges.
    /// </summary>
    /// <param name="edges">Holds information used for path reconstruction</param>
    /// <param name="fromVertex">Starting vertex</param>
    /// <param name="toVertex">End vertex</param>
    /// <returns>List of edges defining path between nodes</returns>
    private List<GraphEdge> ReconstructPath(Dictionary<GraphVertex, GraphEdge> edges, GraphVertex fromVertex, GraphVertex toVertex) {
        // Follows predecessor edges back from the target and stops at the first edge whose
        // FromVertex is the start.
        if (!edges.ContainsKey(toVertex)) {
            return null;
        }

        var temporaryPath = new List<GraphEdge>();
        var edge = edges[toVertex];
        while (true) {
            temporaryPath.Add(edge);
            if (edge.FromVertex.Equals(fromVertex)) {
                break;
            }
            edge = edges[edge.FromVertex];
        }

        // Reverse the list to have correct direction in path.
        temporaryPath.Reverse();
        return temporaryPath;
    }



    /// <summary>
    /// Prints path to debug.log
    /// </summary>
    /// <param name="path">Path to print</param>
    public void PrintPath(List<GraphEdge> path) {
        // Expects a non-null path; FindPath can return null, and foreach over null throws.
        var pathString = "Path:\n";
        foreach (GraphEdge edge in path) {
            pathString += edge + "\n";
        }

        Debug.Log(pathString);
    }

    /// <summary>
    /// Prints all nodes in graph to debug.log
    /// </summary>
    public void PrintVertices() {
        string nodesString = "Nodes:\n";
        foreach (T key in vertices.Keys) {
            nodesString += key + "\n";
        }

        Debug.Log(nodesString);
    }

    /// <summary>
    /// Prints adjacency list to debug.log
    /// </summary>
    public void PrintAdjacencyList() {
        string adjacencyListString = "Adjacency list:\n";
        foreach (GraphVertex v in vertices.Values) {
            adjacencyListString += (v.Key + ": ");
            foreach (GraphEdge e in v.OutEdges) {
                adjacencyListString += (e.ToVertex.Key + ", ");
            }
            adjacencyListString += "\n";
        }

        Debug.Log(adjacencyListString);
    }
}
