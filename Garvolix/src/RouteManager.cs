using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Class encapsulating pass in scene. 
/// Pass is basically place which can be entered and exited.
/// The position of pass on Grid is also identified by enterPosition.
/// </summary>
public class GraphNode
{

    /// <summary>
    /// Traffic pass
    /// </summary>
    private readonly ITrafficPassage passage;

    /// <summary>
    /// Enter position of pass 
    /// </summary>
    private Vector2 enterPosition;

    /// <summary>
    /// Ctor
    /// </summary>
    /// <param name="passage">Traffic pass</param>
    /// <param name="enterPosition">Enter position of pass</param>
    public GraphNode(ITrafficPassage passage, Vector2 enterPosition)
    {
        this.passage = passage;
        this.enterPosition = enterPosition;
    }

    /// <summary>
    /// Property for passage
    /// </summary>
    public ITrafficPassage Passage
    {
        get { return passage; }
    }

    /// <summary>
    /// Property for enter position
    /// </summary>
    public Vector2 EnterPosition
    {
        get { return enterPosition; }
    }


    /// <summary>
    /// Comparing class - overriding Equals method.
    /// </summary>
    /// <param name="obj">object to compare with this</param>
    /// <returns></returns>
    public override bool Equals(object obj)
    {

        // If parameter is null return false.
        if (obj == null || GetType() != obj.GetType())
            return false;

        // If parameter is same as this then return true.
        if (obj == this)
            return true;

        // Equality uses the passage's grid position and the enter position, not object identity.
        // Separately built GraphNode instances therefore find the same graph vertex and the same
        // exitPoints entry.
        var node = (GraphNode)obj;

        // Return true if the fields match:
        return passage.GetPositionOnGrid() == node.passage.GetPositionOnGrid() &&
               enterPosition == node.EnterPosition;
    }

    /// <summary>
    /// Overriding GetHashCode accordingly to Equals method.
    /// </summary>
    /// <returns>Hash code of object</returns>
    public override int GetHashCode()
    {
        // Hashes the same two values Equals compares, so nodes that are equal hash alike.
        return passage.GetPositionOnGrid().GetHashCode() * 17 + enterPosition.GetHashCode();
    }


    /// <summary>
    /// "Paints" graph vertex with readable key identifier
    /// </summary>
    /// <returns>String value identifying vertex</returns>
    public override string ToString()
    {
        return passage.GetPositionOnGrid() + "/" + enterPosition;
    }


}


/// <summary>
/// Generating routes for car trafics - operates with Graph.
/// </summary>
public class RouteManager
{

    /// <summary>
    /// LevelController used for accessing grid and profiles.
    /// </summary>
    private readonly LevelController levelController;

    /// <summary>
    /// Graph for representing scene traffic - every node is representing one pass
    /// and all pass possible routes are expressed with edges
    /// </summary>
    private readonly Graph<GraphNode> graph;

    /// <summary>
    /// Temporary nodes added to graph for calculating route
    /// from static parking space (from home to shop for example)
    /// </summary>
    private readonly List<GraphNode> tempNodes;

    /// <summary>
    /// Contains info about which position is used when exits from node to another neighbour node.
    /// </summary>
    private readonly Dictionary<GraphNode, Dictionary<GraphNode, Vector2>> exitPoints;

    /// <summary>
    /// Minimal distance expressed in Unity Units between calculated cars waypoints.
    /// Units is distance between two nodes.
    /// </summary>
    private const float MinDistanceBetweenWaypoints = 1.5f;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="levelController">LevelController with reference to grid and profiles</param>
    public RouteManager(LevelController levelController) {
        this.levelController = levelController;
        graph = new Graph<GraphNode>();
        tempNodes = new List<GraphNode>();
        exitPoints = new Dictionary<GraphNode, Dictionary<GraphNode, Vector2>>();
    }

