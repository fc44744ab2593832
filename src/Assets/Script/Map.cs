/*
 * Keeps the game's map indexes and navigation graph in step with each other. Lands, buildings,
 * blueprints and walls are indexed by Node, and piles by Node as well. Each change goes through
 * paired Add/Remove methods that update both the index and the tags on the Graph. DoResetGraph
 * rebuilds the whole Graph, sized to the mesh bounds of every location. It then restores the tags
 * from the indexes, which is why Start must run it before any location's OnLoaded. The path
 * queries search the Graph with a node predicate that reads these indexes, and ActivateLevel uses
 * the same data to show or hide models level by level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Script
{
    /// <summary>
    /// MonoBehaviour that registers itself as GameManager.Map and answers placement, tag, path and
    /// pile queries for the other game code.
    /// </summary>
    public class Map : MonoBehaviour
    {
        /// <summary>
        /// Scene roots used as parents. ResetGraphForce reads locations back from the active
        /// children of Walls, Buildings, Lands and Blueprints, and RefreshPiles reads piles from
        /// Piles.
        /// </summary>
        public Transform Walls;
        public Transform Buildings;
        public Transform Lands;
        public Transform Blueprints;
        public Transform Piles;
        public Transform Pirates;
        public Transform Babies;
        public Transform Animals;
        public Transform TouchLayerRoot;
        /// <summary>
        /// One touch layer per level, created lazily by ActivateLevel. Index i holds the layer
        /// placed at level i.
        /// </summary>
        public List<Transform> TouchLayers;
        /// <summary>
        /// Public, but DoResetGraph sets it to zero, and AddLand and RemoveLand keep it equal to
        /// the number of indexed lands on level 0.
        /// </summary>
        public int Level0LandCount;

        /// <summary>
        /// At most one building per node. A later AddBuilding for the same node replaces the entry
        /// without removing the earlier tags.
        /// </summary>
        private readonly Dictionary<Node, Location> nodeIdToBuilding = new Dictionary<Node, Location>();
        private readonly Dictionary<Node, Location> nodeIdToLand = new Dictionary<Node, Location>();
        private readonly Dictionary<Node, Location> nodeIdToBlueprint = new Dictionary<Node, Location>();
        /// <summary>
        /// Walls live on cell borders rather than on nodes, so they are kept in a plain list and
        /// their Node comes from their transform.
        /// </summary>
        private readonly List<Location> allWalls = new List<Location>();
        /// <summary>
        /// Several piles can share a node, but DoAddPile keeps at most one pile of each resource
        /// type per node.
        /// </summary>
        private readonly Dictionary<Node, List<Pile>> nodeIdToPile = new Dictionary<Node, List<Pile>>();

        /// <summary>
        /// Replaced as a whole object on each DoResetGraph, so callers should not keep an old Graph
        /// reference across a reset.
        /// </summary>
        public Graph Graph { get; private set; }

        public IEnumerable<Location> AllLands
        {
            get { return nodeIdToLand.Values; }
        }

        public IEnumerable<Location> AllBuildings
        {
            get { return nodeIdToBuilding.Values; }
        }

        public IEnumerable<Location> AllBlueprints
        {
            get { return nodeIdToBlueprint.Values; }
        }

        public IEnumerable<Location> AllWalls
        {
            get { return allWalls; }
        }

        /// <summary>
        /// Walls are not included here. ActivateLevel shows them in a separate loop, and Start
        /// calls OnLoaded only on these three kinds.
        /// </summary>
        public IEnumerable<Location> AllLocations
        {
            get { return AllLands.Concat(AllBuildings).Concat(AllBlueprints); }
        }

        public int LandCount
        {
            get { return nodeIdToLand.Count; }
        }

        /// <summary>
        /// Runs before any Start, so other components can reach the map through GameManager.Map
        /// during their own Start.
        /// </summary>
        private void Awake()
        {
            GameManager.Map = this;
        }

        /// <summary>
        /// A failed save load is only logged. The graph is still built from whatever is in the
        /// scene hierarchy.
        /// </summary>
        private void Start()
        {
            try
            {
                GameManager.LoadSaveData();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            // The graph must exist before OnLoaded runs, because location code may query nodes and
            // tags.
            ResetGraphForce();

            foreach (var loc in AllLocations)
            {
                loc.OnLoaded();
            }
        }

        public void RefreshLevel()
        {
            ActivateLevel(Graph.ShowLevel);
        }

        /// <summary>
        /// Creates any missing touch layers up to the given level, enables only that level's layer,
        /// and moves the camera height to it. It then re-evaluates IsShow for every location, pile,
        /// wall and pirate.
        /// </summary>
        public void ActivateLevel(int level)
        {
            if (TouchLayers == null)
                TouchLayers = new List<Transform>();
            // Fills the gap without rebuilding existing layers. For example, with 1 layer and
            // level 3, this adds layers for levels 1, 2 and 3.
            for (var i = TouchLayers.Count; i <= level; ++i)
            {
                var touchLayer = Instantiate(Resources.Load("TouchLayer")) as GameObject;
                // The 0.12 offset places the touch layer slightly above the level's floor height.
                touchLayer.transform.position = new Vector3(0, Graph.GetPosYByLevel(i) + 0.12f, 0);
                touchLayer.transform.SetParent(TouchLayerRoot);
                TouchLayers.Add(touchLayer.transform);
            }

            for (var i = 0; i < TouchLayers.Count; ++i)
            {
                if (i == level)
                    TouchLayers[i].gameObject.SetActive(true);
                else
                    TouchLayers[i].gameObject.SetActive(false);
            }

            Graph.ShowLevel = level;
            // Reads the floor height after ShowLevel is set, although GetPosYByLevel takes the
            // level directly.
            GameManager.Main.cameraHeight = Graph.GetPosYByLevel(level);

            // Locations with HideModel set are skipped, so this method never turns their renderers
            // back on.
            foreach (var location in AllLocations)
            {
                if (location.HideModel)
                    continue;
                CheckShow(location.gameObject);
            }

            foreach (var p in GetAllPiles())
            {
                CheckShow(p.gameObject);
            }

            foreach (var wall in AllWalls)
            {
                if (wall.HideModel)
                    continue;
                CheckShow(wall.gameObject);
            }

            // Pirates are not indexed by node, so their level comes from their current world
            // position each time.
            foreach (var pirate in GameManager.EntityManager.AllPirates)
            {
                var nodeLevel = pirate.transform.position.GetNode().Level;
                if (!IsShow(nodeLevel))
                {
                    SetModelActive(pirate.gameObject, false);
                }
                else
                {
                    SetModelActive(pirate.gameObject, true);
                }
            }
        }

        /// <summary>
        /// Decides whether models on a level are drawn. For example, with ShowLevel 2 and
        /// ShowLower, level 1 is shown and level 3 is hidden. DebugMode, and any ShowLevelType
        /// value not listed below, shows everything.
        /// </summary>
        public bool IsShow(int level)
        {
            if (GameManager.DebugMode)
                return true;

            switch (GameManager.Main.ShowLevelType)
            {
                case ShowLevelType.ShowAll:
                    return true;
                case ShowLevelType.ShowCurrent:
                    return level == Graph.ShowLevel;
                case ShowLevelType.ShowLower:
                    return level <= Graph.ShowLevel;
                case ShowLevelType.ShowHigher:
                    return level >= Graph.ShowLevel;
            }
            return true;
        }

        /// <summary>
        /// Only toggles MeshRenderer.enabled, so the GameObjects and their scripts keep running
        /// while hidden.
        /// </summary>
        public void SetModelActive(GameObject obj, bool active)
        {
            var mrs = obj.GetComponentsInChildren<MeshRenderer>(); // maybe mesh is a children object
            foreach (var mr in mrs)
            {
                // Renderers on inactive child objects keep their current enabled flag and are left
                // alone.
                if (!mr.gameObject.activeSelf)
                    continue;
                mr.enabled = active;
            }
        }

        /// <summary>
        /// Uses the object's current position to pick the level, so an object that moves between
        /// levels needs another call.
        /// </summary>
        private void CheckShow(GameObject obj)
        {
            var node = obj.transform.position.GetNode();
            SetModelActive(obj, IsShow(node.Level));
        }

        /// <summary>
        /// Looks straight down from the level below the given one to level 0 and returns the first
        /// land found. For example, level 3 checks levels 2, 1 and 0. Level 0 or lower returns
        /// null.
        /// </summary>
        public Location GetBottomLand(int nodeId, int level)
        {
            for (var i = level - 1; i >= 0; --i)
            {
                var loc = GetLand(new Node(nodeId, i));
                if (loc != null)
                    return loc;
            }
            return null;
        }

        /// <summary>
        /// Piles are not considered. CanDrop checks piles separately after this test.
        /// </summary>
        public bool IsEmptyLand(Node node)
        {
            return nodeIdToLand.ContainsKey(node) && !nodeIdToBuilding.ContainsKey(node) && !nodeIdToBlueprint.ContainsKey(node);
        }

        public Location GetLand(Node node)
        {
            Location location;
            nodeIdToLand.TryGetValue(node, out location);
            return location;
        }

        public Location GetBuilding(Node node)
        {
            Location location;
            nodeIdToBuilding.TryGetValue(node, out location);
            return location;
        }

        public Location GetBlueprint(Node node)
        {
            Location location;
            nodeIdToBlueprint.TryGetValue(node, out location);
            return location;
        }
        /// <summary>
        /// Routes removal the same way AddLocation routes adding: the blueprint flag first, then
        /// Land, then Wall, and anything else is treated as a building.
        /// </summary>
        public void RemoveLocation(Location location)
        {
            var node = location.GetNode();
            Log.Debug("RemoveLocation node:{0} name:{1}", node, location.gameObject.name);

            if (location.IsBlueprint)
            {
                RemoveBlueprint(node);
            }
            else if (location.LocationType == LocationType.Land)
            {
                RemoveLand(node);
            }
            else if (location.LocationType == LocationType.Wall)
            {
                RemoveWall(node, location);
            }
            else
            {
                RemoveBuilding(node);
            }
        }

        public void RemoveBlueprint(Node node)
        {
            Log.Debug("RemoveBlueprint node:{0}", node);
            if (nodeIdToBlueprint.ContainsKey(node))
            {
                Graph.RemoveNodeTag(node.NodeId, (int)Tag.Blueprint, node.Level);
                nodeIdToBlueprint.Remove(node);
            }
        }

        /// <summary>
        /// Only acts when the land was indexed. On level 0 it turns the node back into water.
        /// DeepWater on the neighbours is not recomputed until the next reset.
        /// </summary>
        public void RemoveLand(Node node)
        {
            if (nodeIdToLand.Remove(node))
            {
                if (node.Level == 0)
                {
                    Level0LandCount--;
                    Graph.AddNodeTag(node.NodeId, (int)Tag.Water, node.Level);
                }
                Graph.RemoveNodeTag(node.NodeId, (int)Tag.Land, node.Level);
            }
        }

        /// <summary>
        /// Removes the extra tags AddBuilding set for pillars and stairs, including the stair's
        /// Land|DownStairs on the level above. The Building tag is removed even when no building
        /// was indexed at the node.
        /// </summary>
        public void RemoveBuilding(Node node)
        {
            Location building;
            if (nodeIdToBuilding.TryGetValue(node, out building) && nodeIdToBuilding.Remove(node))
            {
                // the tags AddBuilding gave a pillar or a stair
                if (building.LocationType == LocationType.Pillar || building.LocationType == LocationType.Stair)
                {
                    Graph.RemoveNodeTag(node.NodeId, (int)(Tag.Pillar | Tag.UpStairs), node.Level);
                }
                if (building.LocationType == LocationType.Stair)
                {
                    Graph.RemoveNodeTag(node.NodeId, (int)(Tag.Land | Tag.DownStairs), node.Level + 1);
                }
            }
            Graph.RemoveNodeTag(node.NodeId, (int)Tag.Building, node.Level);
        }

        /// <summary>
        /// The wall's fence border runs between its node and the neighbour one CellX away in the
        /// direction of the wall's y rotation. That border is cleared here.
        /// </summary>
        public void RemoveWall(Node node, Location wall)
        {
            allWalls.Remove(wall);
            var node2 = Graph.GetNearNode(node, wall.transform.eulerAngles.y, Graph.CellX);
            Graph.SetBorderTag(node.NodeId, node.Level, node2.NodeId, QuarterBorderTag.None);
        }

        /// <summary>
        /// Also parents the location under the matching root, so a later ResetGraphForce finds it
        /// again under the same root.
        /// </summary>
        public void AddLocation(Node node, Location location)
        {
            if (location.IsBlueprint)
            {
                AddBlueprint(node, location);
                // A blueprint starts out waiting to be fed resources.
                location.IsBlueprint = true;
                location.State = LocationState.WaitForFeed;
                location.transform.SetParent(Blueprints);
            }
            else if (location.LocationType == LocationType.Land)
            {
                AddLand(node, location);
                location.transform.SetParent(Lands);
            }
            else if (location.LocationType == LocationType.Wall)
            {
                AddWall(node, location);
                location.transform.SetParent(Walls);
            }
            else
            {
                AddBuilding(node, location);
                location.transform.SetParent(Buildings);
            }
        }

        /// <summary>
        /// Works out the neighbour the same way RemoveWall does, so a wall must keep the same
        /// rotation between its add and its remove.
        /// </summary>
        public void AddWall(Node node, Location wall)
        {
            var node2 = Graph.GetNearNode(node, wall.transform.eulerAngles.y, Graph.CellX);
            Graph.SetBorderTag(node.NodeId, node.Level, node2.NodeId, QuarterBorderTag.Fence);
            allWalls.Add(wall);
        }

        public void AddBlueprint(Node node, Location blueprint)
        {
            AddTag(node, Tag.Blueprint);
            nodeIdToBlueprint[node] = blueprint;
        }

        /// <summary>
        /// Every building gets the Building tag. Pillars also get Pillar, and stairs get UpStairs
        /// and Pillar here, plus Land and DownStairs on the same nodeId one level up, so the stair
        /// top can be walked on.
        /// </summary>
        private void AddBuilding(Node node, Location building)
        {
            nodeIdToBuilding[node] = building;
            AddTag(node, Tag.Building);
            if (building.LocationType == LocationType.Pillar)
            {
                AddTag(node, Tag.Pillar);
            }
            else if (building.LocationType == LocationType.Stair)
            {
                AddTag(node, Tag.UpStairs);
                AddTag(node, Tag.Pillar);
                AddTag(new Node(node.NodeId, node.Level + 1), Tag.Land | Tag.DownStairs);
            }
        }

        /// <summary>
        /// Counts only level-0 lands, the same lands whose removal brings water back.
        /// </summary>
        private void AddLand(Node node, Location land)
        {
            nodeIdToLand[node] = land;
            AddTag(node, Tag.Land);

            if (node.Level == 0)
                ++Level0LandCount;
        }

        /// <summary>
        /// True only when both the neighbour ahead and the neighbour behind, along t's y rotation,
        /// hold a Tree building and neither has a border tag between it and this node.
        /// </summary>
        public bool CheckBetweenTwoTrees(Transform t, Node node)
        {
            Func<float, bool> check = (angleY) =>
            {
                var node2 = Graph.GetNearNode(node, angleY, Graph.CellX);
                var building = GetBuilding(node2);
                if (building == null || building.Config.Id != LocationConfig.Tree) // not tree
                    return false;

                var borderTag = Graph.GetBorderTag(node.NodeId, node.Level, node2.NodeId);
                if (borderTag != QuarterBorderTag.None)
                    return false;
                return true;
            };


            // The second check turns 180 degrees to look at the opposite neighbour.
            if (!check(t.eulerAngles.y))
                return false;
            if (!check(t.eulerAngles.y + 180))
                return false;
            return true;
        }

        /// <summary>
        /// Calls Dispose on the blueprint, land and building at the node, in that order.
        /// </summary>
        public void DisposeNode(Node node)
        {
            var loc = GetBlueprint(node);
            if (loc!=null)
            {
                loc.Dispose();
            }
            loc = GetLand(node);
            if (loc != null)
            {
                loc.Dispose();
            }
            loc = GetBuilding(node);
            if (loc != null)
            {
                loc.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the graph from the current indexes, so only locations already registered
        /// through Add are kept.
        /// </summary>
        public void ResetGraph()
        {
            DoResetGraph(nodeIdToLand.Values.Concat(nodeIdToBuilding.Values).Concat(nodeIdToBlueprint.Values).Concat(allWalls).ToList());
        }

        /// <summary>
        /// Rebuilds from the scene hierarchy instead of the indexes, reading the active direct
        /// children of the four location roots. Inactive children are skipped.
        /// </summary>
        public void ResetGraphForce()
        {
            List<Location> allLocations = new List<Location>();
            Action<Transform> handleRoot = (root) =>
            {
                for (var i = 0; i < root.childCount; ++i)
                {
                    var child = root.GetChild(i).gameObject;
                    if (!child.activeSelf)
                        continue;
                    allLocations.Add(child.GetComponent<Location>());
                }
            };
            handleRoot(Buildings);
            handleRoot(Lands);
            handleRoot(Blueprints);
            handleRoot(Walls);
            DoResetGraph(allLocations);
        }

        /// <summary>
        /// Clears every index, computes world bounds from every mesh and location position, and
        /// builds a new Graph over them that keeps MaxLevel and ShowLevel. It then re-adds each
        /// location and derives the Water and DeepWater tags before reloading the piles.
        /// </summary>
        private void DoResetGraph(List<Location> allLocations)
        {
            nodeIdToLand.Clear();
            nodeIdToBuilding.Clear();
            nodeIdToBlueprint.Clear();
            allWalls.Clear();

            Level0LandCount = 0;

            Log.Debug("building count = {0}", allLocations.Count);

            // Starts empty. The first mesh found replaces it, and each later mesh is added with
            // Encapsulate.
            Bounds bounds = new Bounds();
            bool init = true;
            foreach (var building in allLocations)
            {
                foreach (var filter in building.GetComponentsInChildren<MeshFilter>())
                {
                    try
                    {
                        var localBounds = filter.sharedMesh.bounds;
                        var localToWorld = filter.gameObject.transform.localToWorldMatrix;
                        // Only the mesh center and size are mapped into world space, giving an
                        // axis-aligned box per mesh.
                        var worldBounds = new Bounds(localToWorld.MultiplyPoint(localBounds.center), localToWorld.MultiplyVector(localBounds.size));
                        if (init)
                        {
                            bounds = worldBounds;
                        }
                        else
                        {
                            bounds.Encapsulate(worldBounds);
                        }
                        init = false;
                    }
                    catch (Exception)
                    {
                        // A mesh filter that throws, for example one without a mesh, is logged and
                        // left out of the bounds.
                        Log.Error("{0} {1}", building.name, filter.name);
                    }

                }
                // Adds the location's pivot even when it has no mesh, so every location's own
                // position is inside the bounds.
                bounds.Encapsulate(building.transform.position);
            }

            Log.Debug("bounds = {0}", bounds);

            // Pads three cells on each side along x and z. The y extent is unchanged.
            bounds.extents = new Vector3(bounds.extents.x + 3 * Graph.CellX, bounds.extents.y, bounds.extents.z + 3 * Graph.CellZ);
            // Counts whole cells across the padded width. For example, extents.x of 13 with CellX
            // 1 gives a width of 26.
            int width = (int)(bounds.extents.x * 2 / Graph.CellX);
            int height = (int)(bounds.extents.z * 2 / Graph.CellZ);
            // With center.x 0, extents.x 13 and CellX 1, this gives Ceil(-13 + 0.5), which is -12.
            // So x is snapped to a whole number at the first cell center.
            var leftBottomCenter = new Vector3(Mathf.Ceil(bounds.center.x - bounds.extents.x + Graph.CellX / 2),
                4.1f,
                Mathf.Ceil(bounds.center.z - bounds.extents.z + Graph.CellZ / 2));

            var maxLevel = 0;
            var showLevel = 0;
            // The old Graph is null only on the first build, and then both levels start at 0.
            if (Graph != null)
            {
                maxLevel = Graph.MaxLevel;
                showLevel = Graph.ShowLevel;
            }
            Graph = new Graph(width, height, leftBottomCenter) { Bounds = bounds, MaxLevel = maxLevel, ShowLevel = showLevel };

            // Same routing as AddLocation, but without reparenting or changing blueprint state,
            // since these objects are already in place.
            foreach (var location in allLocations)
            {
                var node = location.GetNode();
                if (location.IsBlueprint)
                {
                    AddBlueprint(node, location);
                }
                else if (location.LocationType == LocationType.Land)
                {
                    AddLand(node, location);
                }
                else if (location.LocationType == LocationType.Wall)
                {
                    AddWall(node, location);
                }
                else
                {
                    AddBuilding(node, location);
                }
            }

            // Any level-0 node without land is water, which includes the three-cell padding ring.
            foreach (var node in Graph.GetNodes(null))
            {
                Location land;
                nodeIdToLand.TryGetValue(node, out land);
                Location blueprint;
                nodeIdToBlueprint.TryGetValue(node, out blueprint);
                Location building;
                nodeIdToBuilding.TryGetValue(node, out building);
                if (node.Level == 0 && land == null)
                {
                    Graph.AddNodeTag(node.NodeId, (int)Tag.Water, node.Level);
                }
            }

            // A water node whose 8 neighbours are all water becomes DeepWater, so water next to
            // land stays shallow.
            foreach (var node in Graph.GetNodes(null))
            {
                if (!Graph.HasTag(node.NodeId, node.Level, (int)Tag.Water))
                    continue;
                var allTrue = true;
                // Neighbours are fetched with NavTag.All, then each one is tested for Water on the
                // same level.
                foreach (var near in Graph.GetNearNodes8(node.NodeId, node.Level, (int)NavTag.All))
                {
                    if (!Graph.HasTag(near, node.Level, (int)Tag.Water))
                    {
                        allTrue = false;
                        break;
                    }
                }
                if (allTrue)
                {
                    AddTag(node, Tag.DeepWater);
                }
            }

            foreach (var wall in allWalls)
            {
                var node = wall.GetNode();
                var node2 = Graph.GetNearNode(node, wall.transform.eulerAngles.y, Graph.CellX);
                Graph.SetBorderTag(node.NodeId, node.Level, node2.NodeId, QuarterBorderTag.Fence);

            }

            RefreshPiles();
            DebugShow();
        }

        /// <summary>
        /// Rebuilds the pile index from the children of Piles. Same-type piles that end up on one
        /// node are merged by DoAddPile.
        /// </summary>
        private void RefreshPiles()
        {
            nodeIdToPile.Clear();
            for (var i = 0; i < Piles.transform.childCount; ++i)
            {
                var pile = Piles.transform.GetChild(i);
                if (pile == null)
                    continue;
                DoAddPile(pile.GetComponent<Pile>());
            }
        }

        /// <summary>
        /// Both overloads forward to the Graph with the flags cast to int. A check passes on
        /// whatever the Graph reports for the mask.
        /// </summary>
        public bool HasTag(Node node, Tag mask)
        {
            return HasTag(node.NodeId, node.Level, mask);
        }

        public bool HasTag(int nodeId, int level, Tag mask)
        {
            return Graph.HasTag(nodeId, level, (int)mask);
        }

        public Tag GetTag(Node node)
        {
            return (Tag)Graph.GetNodeTag(node.NodeId, node.Level);
        }

        public Tag GetTag(Vector3 pos)
        {
            return GetTag(Graph.Vector3ToNode(pos));
        }

        public void AddTag(Node node, Tag tag)
        {
            Graph.AddNodeTag(node.NodeId, (int)tag, node.Level);
        }

        /// <summary>
        /// Runs a predicate path search over Land from pos and returns the pirate on the first node
        /// accepted. The path itself is thrown away. Null means no reachable pirate matched pred.
        /// </summary>
        public Pirate FindNearestPirate(Vector3 pos, Func<Pirate, bool> pred)
        {
            Pirate foundPirate = null;
            Node node;
            var path = GetPath(pos, (targetNode) =>
            {
                // Matches pirates by the node they stand on. Where more than one is on that node,
                // the first in AllPirates that passes pred wins.
                var pirate = GameManager.EntityManager.AllPirates.FirstOrDefault(i => i.GetNode().Equals(targetNode) && pred(i));
                if (pirate != null)
                {
                    foundPirate = pirate;
                    return true;
                }
                return false;
            }, Tag.Land, out node, true);
            return foundPirate;
        }

        /// <summary>
        /// On failure, near is left at Vector3.zero and false is returned.
        /// </summary>
        public bool TryGetNearNode(Tag mask, Vector3 pos, out Vector3 near, bool ortho = true)
        {
            int srcNodeId, srcLevel;
            Graph.Vector3ToNodeId(pos, out srcNodeId, out srcLevel);
            near = Vector3.zero;

            int nodeId;
            if (!Graph.TryGetNearNode((int)mask, srcNodeId, srcLevel, out nodeId, ortho))
                return false;
            near = Graph.GetNodePos(nodeId);
            return true;
        }

        /// <summary>
        /// An empty land accepts a drop when it has no piles, or when it has a non-full pile of the
        /// same type. So piles of other types alone block the drop. Otherwise only a finished
        /// Storage building that still needs this type accepts it.
        /// </summary>
        public bool CanDrop(Node node, int type)
        {
            if (GameManager.Map.IsEmptyLand(node))
            {
                if (!GameManager.Map.HasPile(node))
                    return true;
                // Goes through GameManager.Map, which Awake set to this same instance.
                return GameManager.Map.HasPileByPred(node, (p) => p.ResourceEntry.Type == type && !p.IsFull);
            }

            // Only reached when the node is not empty land.
            var land = GetLand(node);
            if (land == null)
                return false;
            var blueprint = GetBlueprint(node);
            var building = GetBuilding(node);
            if (building == null && blueprint == null)
                return true;
            if (blueprint != null)
                return false;
            if (building.LocationType != LocationType.Storage)
                return false;
            return building.GetNeedResource().Any(entry => entry.Type == type && entry.Count > 0);
        }

        /// <summary>
        /// Returns an empty list when there is no route. A single-waypoint route becomes [from,
        /// to], and longer routes have their first and last waypoints replaced by the exact from
        /// and to positions.
        /// </summary>
        public List<Vector3> GetPath(Vector3 from, Vector3 to, Tag navMask)
        {
            var navPath = Graph.GetPath(from, to, (int)navMask);
            if (navPath.WayPoints.Count == 0)
                return new List<Vector3>();
            if (navPath.WayPoints.Count == 1)
                return new List<Vector3> { from, to };
            navPath.WayPoints[0] = from;
            navPath.WayPoints[navPath.WayPoints.Count - 1] = to;
            return navPath.WayPoints;
        }

        /// <summary>
        /// Returns [from] when from and target share a node. Otherwise it paths to the first of the
        /// target node's four neighbours that passes navMask and can be reached, never to the
        /// target node itself.
        /// </summary>
        public List<Vector3> GetPathToNear(Vector3 from, Vector3 target, Tag navMask)
        {
            if (Graph.IsInSameNode(from, target))
                return new List<Vector3> { from };
            int nodeId, level;
            Graph.Vector3ToNodeId(target, out nodeId, out level);
            var tos = Graph.GetNearNodes4(nodeId, level, (int)navMask);
            foreach (var edge in tos)
            {
                var path = GetPath(from, Graph.GetNodePos(edge.ToNode()), navMask);
                if (path.Count == 0)
                    continue;
                return path;
            }
            return new List<Vector3>();
        }

        /// <summary>
        /// A target is any node with land but no building or blueprint. Piles there do not count
        /// against it.
        /// </summary>
        public List<Vector3> GetPathToEmptyLand(Vector3 from, Tag navMask, out Node targetNode, bool useCache = true)
        {
            return GetPath(from, IsEmptyLand, navMask, out targetNode, useCache);
        }

        public List<Vector3> GetPathToDrinkPile(Entity entity, Tag navMask, out Pile targetPile, bool useCache = true)
        {
            return GetPathToPile(entity.transform.position, navMask, out targetPile, (p) => Utils.CanBeDrink(p.ResourceEntry.Type, entity), useCache);
        }

        public List<Vector3> GetPathToFoodPile(Entity entity, Tag navMask, out Pile targetPile, bool useCache = true)
        {
            return GetPathToPile(entity.transform.position, navMask, out targetPile, (p) => Utils.CanBeEat(p.ResourceEntry.Type, entity), useCache);
        }

        public List<Vector3> GetPathToFoodStorage(Entity entity, Tag navMask, out Node targetNode, bool useCache = true)
        {
            return GetPathToStorage(entity.transform.position, (t) => Utils.CanBeEat(t, entity), navMask, out targetNode, useCache);
        }

        public List<Vector3> GetPathToDrinkStorage(Entity entity, Tag navMask, out Node targetNode, bool useCache = true)
        {
            return GetPathToStorage(entity.transform.position, (t) => Utils.CanBeDrink(t, entity), navMask, out targetNode, useCache);
        }

        /// <summary>
        /// Accepts only piles with no Occupier that also pass pred. The pile found is captured from
        /// the predicate, and targetPile is null when no path exists.
        /// </summary>
        public List<Vector3> GetPathToPile(Vector3 from, Tag navMask, out Pile targetPile, Func<Pile, bool> pred = null, bool useCache = true)
        {
            Pile target = null;
            Node targetNode;
            var path = GetPath(from, (node) =>
            {
                var pile = GameManager.Map.GetPileByPred(node, (p) => p.Occupier == null && (pred == null || pred(p)));
                if (pile == null)
                    return false;
                target = pile;
                return true;
            }, navMask, out targetNode, useCache);
            targetPile = target;
            return path;
        }

        /// <summary>
        /// A storage building qualifies only when no pirate is interacting with it and it holds at
        /// least one resource of a type pred accepts.
        /// </summary>
        public List<Vector3> GetPathToStorage(Vector3 from, Func<int, bool> pred, Tag navMask, out Node targetNode, bool useCache = true)
        {
            return GetPath(from, (node) =>
            {
                var building = GetBuilding(node);
                if (building == null)
                    return false;
                if (building.InteractingPirate != null)
                    return false;
                if (building.Storage == null)
                    return false;
                if (building.Storage.Store.Resources.Any(e => pred(e.Type) && e.Count > 0))
                {
                    return true;
                }
                return false;
            }, navMask, out targetNode, useCache);
        }

        /// <summary>
        /// Targets buildings waiting for a pirate that are neither being demolished nor repaired.
        /// </summary>
        public List<Vector3> GetPathToWorkBuilding(Vector3 from, Tag navMask, out Node targetNode, bool useCache = true)
        {
            return GetPath(from, (node) =>
            {
                var building = GameManager.Map.GetBuilding(node);
                if (building == null)
                    return false;
                return building.State == LocationState.WaitForPirate && !building.Demolishing && !building.Repairing;
            }, navMask, out targetNode, useCache);
        }

        /// <summary>
        /// Searches for the first node accepted by pred, which the graph reports through
        /// targetNode. Only the first waypoint is replaced with from. The last waypoint stays as
        /// the graph returned it, since no exact goal position is known.
        /// </summary>
        public List<Vector3> GetPath(Vector3 from, Func<Node, bool> pred, Tag navMask, out Node targetNode, bool useCache = true)
        {
            var navPath = Graph.GetPath(from, (i, l) => pred(new Node(i, l)), (int)navMask, out targetNode, useCache);
            if (navPath.WayPoints.Count == 0)
                return new List<Vector3>();
            // Two-point path from the start to that single waypoint.
            if (navPath.WayPoints.Count == 1)
                return new List<Vector3> { from, navPath.WayPoints[0] };
            navPath.WayPoints[0] = from;
            return navPath.WayPoints;
        }

        /// <summary>
        /// Goes through feedTo's needs in order. A matching carried resource wins at once. An
        /// empty-handed pirate tries a pile on land first, then a storage building. A pirate
        /// carrying an unneeded resource always gets FeedType.None.
        /// </summary>
        public FeedType TryFeedLocation(Pirate pirate, Location feedTo, out Pile feedPile, out List<Vector3> pathToFeedSource, out Location feedStorage)
        {
            feedPile = null;
            pathToFeedSource = null;
            feedStorage = null;
            foreach (var need in feedTo.GetNeedResource())
            {
                // The carried type must match this need. Otherwise the loop moves on to the next
                // need.
                if (pirate.Carrying != null && need.Type == pirate.Carrying.ResourceEntry.Type)
                    return FeedType.UseCarry;
                // Searches pass useCache false, so the result reflects the piles and storages as
                // they are now.
                if (pirate.Carrying == null)
                {
                    var pileType = need.Type;
                    Pile targetPile;
                    var path = GameManager.Map.GetPathToPile(pirate.transform.position, Tag.Land, out targetPile, (p) => p.ResourceEntry.Type == pileType, false);
                    if (path.Count > 0 && targetPile != null)
                    {
                        feedPile = targetPile;
                        pathToFeedSource = path;
                        return FeedType.PickUpPileFromLand;
                    }

                    // A finished Storage building is fed only from land piles and never from
                    // another storage.
                    if (!feedTo.IsBlueprint && feedTo.LocationType == LocationType.Storage)
                        continue;
                    Node targetNode;
                    var path2 = GameManager.Map.GetPathToStorage(pirate.transform.position, t => t == pileType, Tag.Land, out targetNode, false);
                    var feedStorageTemp = GetBuilding(targetNode);
                    if (path2.Count > 0 && feedStorageTemp != null)
                    {
                        feedStorage = feedStorageTemp;
                        pathToFeedSource = path2;
                        return FeedType.PickUpPileFromStorage;
                    }
                }
            }

            return FeedType.None;
        }

        /// <summary>
        /// The end node uses the nodeId from the raycast and the level of from. A one-point path
        /// gets from appended, so callers always receive at least two points then.
        /// </summary>
        public List<Vector3> GetRaycastPath(Vector3 from, float angleY, Tag navMask, out Node to)
        {
            int nodeId;
            var path = Graph.GetRaycastPath(from, angleY, (int)navMask, out nodeId);
            var node = Graph.Vector3ToNode(from);
            to = new Node(nodeId, node.Level);
            if (path.Count == 1)
            {
                path.Add(from);
                return path;
            }
            return path;
        }

        /// <summary>
        /// Needs a scene object named DebugShow with a DebugShow component. It runs at the end of
        /// every graph reset.
        /// </summary>
        public void DebugShow()
        {
            GameObject.Find("DebugShow").GetComponent<DebugShow>().Show(Graph);
        }
        #region piles

        /// <summary>
        /// Lazy: it walks the live lists, so changing nodeIdToPile while this is being enumerated
        /// would break the loop.
        /// </summary>
        public IEnumerable<Pile> GetAllPiles()
        {
            foreach (var piles in nodeIdToPile.Values)
            {
                foreach (var pile in piles)
                {
                    yield return pile;
                }
            }
        }

        /// <summary>
        /// Returns the first pile at the node that passes pred, or null when the node has no pile
        /// list.
        /// </summary>
        public Pile GetPileByPred(Node node, Func<Pile, bool> pred)
        {
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return null;
            return piles.FirstOrDefault(pred);
        }

        public bool HasPileByPred(Node node, Func<Pile, bool> pred)
        {
            return GetPileByPred(node, pred) != null;
        }

        /// <summary>
        /// A node can keep an empty list after RemovePile, so this checks Count and not just the
        /// key.
        /// </summary>
        public bool HasPile(Node node)
        {
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return false;
            return piles.Count > 0;
        }

        public int GetPilesCount(Node node)
        {
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return 0;
            return piles.Count;
        }

        /// <summary>
        /// Also lazy over the live list for the node.
        /// </summary>
        public IEnumerable<Pile> GetPiles(Node node)
        {
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                yield break;
            foreach (var pile in piles)
            {
                yield return pile;
            }
        }

        // remove piles from level core
        public void RemovePiles(Node node)
        {
            // Detaches every pile at the node from the Piles root and drops the node's entry.
            // Piles are not disposed, and detaching keeps RefreshPiles from indexing them again.
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return;
            foreach (var pile in piles)
            {
                pile.transform.parent = null;
            }
            piles.Clear();
            nodeIdToPile.Remove(node);
        }
        // remove pile from level core
        public void RemovePile(Pile pile)
        {
            // Finds the node from the pile's current position. If the pile moved since it was
            // indexed, the lookup misses and nothing is removed.
            var node = Graph.Vector3ToNode(pile.transform.position);
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return;
            if (piles.Remove(pile))
            {
                pile.transform.parent = null;
            }
        }

        /// <summary>
        /// Merges by type. For example, adding 2 wood to a node that already has 3 wood leaves one
        /// pile of 5, and the incoming pile is disposed.
        /// </summary>
        private void DoAddPile(Pile pile)
        {
            var node = Graph.Vector3ToNode(pile.transform.position);
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                piles = nodeIdToPile[node] = new List<Pile>();
            var exist = piles.FirstOrDefault(p => p.ResourceEntry.Type == pile.ResourceEntry.Type);
            if (exist == null)
            {
                piles.Add(pile);
            }
            else
            {
                exist.ResourceEntry.Count += pile.ResourceEntry.Count;
                pile.Dispose();
            }
        }

        /// <summary>
        /// TryRemove returning 0 is taken to mean nothing can be removed. Otherwise a new pile is
        /// made from what Remove returns and handed to the pirate.
        /// </summary>
        public void PiratePickUpPileFromStorage(Pirate pirate, Storage storage, int type, int count)
        {
            if (storage.TryRemove(type) == 0)
                return;
            var removed = storage.Remove(type, count);
            var pile = Pile.Add(type, removed);
            pirate.PickUp(pile);
        }

        // if count == 0, pickup all.
        public void PiratePickUpPile(Pirate pirate, int type, int count = 0)
        {
            // Count 0 takes the whole pile. A pirate already carrying another type takes nothing.
            var node = Graph.Vector3ToNode(pirate.transform.position);
            List<Pile> piles;
            if (!nodeIdToPile.TryGetValue(node, out piles))
                return;
            var pile = piles.FirstOrDefault(p => p.ResourceEntry.Type == type);
            if (pile == null)
                return;
            if (pirate.Carrying != null && pirate.Carrying.ResourceEntry.Type != pile.ResourceEntry.Type)
                return;
            // The pile leaves the node's list before the split, so the remainder dropped below
            // cannot merge back into the pile being picked up.
            piles.Remove(pile);
            // Splits the pile. With 10 in the pile and count 4, a new pile of 6 is dropped on the
            // same spot and the pirate takes 4.
            if (count != 0 && count < pile.ResourceEntry.Count)
            {
                // split a part to drop
                var drop = Pile.Add(pile.ResourceEntry.Type, pile.ResourceEntry.Count - count);
                pile.ResourceEntry.Count = count;
                DropPile(drop, pile.transform.position);
            }
            pirate.PickUp(pile);
        }

        /// <summary>
        /// A zero-count entry creates no pile.
        /// </summary>
        public void DropPile(ResourceEntry entry, Vector3 pos)
        {
            if (entry.Count == 0)
                return;
            var pile = Pile.Add(entry.Type, entry.Count);
            DropPile(pile, pos);
        }

        /// <summary>
        /// A zero pile, or one dropped where there is no land such as water, is disposed and lost.
        /// On a Storage building as much as it accepts is stored, and any remainder is placed as a
        /// pile on that node.
        /// </summary>
        public void DropPile(Pile pile, Vector3 pos)
        {
            if (pile.ResourceEntry.Count == 0)
            {
                pile.Dispose();
                return;
            }
            // Uses Utils.GetNode here, while DoAddPile indexes the pile with Graph.Vector3ToNode
            // at the same position.
            var node = Utils.GetNode(pos);
            var land = GetLand(node);
            if (land == null)
            {
                pile.Dispose();
                return;
            }
            var building = GetBuilding(node);
            if (building != null && building.LocationType == LocationType.Storage)
            {
                var storage = building.GetComponent<Storage>();
                if (storage.CanAdd(pile.ResourceEntry.Type))
                {
                    // For example, if the storage takes 5 of 8, the pile keeps 3 and falls through
                    // to be placed on the node.
                    var count = storage.Add(pile.ResourceEntry.Type, pile.ResourceEntry.Count);
                    pile.ResourceEntry.Count -= count;
                    if (pile.ResourceEntry.Count == 0)
                    {
                        pile.Dispose();
                        return;
                    }
                }
            }
            // Parenting under Piles lets RefreshPiles find the pile again on the next graph reset.
            pile.transform.position = pos;
            pile.transform.SetParent(Piles);
            DoAddPile(pile);
        }
        #endregion
    }
}