    /// <summary>
    /// Clear method cleanning graph, temp nodes and exit points.
    /// </summary>
    public void Clear()
    {
        graph.Clear();
        tempNodes.Clear();
        exitPoints.Clear();
    }

    /// <summary>
    /// Gets Manhattan distance between two nodes.
    /// </summary>
    /// <param name="first">First node</param>
    /// <param name="second">Second node</param>
    /// <returns>Manhattan distance</returns>
    private float GetManhattanDistance(GraphNode first, GraphNode second)
    {
        // Grid distance, not world distance. Example: passages at (3,1) and (0,5) give 3 + 4 = 7.
        var diff = first.Passage.GetPositionOnGrid() - second.Passage.GetPositionOnGrid();
        return Math.Abs(diff.x) + Math.Abs(diff.y);
    }

    /// <summary>
    /// Heuristic method - takes two nodes and calculates expected distance between them.
    /// </summary>
    /// <param name="first">Node1</param>
    /// <param name="second">Node2</param>
    /// <returns>Distance between node1 and node2</returns>
    private float Heuristics(GraphNode first, GraphNode second)
    {
        // Example: a Manhattan distance of 7 gives an estimate of 7 * 1.5 = 10.5.
        return GetManhattanDistance(first, second) * MinDistanceBetweenWaypoints;
    }

    /// <summary>
    /// Creates nodes list from passages fromPassage and toPassage. Toghether form one edge.
    /// </summary>
    /// <param name="fromPassage">Passage to create nodes from and with which is connected</param>
    /// <param name="toPassage">Passage to create nodes from and with which is connected</param>
    /// <returns>Nodes Vector2 coordinates from toPassage connected to nodes in fromPassage</returns>
    private List<Vector2> FindConnectionEnterPoints(ITrafficPassage fromPassage, ITrafficPassage toPassage)
    {
        // Keeps the enter points of toPassage whose cells are occupied by fromPassage.
        var toEnterPoints = toPassage.GetEnterPositionsOnGrid();
        var fromEnters = new List<Vector2>();
        for (int i = 0; i < toEnterPoints.Count; i++)
        {
            if (fromPassage == levelController.Grid.GetLevelObjectOnGridPosition(toEnterPoints[i]) as ITrafficPassage)
            {
                fromEnters.Add(toEnterPoints[i]);
            }
        }
        return fromEnters;
    }

    /// <summary>
    /// Creates nodes list from passages fromPassage and toPassage. Toghether form one edge.
    /// </summary>
    /// <param name="fromNode">GraphNode form which we are creating another node and we want to link them with edge</param>
    /// <param name="toPassage">Passage to create node from and with which is connected with fromNode</param>
    /// <returns>Node Vector2 coordinates from toPassage connected to node in fromNode</returns>
    private List<Vector2> FindConnectionExitPoints(GraphNode fromNode, ITrafficPassage toPassage)
    {
        // Keeps the exit points of fromNode's passage, for its enter position, whose cells are
        // occupied by toPassage.
        var fromExitPoints = fromNode.Passage.GetExitPositionsOnGrid(fromNode.EnterPosition);
        var toEnterPoints = new List<Vector2>();
        for (int i = 0; i < fromExitPoints.Count; i++)
        {
            if (toPassage == levelController.Grid.GetLevelObjectOnGridPosition(fromExitPoints[i]) as ITrafficPassage)
            {
                toEnterPoints.Add(fromExitPoints[i]);
            }
        }
        return toEnterPoints;
    }


    /// <summary>
    /// Searches for enter positions of fromPassage from which passage can be reached.
    /// </summary>
    /// <param name="fromPassage">Passage whose enter positions are searched.</param>
    /// <param name="passage">Passage that has to be reached.</param>
    /// <returns>Enter positions of fromPassage connected with passage.</returns>
    private List<Vector2> FindConnectionPreEnterPoints(ITrafficPassage fromPassage, ITrafficPassage passage) {
        // An enter position is added once for every one of its exits that lands on passage, so the
        // result can contain duplicates.
        var enterPositionsOnGrid = fromPassage.GetEnterPositionsOnGrid();
        var preEnterPositions = new List<Vector2>();
        for (int i = 0; i < enterPositionsOnGrid.Count; i++) {
            var enterPosition = enterPositionsOnGrid[i];
            var exitPositions = fromPassage.GetExitPositionsOnGrid(enterPosition);
            for (int j = 0; j < exitPositions.Count; j++) {
                var exitPosition = exitPositions[j];
                if (passage == levelController.Grid.GetLevelObjectOnGridPosition(exitPosition) as ITrafficPassage) {
                    preEnterPositions.Add(enterPosition);
                }
            }
        }
        return preEnterPositions;
    }

    /// <summary>
    /// Creates Graph according to given Passages.
    /// </summary>
    /// <param name="trafficPassages">Traffic passages for creating Graph</param>
    public void CreateGraph(List<ITrafficPassage> trafficPassages) {
        // Builds the graph by walking outward from each unvisited node passage. Every enter
        // position of a node passage becomes its own vertex, while passages whose IsNode is false
        // get no vertices. AddFirst paired with RemoveFirst makes the queue a stack, so the walk
        // is depth-first.
        var visitedPassages = new HashSet<ITrafficPassage>();
        var queue = new LinkedList<GraphNode>();
        for (int i = 0; i < trafficPassages.Count; i++) {
            var passage = trafficPassages[i];
            if (!passage.IsNode() || visitedPassages.Contains(passage)) {
                continue;
            }
            var enterPositions = passage.GetEnterPositionsOnGrid();
            for (int j = 0; j < enterPositions.Count; j++) {
                var node = new GraphNode(passage, enterPositions[j]);
                queue.AddFirst(node);
                graph.AddVertex(node);
                // Dictionary.Add throws if the node is already a key, so this expects a graph
                // cleared by Clear first.
                exitPoints.Add(node, new Dictionary<GraphNode, Vector2>());
            }
            visitedPassages.Add(passage);
            while (queue.Count > 0) {
                var node = queue.First.Value;
                queue.RemoveFirst();
                var neighbourNodes = FindExitNeighbourNodesWithExitPoint(node);
                for (int j = 0; j < neighbourNodes.Count; j++) {
                    var neighbourNode = neighbourNodes[j];
                    // Each newly seen passage gets vertices for all its enter positions at once,
                    // so the AddEdge below always finds its target vertex.
                    if (!visitedPassages.Contains(neighbourNode.Key.Passage)) {
                        var enterPositions2 = neighbourNode.Key.Passage.GetEnterPositionsOnGrid();
                        for (int k = 0; k < enterPositions2.Count; k++) {
                            var neighbour = new GraphNode(neighbourNode.Key.Passage, enterPositions2[k]);
                            queue.AddFirst(neighbour);
                            graph.AddVertex(neighbour);
                            exitPoints.Add(neighbour, new Dictionary<GraphNode, Vector2>());
                        }
                        visitedPassages.Add(neighbourNode.Key.Passage);
                    }
                    // The edge weight is the Manhattan distance between the two passages' grid
                    // positions.
                    graph.AddEdge(node, neighbourNode.Key, GetManhattanDistance(node, neighbourNode.Key));
                    exitPoints[node].Add(neighbourNode.Key, neighbourNode.Value);
                }
            }

        }
    }

    /// <summary>
    /// Finds all possible nodes froms node and position from which we exit to this node.
    /// </summary>
    /// <param name="node">Node from we want to exit</param>
    /// <returns>Pairs of possible neighbours nodes and asociated exit positions.</returns>
    private List<KeyValuePair<GraphNode, Vector2>> FindExitNeighbourNodesWithExitPoint(GraphNode node) {
        var nodes = new List<KeyValuePair<GraphNode, Vector2>>();
        var exitPositions = node.Passage.GetExitPositionsOnGrid(node.EnterPosition);
        for (int i = 0; i < exitPositions.Count; i++) {
            var exitPosition = exitPositions[i];
            // Exit cells holding no traffic passage are ignored.
            var passage = levelController.Grid.GetLevelObjectOnGridPosition(exitPosition) as ITrafficPassage;
            if (passage != null) {
                var neighbourNodes = new List<GraphNode>();
                var enterPositions = FindConnectionEnterPoints(node.Passage, passage);
                for (int j = 0; j < enterPositions.Count; j++) {
                    var graphNode = new GraphNode(passage, enterPositions[j]);
                    // Non-node passages are walked through until node passages are reached. The
                    // exit position recorded stays the one that leaves the original node.
                    if (passage.IsNode()) {
                        neighbourNodes.Add(graphNode);
                    } else {
                        neighbourNodes.AddRange(FindExitNeighbourNodes(graphNode));
                    }
                }
                for (int j = 0; j < neighbourNodes.Count; j++) {
                    var neighbourNode = neighbourNodes[j];
                    // Skips neighbours on the starting passage, so a road that loops back does not
                    // create a self-edge.
                    if (neighbourNode.Passage.Equals(node.Passage)) {
                        continue;
                    }
                    nodes.Add(new KeyValuePair<GraphNode, Vector2>(neighbourNode, exitPosition));
                }
            }
        }
        return nodes;
    }

    /// <summary>
    /// Finds possible nodes from given node. 
    /// Possible nodes is when there is possibility to exit from fromNode to targetNode.
    /// </summary>
    /// <param name="node">Node to find possible neighbours</param>
    /// <returns>Possible neighbour nodes</returns>
    private List<GraphNode> FindExitNeighbourNodes(GraphNode node)
    {
        // Stack walk through non-node passages. It stops at node passages or at any node already
        // in the graph, such as a temporary target added by AddTempPoint. visited is keyed by
        // passage, so each passage is expanded once.
        var neighbours = new List<GraphNode>();
        var visited = new HashSet<ITrafficPassage>();
        var queue = new LinkedList<GraphNode>();
        queue.AddFirst(node);
        visited.Add(node.Passage);
        while (queue.Count > 0)
        {
            var current = queue.First.Value;
            queue.RemoveFirst();
            var exitPositions = current.Passage.GetExitPositionsOnGrid(current.EnterPosition);
            for (int i = 0; i < exitPositions.Count; i++)
            {
                var exitPosition = exitPositions[i];
                var passage = levelController.Grid.GetLevelObjectOnGridPosition(exitPosition) as ITrafficPassage;
                if (passage != null && !visited.Contains(passage))
                {
                    var enterPositions = FindConnectionEnterPoints(current.Passage, passage);
                    for (int j = 0; j < enterPositions.Count; j++)
                    {
                        var node2 = new GraphNode(passage, enterPositions[j]);
                        if (passage.IsNode() || graph.VertexExists(node2))
                        {
                            neighbours.Add(node2);
                            continue;
                        }
                        queue.AddFirst(node2);
                    }
                    visited.Add(passage);
                }
            }

        }
        return neighbours;
    }


    /// <summary>
    /// Finds all possible enter neighbours form given node.
    /// </summary>
    /// <param name="node">Node to find possible neighbours form</param>
    /// <returns>All possible nodes with possible exits</returns>
    private List<KeyValuePair<GraphNode, Vector2>> FindEnterNeighbourNodesWithExitPoint(GraphNode node) {
        // Reverse walk: starting from the cell at the node's enter position, it finds nodes that
        // lead into it, paired with the exit position they leave through.
        var neighbours = new List<KeyValuePair<GraphNode, Vector2>>();
        var visited = new HashSet<ITrafficPassage>();
        var queue = new LinkedList<GraphNode>();
        queue.AddFirst(node);

        while (queue.Count > 0) {
            var current = queue.First.Value;
            queue.RemoveFirst();
            visited.Add(current.Passage);
            // The enter position is a cell of the passage that comes before this one.
            var passage = levelController.Grid.GetLevelObjectOnGridPosition(current.EnterPosition) as ITrafficPassage;
            if (passage != null) {
                var preEnterPositions = FindConnectionPreEnterPoints(passage, current.Passage);
                for (int i = 0; i < preEnterPositions.Count; i++) {
                    var graphNode2 = new GraphNode(passage, preEnterPositions[i]);
                    // Reached a predecessor that is a node or already a vertex. Its exit positions
                    // that land on the current passage become the recorded exit points.
                    if (passage.IsNode() || graph.VertexExists(graphNode2)) {
                        var exitPositions = FindConnectionExitPoints(graphNode2, current.Passage);
                        for (int j = 0; j < exitPositions.Count; j++) {
                            var exitPosition = exitPositions[j];
                            neighbours.Add(new KeyValuePair<GraphNode, Vector2>(graphNode2, exitPosition));
                        }
                        continue;
                    }
                    if (!visited.Contains(passage)) {
                        queue.AddFirst(graphNode2);
                    }
                }
            }
        }
        return neighbours;
    }


    /// <summary>
    /// Adds temp point to connet static endpoint with graph.
    /// </summary>
    /// <param name="node">Temp node to add</param>
    /// <param name="from">Indicator if we are connectong from or to</param>
    private void AddTempPoint(GraphNode node, bool from) {
        // AddVertex returns false when an equal node already exists, for example when the endpoint
        // sits on a real node. In that case nothing is added or tracked, so RemoveTempNodes never
        // deletes a permanent vertex.
        if (graph.AddVertex(node)) {
            tempNodes.Add(node);
            exitPoints.Add(node, new Dictionary<GraphNode, Vector2>());
            var possibleNodes = from ? FindExitNeighbourNodesWithExitPoint(node) : FindEnterNeighbourNodesWithExitPoint(node);
            for (int i = 0; i < possibleNodes.Count; i++) {
                var possibleNode = possibleNodes[i];
                var manhattanDistance = GetManhattanDistance(node, possibleNode.Key);
                // A start node gets outgoing edges. A target node gets incoming edges, with the
                // exit point stored in the predecessor's map, which RemoveTempNodes must then
                // remove.
                if (@from) {
                    graph.AddEdge(node, possibleNode.Key, manhattanDistance);
                    exitPoints[node].Add(possibleNode.Key, possibleNode.Value);
                } else {
                    graph.AddEdge(possibleNode.Key, node, manhattanDistance);
                    exitPoints[possibleNode.Key].Add(node, possibleNode.Value);
                }
            }
        }
    }

    /// <summary>
    /// Removes temp node previously added with AddTempPoint method.
    /// </summary>
    private void RemoveTempNodes()
    {
        for (int i = 0; i < tempNodes.Count; i++)
        {
            // RemoveVertex clears the predecessors' out-edges but leaves this vertex's InEdges
            // readable, so they are used here to remove the matching exitPoints entries.
            var removedVertex = graph.RemoveVertex(tempNodes[i]);
            if (removedVertex != null)
            {
                for (int j = 0; j < removedVertex.InEdges.Count; j++)
                {
                    exitPoints[removedVertex.InEdges[j].FromVertex.Key].Remove(removedVertex.InEdges[j].ToVertex.Key);
                }
            }

            // Runs even when RemoveVertex found nothing, so the temp node's own map is always
            // dropped.
            exitPoints.Remove(tempNodes[i]);
        }
        tempNodes.Clear();
    }

    /// <summary>
    /// Finds access point for endpoint by parkingSpace parameter.
    /// </summary>
    /// <param name="endpoint"></param>
    /// <param name="parkingSpace"></param>
    /// <param name="fromEndpoint"></param>
    /// <returns>Accesspoint for parkingspace.</returns>
    private Vector2 FindAccessPoint(ITrafficEndpoint endpoint, ParkingSpace parkingSpace, bool fromEndpoint)
    {
        // Returns the first access cell that holds a traffic passage. fromEndpoint chooses between
        // exit positions and enter positions.
        var exitPositions = fromEndpoint ? endpoint.GetExitPositionsOnGrid(parkingSpace) : endpoint.GetEnterPositionsOnGrid(parkingSpace);
        for (int i = 0; i < exitPositions.Count; i++)
        {
            var exitPosition = exitPositions[i];
            var passage = levelController.Grid.GetLevelObjectOnGridPosition(exitPosition) as ITrafficPassage;
            if (passage != null)
            {
                return exitPosition;
            }
        }
        // Marks that no adjacent passage was found. Callers check for a null passage at the
        // returned position rather than comparing against this value.
        return new Vector2(Int32.MinValue, Int32.MinValue);
    }

    /// <summary>
    /// Gets waypoints accordingly from ITrafficObject fromObject to ITrafficObject toObject from given position.
    /// </summary>
    /// <param name="fromObject">Start object to get waypoints from</param>
    /// <param name="fromParking">BuildParkingSpace of fromObject</param>
    /// <param name="toObject">End object to get waypoints to</param>
    /// <param name="toParking">BuildParkingSpace of toObject</param>
    /// <param name="fromPosition">Start position</param>
    /// <returns>List of waypoints for cars to follow</returns>
    public List<Vector3> GetWaypoints(ITrafficObject fromObject, ParkingSpace fromParking, ITrafficObject toObject, ParkingSpace toParking, Vector3 fromPosition)
    {
        var waypoints = new List<Vector3>();
        ITrafficPassage fromPassage;
        var fromEndpoint = fromObject as ITrafficEndpoint;
        var fromAccessPosition = new Vector2();
        if (fromEndpoint != null)
        {
            fromAccessPosition = FindAccessPoint(fromEndpoint, fromParking, true);
            fromPassage = levelController.Grid.GetLevelObjectOnGridPosition(fromAccessPosition) as ITrafficPassage;
            if (fromPassage == null)
            {
                // Expects the endpoint's own grid cell to hold a level object that has a Profile.
                var buildId = levelController.Grid.GetLevelObjectOnGridPosition(fromEndpoint.GetPositionOnGrid()).Profile.ProfileId;
                Debug.LogWarning("Building " + buildId + " - no exit.");
                return waypoints;
            }
        }
        else
        {
            fromPassage = fromObject as ITrafficPassage;
        }

        ITrafficPassage toPassage;
        var toEndpoint = toObject as ITrafficEndpoint;
        if (toEndpoint != null)
        {
            var toAccessPosition = FindAccessPoint(toEndpoint, toParking, false);
            toPassage = levelController.Grid.GetLevelObjectOnGridPosition(toAccessPosition) as ITrafficPassage;
            if (toPassage == null)
            {
                var id = levelController.Grid.GetLevelObjectOnGridPosition(toEndpoint.GetPositionOnGrid()).Profile.ProfileId;
                Debug.Log("Building " + id + " - no enter.");
                return waypoints;
            }
        }
        else
        {
            toPassage = toObject as ITrafficPassage;
        }

        if (fromPassage == null || toPassage == null)
        {
            return waypoints;
        }

        // The start enter position is chosen from the car's current world position.
        var fromEnter = fromPassage.GetEnterPositionOnGridForPosition(fromPosition);

        // For an endpoint target, the enter position is chosen from the endpoint's world position.
        // For a passage target, its first enter position is used, and First throws if there are
        // none.
        var toEnter = toEndpoint != null ?
            toPassage.GetEnterPositionOnGridForPosition(levelController.Grid.GetPosition(toEndpoint.GetPositionOnGrid()))
            : toPassage.GetEnterPositionsOnGrid().First();

        var node = new GraphNode(toPassage, toEnter);

        var fromNode = new GraphNode(fromPassage, fromEnter);

        // Must run before the start node is added: the start's neighbour search checks
        // VertexExists, which is how a target lying on a non-node passage gets found.
        AddTempPoint(node, false);

        AddTempPoint(fromNode, true);

        // When no path exists, the result stays empty, but the temp nodes are still removed below.
        var path = graph.FindPath(fromNode, node, Heuristics);

        if (path != null)
        {
            var temp = new List<Vector3>();

            if (fromEndpoint != null)
            {
                temp.AddRange(fromEndpoint.GetExitWaypoints(fromAccessPosition, fromParking));
            }

            for (int i = 0; i < path.Count; i++)
            {
                Graph<GraphNode>.GraphEdge edge = path[i];
                // The car is already on the first pass, so only its exit point is added. Later
                // passes are traversed from their enter point to their exit point.
                if (i == 0)
                {
                    temp.Add(edge.FromVertex.Key.Passage.GetExitPosition(exitPoints[edge.FromVertex.Key][edge.ToVertex.Key], 0));
                }
                else
                {
                    temp.AddRange(edge.FromVertex.Key.Passage.GetPassWaypoints(edge.FromVertex.Key.EnterPosition, 0, exitPoints[edge.FromVertex.Key][edge.ToVertex.Key], 0));
                }
                // Fills the straight gap between one pass's exit and the next pass's enter with
                // interpolated points.
                AddMiddleWaypoints(temp, edge.FromVertex.Key.Passage.GetExitPosition(exitPoints[edge.FromVertex.Key][edge.ToVertex.Key], 0),
                    edge.ToVertex.Key.Passage.GetEnterPosition(edge.ToVertex.Key.EnterPosition, 0), edge.Weight);
                // Only the final edge adds the target's enter point; earlier targets get theirs
                // from the next iteration's pass waypoints.
                if (i == path.Count - 1)
                {
                    temp.Add(edge.ToVertex.Key.Passage.GetEnterPosition(edge.ToVertex.Key.EnterPosition, 0));
                }
            }

            if (toEndpoint != null)
            {
                temp.AddRange(toEndpoint.GetEnterWaypoints(toEnter, toParking));
            }

            // temp is non-empty here, because a non-null path has at least one edge. Consecutive
            // points that are exactly equal are dropped.
            waypoints.Add(temp[0]);
            for (int i = 1; i < temp.Count; i++)
            {
                if (temp[i] != temp[i - 1])
                {
                    waypoints.Add(temp[i]);
                }
            }
        }

        // Runs on every path that reaches here, so temporary nodes do not leak into the next
        // query.
        RemoveTempNodes();
        return waypoints;
    }

    /// <summary>
    /// Method adds middle waypoints to given waypoints list between fromPoint and toPoint.
    /// </summary>
    /// <param name="waypoints">Waypoints to add middle waypoints to</param>
    /// <param name="fromPoint">Start position</param>
    /// <param name="toPoint">End position</param>
    /// <param name="distance">Distance between start and end position</param>
    private void AddMiddleWaypoints(List<Vector3> waypoints, Vector3 fromPoint, Vector3 toPoint, float distance)
    {
        // Adds only inner points, never the two ends. Example: distance 4 gives count 2 (4 / 1.5 =
        // 2.67, truncated), lerp step 1/3, so points go at 1/3 and 2/3. A distance below 1.5 adds
        // none.
        var count = (int) (distance / MinDistanceBetweenWaypoints);
        var lerpValue = 1.0f / (count + 1);
        for (int i = 1; i < count + 1; i++)
        {
            var middlePoint = Vector3.Lerp(fromPoint, toPoint, i * lerpValue);
            waypoints.Add(middlePoint);
        }
    }
}
