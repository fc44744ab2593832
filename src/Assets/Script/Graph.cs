/*
 * Builds a grid navigation graph of CellXNum by CellZNum cells stacked into levels along y, and
 * finds paths through it. Each cell keeps a bitmask tag per level. Each pair of orthogonally
 * adjacent cells shares one border slot per level, which can block movement or link to the level
 * above or below. GetEdges turns these tags into weighted edges. Two searches expand nodes through
 * it using a packed id of level and cell: an A* run between two positions, and a Dijkstra run that
 * stops at the first node a predicate accepts. The searches share one set of cache dictionaries
 * and queues, cleared at the start of each run, unless a pooled context is requested; edge lists
 * come from a static pool and are handed back with FreeEdges.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using Assets.Script;
using UnityEngine.UI;

namespace Assets.Script
{
    /**
     * 
     * 节点寻路实现思路:
     * 
     * 参数:
     * 1) 地图节点类型(能走,不能走,楼梯)
     * 
     * 模块:
     * 寻路功能
     * 1)给定A节点,B节点,寻路算法(A*,Dij)实现地图寻路
     * 
     * 其他功能
     * 给定A节点,找到一个相邻节点
     * 
     * 
     */

    /// <summary>
    /// 地图寻路数据(下文简称为图)
    /// </summary>
    public class Graph
    {
        /// <summary>
        /// World size of one cell: CellX and CellZ are the spacing between neighboring cell
        /// centers, CellY the height of one level. They are static, so every Graph instance shares
        /// them.
        /// </summary>
        public static float CellX = 1f;
        public static float CellZ = 1f;
        public static float CellY = 1.5f;
        
        /// <summary>
        /// One entry per cell at index z * CellXNum + x; the per-level tags live in each entry's
        /// dictionary, so a level needs no storage until it is tagged.
        /// </summary>
        private GraphNode[] nodes;
        /// <summary>
        /// Border slot between cell x and x + 1 in row z, at index (CellXNum - 1) * z + x; both
        /// directions across that border read and write the same slot.
        /// </summary>
        private QuarterBorder[] xBorders;
        /// <summary>
        /// Border slot between row z and z + 1 in column x, at index CellXNum * z + x.
        /// </summary>
        private QuarterBorder[] zBorders;

        public int CellXNum;
        public int CellZNum;
        /// <summary>
        /// Highest level that has ever been tagged; AddNodeTag only raises it. It bounds upward
        /// stair edges, GetNodes and DebugDraw.
        /// </summary>
        public int MaxLevel;
        public Bounds Bounds;
        /// <summary>
        /// ShowLevel, ShowNode and ShowEdge only steer DebugDraw.
        /// </summary>
        public int ShowLevel;
        public Vector3 InitialPos = Vector3.zero;
        public bool ShowNode = true;
        public bool ShowEdge = true;
        /// <summary>
        /// Edge weights: orthoDis for a same-level orthogonal step, xzDis for a diagonal step, and
        /// the stair values for level changes inside one cell or across an orthogonal border.
        /// </summary>
        static float orthoDis = 1;
        static float xzDis = (float) Math.Sqrt(2);
        static float upstairsDisAcross = (float) Math.Sqrt(5.25);
        static float downstairsDisAcross = (float) Math.Sqrt(3.75);
        static float upstairsDis = (float) Math.Sqrt(3.5);
        static float downstairsDis = (float) Math.Sqrt(2.5);

        /// <summary>
        /// dijComparer ranks by gCache alone and astarComparer by gCache plus hCache, so both read
        /// the shared caches at comparison time.
        /// </summary>
        private readonly Graph.DijComparer dijComparer;
        private readonly Graph.AstarComparer astarComparer;

        /// <summary>
        /// Shared search state keyed by union id: cost so far, A* estimate, expanded nodes, queues
        /// and the predecessor of each reached node. ClearCache empties all of them before each
        /// cached search, so results from a previous run are lost.
        /// </summary>
        private readonly Dictionary<int, float> gCache;
        private readonly Dictionary<int, float> hCache;
        private readonly Dictionary<int, bool> closedSetCache;
        private readonly PriorityQueue<int> toCheckDijCache;
        private readonly PriorityQueue<int> toCheckAstarCache;
        private readonly Dictionary<int, int> lastNodeCache;

        /// <summary>
        /// Spare Dijkstra contexts for searches run with useCache false; each is cleared and queued
        /// back after use.
        /// </summary>
        private Queue<DijGetPathContext> ctxCaches = new Queue<DijGetPathContext>();

        /// <summary>
        /// Allocates every cell and border slot with an empty tag dictionary; all cells start with
        /// tag 0 on every level, so nothing is walkable until tagged. With 4 by 3 cells there are
        /// 12 nodes, 9 x-border slots and 8 z-border slots.
        /// </summary>
        public Graph(int xNum, int zNum, Vector3 init)
        {
            InitialPos = init;
            CellXNum = xNum;
            CellZNum = zNum;
            nodes = new GraphNode[CellXNum * CellZNum];
            for (int i = 0; i < nodes.Length; i++)
            {
                nodes[i].Id = i;
                nodes[i].Tags = new Dictionary<int, int>();
            }
            xBorders = new QuarterBorder[(CellXNum - 1) * CellZNum];
            zBorders = new QuarterBorder[CellXNum * (CellZNum - 1)];
            for (int i = 0; i < xBorders.Length; i++)
            {
                xBorders[i].Tags = new Dictionary<int, QuarterBorderTag>();
            }
            for (int i = 0; i < zBorders.Length; i++)
            {
                zBorders[i].Tags = new Dictionary<int, QuarterBorderTag>();
            }

            // MaxLevel is still 0 here, so GetNodesCount gives nodes.Length and the caches start
            // with room for one level.
            gCache = new Dictionary<int, float>(GetNodesCount());
            hCache = new Dictionary<int, float>(GetNodesCount());
            astarComparer = new Graph.AstarComparer() { graph = this };
            dijComparer = new Graph.DijComparer() { gArr = gCache };
            closedSetCache = new Dictionary<int, bool>(GetNodesCount());
            lastNodeCache = new Dictionary<int, int>(GetNodesCount());
            toCheckDijCache = new PriorityQueue<int>(dijComparer);
            toCheckAstarCache = new PriorityQueue<int>(astarComparer);
        }

        /// <summary>
        /// Strict bounds half a cell beyond the outermost cell centers; y is not checked. With
        /// InitialPos.x 0, CellX 1 and 10 columns, x must lie in (-0.5, 9.5).
        /// </summary>
        public bool IsInGraph(Vector3 pos)
        {
            return pos.x > InitialPos.x - CellX*0.5f && pos.x < InitialPos.x + CellX*(CellXNum - 1 + 0.5f) && pos.z > InitialPos.z - CellZ*0.5f && pos.z < InitialPos.z + CellZ*(CellZNum - 1 + 0.5f);
        }

        /// <summary>
        /// Compares the cell and level each position falls in, as computed by Vector3ToNodeId.
        /// </summary>
        public bool IsInSameNode(Vector3 a, Vector3 b)
        {
            int idA, levelA;
            Vector3ToNodeId(a, out idA, out levelA);
            int idB, levelB;
            Vector3ToNodeId(b, out idB, out levelB);
            return idA == idB && levelA == levelB;
        }

        /// <summary>
        /// Returns the center of the cell at the given level; nodeId splits into column (remainder)
        /// and row (quotient), so with 10 columns id 23 is x 3, z 2.
        /// </summary>
        public Vector3 GetNodePos(int nodeId, int level = 0)
        {
            int x = nodeId%CellXNum;
            int z = nodeId/CellXNum;
            return new Vector3(x*CellX, level*CellY, z*CellZ) + InitialPos;
        }
        public Vector3 GetNodePos(Node node)
        {
            return GetNodePos(node.NodeId, node.Level);
        }

        /** 根据坐标位置 找到最近的一个节点 */
        public void GetNearestNodeId(Vector3 pos, out int nodeId, out int level)
        {
            // Linear scan over every cell center at level 0; the y part adds the same amount to
            // each distance, so only x and z decide. A tie keeps the lower id, and an empty grid
            // leaves nodeId at -1.
            nodeId = -1;
            float minDist = float.MaxValue;
            for (int i = 0; i < nodes.Length; i++)
            {
                float sqrDist = (GetNodePos(i) - pos).sqrMagnitude;
                if (sqrDist < minDist)
                {
                    nodeId = i;
                    minDist = sqrDist;
                }
            }
            // The level comes from pos.y alone, independent of which cell won.
            level = PosYToLevel(pos.y);
        }
        public Node GetNearestNode(Vector3 pos)
        {
            int nodeId;
            int level;
            GetNearestNodeId(pos, out nodeId, out level);
            return new Node(nodeId, level);
        }

        /** 根据坐标位置 找到最近的一个节点 */
        public void Vector3ToNodeId(Vector3 pos, out int nodeId, out int level)
        {
            // 计算nodeId
            var translated = pos - (InitialPos - new Vector3(CellX / 2, 0, CellZ / 2));
            // Shifting by half a cell makes each cell span from its center minus half a cell to
            // its center plus half before flooring. With InitialPos 0 and CellX 1, x 2.4 maps to
            // column 2 and x 2.6 to column 3. Results are not clamped to the grid, so GetPath
            // tests IsInGraph before converting.
            nodeId = XZToNodeId(Mathf.FloorToInt(translated.x / CellX), Mathf.FloorToInt(translated.z / CellZ));
            // 计算level
            level = PosYToLevel(pos.y);
        }

        /** 根据坐标位置 找到最近的一个节点 */
        public Node Vector3ToNode(Vector3 pos)
        {
            int nodeId;
            int level;
            Vector3ToNodeId(pos, out nodeId, out level);
            return new Node(nodeId, level);
        }

        /** 判断某个节点是否有某个tag */
        public bool HasTag(int nodeId, int level, int mask)
        {
            // Unlike GetNodeTag, this indexes nodes without a range check.
            return nodes[nodeId].HasTag(mask, level);
        }

        /** 获取节点的tag */
        public int GetNodeTag(int nodeIndex, int level = 0)
        {
            // An out-of-range index reads as tag 0, which is not walkable for any mask.
            if (nodeIndex < 0 || nodeIndex >= nodes.Length)
            {
                return 0;
            }
            return nodes[nodeIndex].GetTag(level);
        }

        /** 增加节点的tag */
        public void AddNodeTag(int nodeIndex, int tag, int level = 0)
        {
            if (nodeIndex < 0 || nodeIndex >= nodes.Length)
            {
                return;
            }
            nodes[nodeIndex].AddTag(tag, level);
            // Raising MaxLevel lets GetEdges create upward stair edges to this level and lets
            // GetNodes and DebugDraw visit it.
            MaxLevel = Math.Max(level, MaxLevel);
        }

        /** 移除节点的tag */
        public void RemoveNodeTag(int nodeIndex, int tag, int level = 0)
        {
            if (nodeIndex < 0 || nodeIndex >= nodes.Length)
            {
                return;
            }
            // Clears only the given bits; MaxLevel is left unchanged even if the level becomes
            // empty.
            nodes[nodeIndex].RemoveTag(tag, level);
        }


        /** 获取从from到to的寻路路径 */
        public NavPath GetPath(Vector3 from, Vector3 to, int navMask)
        {
            // A start outside the grid yields an empty path.
            if (!IsInGraph(from))
            {
                return new NavPath() {WayPoints = new List<Vector3>()};
            }
            // A goal outside the grid yields a single waypoint at the goal itself, with no search.
            if (!IsInGraph(to))
            {
                NavPath path = new NavPath() { WayPoints = new List<Vector3>() };
                path.WayPoints.Add(to);
                return path;
            }
            // Start and goal in the same cell and level give just the start point.
            if (IsInSameNode(from, to))
            {
                NavPath path = new NavPath() { WayPoints = new List<Vector3>() };
                path.WayPoints.Add(from);
                return path;
            }

            // Both positions are packed into union ids and handed to the A* overload.
            return GetPath(UnionId(from), UnionId(to), navMask);
        }

        /** 获取从from到to的寻路路径 */
        public NavPath GetPath(Vector3 from, Func<int, int, bool> pred, int navMask, out Node targetNode, bool useCache = true)
        {
            // Stays (-1, -1) when the start lies outside the grid.
            targetNode = new Node(-1, -1);
            if (!IsInGraph(from))
            {
                return new NavPath() { WayPoints = new List<Vector3>() };
            }

            int targetUnionId;
            // Runs the predicate search; if no node matches, targetUnionId comes back as -1 and
            // the path is empty.
            var path = GetPath(UnionId(from), pred, navMask, out targetUnionId, useCache);
            int nodeId, level;
            UnfoldUnionId(targetUnionId, out nodeId, out level);
            targetNode = new Node(nodeId, level);
            return path;
        }

        /** 获取某个节点附近的节点 */
        public IEnumerable<int> GetNearNodes8(int srcNodeId, int srcLevel, int navMask)
        {
            // Includes diagonal edges, since ortho is left false, but yields only targets on
            // srcLevel, so stair edges are dropped.
            var edges = GetEdges(srcNodeId, srcLevel, navMask);
            for (int i = 0; i < edges.Count; i++)
            {
                if (edges[i].ToLevel == srcLevel)
                {
                    yield return edges[i].ToNodeId;
                }
            }
            // Inside an iterator this runs only when the caller enumerates to the end, and only
            // then does the list go back to the pool.
            FreeEdges(edges);
        }

        /** 获取相邻的四个节点 */
        public Edge[] GetNearNodes4SameLevel(int srcNodeId, int srcLevel, int mask)
        {
            // Orthogonal neighbors on the same level only; stair edges are excluded.
            return GetNearNodesByPred(srcNodeId, srcLevel, mask, e => e.ToLevel == srcLevel);
        }

        /** 获取附近的4个节点 */
        public Edge[] GetNearNodes4(int srcNodeId, int srcLevel, int mask)
        {
            // Orthogonal same-level neighbors plus the in-cell stair edges, whose ToNodeId is
            // srcNodeId; stair edges across a border are excluded.
            return GetNearNodesByPred(srcNodeId, srcLevel, mask, e => e.ToLevel == srcLevel || e.ToNodeId == srcNodeId);
        }
        public Edge[] GetNearNodesByPred(int srcNodeId, int srcLevel, int mask, Func<Edge, bool> pred)
        {
            // Passing ortho true leaves out diagonal edges. The filter runs twice, once to count
            // and once to copy, so the returned array has exactly the matching length and the
            // pooled list can be freed.
            var edges = GetEdges(srcNodeId, srcLevel, mask, true);
            // 计算需要的内存
            int count = 0;
            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];
                if (pred(edge))
                {
                    count++;
                }
            }
            Edge[] retEdges = new Edge[count];
            int index = 0;
            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];
                if (pred(edge))
                {
                    retEdges[index++] = edge;
                }
            }

            FreeEdges(edges);
            return retEdges;
        }

        /** 获取一个附近的节点 */
        public bool TryGetNearNode(int mask, int srcNodeId, int srcLevel, out int near, bool ortho = true)
        {
            // Stays -1 when no edge qualifies.
            near = -1;
            var edges = GetEdges(srcNodeId, srcLevel, mask, ortho);
            for (int i = 0; i < edges.Count; i++)
            {
                Edge edge = edges[i];
                // Edges are checked in GetEdges order, where in-cell stair edges come first, so
                // near may equal srcNodeId when the cell has stairs.
                if (edge.ToLevel == srcLevel || edge.ToNodeId == srcNodeId)
                {
                    near = edge.ToNodeId;
                    return true;
                }
            }
            FreeEdges(edges);
            return false;
        }

        /** 获取射线path */
        public List<Vector3> GetRaycastPath(Vector3 from, float angleY, int navMask, out int to)
        {
            // Stepping by the smaller cell size means a single step cannot jump over a whole cell
            // on either axis.
            float blockSize = Math.Min(CellX, CellZ);
            int nodeId;
            int level;
            Vector3ToNodeId(from, out nodeId, out level);
            List<Vector3> path = new List<Vector3>();
            Vector3 lastTo = from;

            while (true)
            {
                // Each visited cell center is added at the starting level; level is never updated,
                // so the ray stays on the level of from.
                path.Add(GetNodePos(nodeId, level));
                // tryX
                int xSrc, zSrc;
                NodeIdToXZ(nodeId, out xSrc, out zSrc);
                int destNodeId = nodeId;
                int destLevel = level;
                var curTo = lastTo;

                // 直到获取的节点id发生变化为止
                while (destNodeId == nodeId)
                {
                    // Utils.GetDistPointByFacingAndDis advances curTo by blockSize at angleY,
                    // repeated until the point leaves the current cell.
                    curTo = Utils.GetDistPointByFacingAndDis(curTo, angleY, blockSize); 
                    Vector3ToNodeId(curTo, out destNodeId, out destLevel);
                }

                int xDst, zDst;
                NodeIdToXZ(destNodeId, out xDst, out zDst);
                // 如果达到边缘 返回终点
                // A step past the left or right edge wraps the id into the next row, so x jumps by more than 1; off the grid, to is -1.
                if (xDst < 0 || xDst >= CellXNum || zDst < 0 || zDst >= CellZNum || Math.Abs(xDst - xSrc) > 1)
                {
                    to = -1;
                    break;
                }

                // The ray left through a corner when both column and row change by one.
                bool isXCrossZ = (Math.Abs(xDst - xSrc) == 1 && Math.Abs(zDst - zSrc) == 1);
                // 如果是横向跨越节点 且横向节点不可走 返回终点
                if (!isXCrossZ && (GetNodeTag(destNodeId, level) & navMask) == 0)
                {
                    to = destNodeId;
                    break;
                }

                // 如果是斜向跨越节点 
                if (isXCrossZ)
                {
                    // 取一个最近的非障碍物节点输出路径
                    int nearNodeId1 = XZToNodeId(xSrc, zDst);
                    // The two cells sharing that corner: the start column with the new row, and
                    // the new column with the start row.
                    int nearNodeId2 = XZToNodeId(xDst, zSrc);
                    float dis1 = Utils.DistancePointLine(GetNodePos(nearNodeId1, level), lastTo, curTo);
                    float dis2 = Utils.DistancePointLine(GetNodePos(nearNodeId2, level), lastTo, curTo);
                    // The side cell whose center lies nearer the line from lastTo to curTo is
                    // taken as the cell the ray really crossed; on a tie nearNodeId1 wins.
                    int chosenNode = dis1 > dis2 ? nearNodeId2 : nearNodeId1;
                    if ((GetNodeTag(chosenNode, level) & navMask) != 0)
                    {
                        path.Add(GetNodePos(chosenNode, level));
                    }
                    else
                    {
                        to = chosenNode;
                        break;
                    }
                    // 如果终点节点不可走 原路返回
                    if ((GetNodeTag(destNodeId, level) & navMask) == 0)
                    {
                        // The path already holds the side cell, so it ends there while to reports
                        // the blocked corner cell.
                        to = destNodeId;
                        break;
                    }
                }
                // Only the cell changes here; curTo carries on from where the last step ended, so
                // the ray keeps its line.
                nodeId = destNodeId;
                lastTo = curTo;
            }

            return path;
        }

        /** 获取所有节点 */
        public IEnumerable<Node> GetNodes(Func<Node, bool> pred = null)
        {
            // Yields every cell at every level from 0 to MaxLevel, untagged ones included, unless
            // pred filters them; all levels of one cell come before the next cell.
            for (int i = 0; i < nodes.Length; i++)
            {
                for (int j = 0; j <= MaxLevel; j++)
                {
                    Node node = new Node(i, j);
                    if (pred == null || pred(node))
                    {
                        yield return node;
                    }
                }
            }
        }

        /** 根据层级 返回坐标 */
        public float GetPosYByLevel(int level)
        {
            // Level to height for exact level positions: level 2 with CellY 1.5 and InitialPos.y 0
            // gives 3.
            return level * CellY + InitialPos.y;
        }

        /** 根据坐标系 返回层级 */
        public int PosYToLevel(float y)
        {
            // The 0.1 margin lets a point slightly under a level's height count as that level:
            // with CellY 1.5 and InitialPos.y 0, y 1.42 gives floor(1.52 / 1.5) = 1, while y 1.39
            // gives 0.
            return Mathf.FloorToInt((y - InitialPos.y + 0.1f) / CellY);
        }

        /// <summary>
        /// Builds a label style for each cell and border on ShowLevel only; the inner loops skip
        /// every other level.
        /// </summary>
        public void DebugDraw()
        {
            // 绘制格子
            if (ShowNode)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    for (int j = 0; j <= MaxLevel; j++)
                    {
                        if (j != ShowLevel)
                        {
                            continue;
                        }
                        // 绘制格子
                        var pos = GetNodePos(i, j);
                        GUIStyle style = new GUIStyle();
                        var tag = nodes[i].GetTag(j);
                        // The style is chosen by the exact tag value, so combined bit patterns
                        // that are not listed fall to the default case.
                        switch (tag)
                        {
                            case 0:
                                style.normal.textColor = Color.red;
                                style.fontStyle = FontStyle.Italic;
                                style.fontSize = 10;
                                break;
                            case 1:
                                style.fontStyle = FontStyle.Bold;
                                style.fontSize = 20;
                                break;
                            case 2:
                                style.fontStyle = FontStyle.Normal;
                                style.fontSize = 10;
                                break;
                            case 4:
                            case 5:
                                style.normal.textColor = Color.blue;
                                style.fontStyle = FontStyle.BoldAndItalic;
                                style.fontSize = 20;
                                break;
                            case 8:
                                style.normal.textColor = Color.blue;
                                style.fontStyle = FontStyle.BoldAndItalic;
                                style.fontSize = 10;
                                break;
                            default:
                                style.fontStyle = FontStyle.Bold;
                                style.fontSize = 15;
                                break;
                        }
                    }
                }
            }
            // 绘制边界
            if (ShowEdge)
            {
                // 绘制横向边界
                for (int i = 0; i < xBorders.Length; i++)
                {
                    // Decodes the x-border index back to the cell on its lower-x side; the label
                    // position is moved half a cell along x onto the border.
                    int x = i % (CellXNum - 1);
                    int z = i / (CellXNum - 1);
                    for (int j = 0; j <= MaxLevel; j++)
                    {
                        if (j != ShowLevel)
                        {
                            continue;
                        }
                        // 绘制格子
                        var pos = GetNodePos(XZToNodeId(x, z), j) + new Vector3(CellX / 2, 0, 0);
                        GUIStyle style = new GUIStyle();
                        var tag = xBorders[i].GetTag(j);
                        if (tag != QuarterBorderTag.None)
                        {
                            style.normal.textColor = Color.blue;
                            style.fontStyle = FontStyle.Bold;
                            style.fontSize = 10;
                        }
                    }
                }
                // debug z
                for (int i = 0; i < zBorders.Length; i++)
                {
                    // z-border indices decode with CellXNum slots per row, and the position is
                    // moved half a cell along z.
                    int x = i % (CellXNum);
                    int z = i / (CellXNum);
                    for (int j = 0; j <= MaxLevel; j++)
                    {
                        if (j != ShowLevel)
                        {
                            continue;
                        }
                        // 绘制格子
                        var pos = GetNodePos(XZToNodeId(x, z), j) + new Vector3(0, 0, CellZ / 2);
                        GUIStyle style = new GUIStyle();
                        var tag = zBorders[i].GetTag(j);
                        if (tag != QuarterBorderTag.None)
                        {
                            style.normal.textColor = Color.blue;
                            style.fontStyle = FontStyle.Bold;
                            style.fontSize = 10;
                        }
                    }
                }
            }
        }

        #region dij

        /// <summary>
        /// Node count across all levels up to the current MaxLevel, used as initial dictionary
        /// capacity.
        /// </summary>
        int GetNodesCount()
        {
            return nodes.Length*(MaxLevel + 1);
        }

        /// <summary>
        /// Row-major packing with no range check, so an x outside 0..CellXNum-1 lands in a
        /// neighboring row.
        /// </summary>
        int XZToNodeId(int x, int z)
        {
            return z * CellXNum + x;
        }

        void NodeIdToXZ(int nodeIndex, out int x, out int z)
        {
            z = nodeIndex/CellXNum;
            x = nodeIndex%CellXNum;
        }

        #endregion

        /// <summary>
        /// Reuses a pooled context or builds a new one whose comparer is bound to its own cost
        /// dictionary, keeping these searches apart from the shared caches.
        /// </summary>
        private DijGetPathContext GetCtx()
        {
            if (ctxCaches.Count > 0)
            {
                return ctxCaches.Dequeue();
            }
            var gArr = new Dictionary<int, float>(GetNodesCount());
            var dijComparer = new DijComparer() { gArr = gArr };
            Dictionary<int, bool> closedSet = new Dictionary<int, bool>(GetNodesCount());
            PriorityQueue<int> toCheck = new PriorityQueue<int>(dijComparer);
            Dictionary<int, int> lastNode = new Dictionary<int, int>(GetNodesCount());
            return new DijGetPathContext() {closedSet = closedSet, toCheck = toCheck, lastNode = lastNode, gArr = gArr};
        }

        /// <summary>
        /// With useCache true the shared caches are cleared and reused, so earlier search state is
        /// lost; otherwise a pooled context is used, then cleared and returned to the pool.
        /// </summary>
        private NavPath GetPath(int from, Func<int, int, bool> pred, int navMask, out int targetNodeId, bool useCache = true)
        {
            // 临时使用只有一个区域的缓存
            if (useCache)
            {
                ClearCache();
                DijGetPathContext dijGetPathContext = new DijGetPathContext() {closedSet = closedSetCache, toCheck = toCheckDijCache, lastNode = lastNodeCache, gArr = gCache};
                return GetPathInner(dijGetPathContext, from, pred, navMask, out targetNodeId);
            }
            else
            {
                var ctx = GetCtx();
                var ret = GetPathInner(ctx, from, pred, navMask, out targetNodeId);
                ctx.Clear();
                ctxCaches.Enqueue(ctx);
                return ret;
            }
        }


        /// <summary>
        /// Dijkstra search from the packed id from, ending at the first popped node accepted by
        /// pred, which receives cell id and level. The start is tested first, so a matching start
        /// gives a one-point path.
        /// </summary>
        private NavPath GetPathInner(DijGetPathContext ctx, int from, Func<int, int, bool> pred, int navMask, out int targetNodeId)
        {
            // Seeds the search with cost 0 and the start as its own predecessor; that self-link is
            // what stops path reconstruction.
            ctx.toCheck.Push(from);
            ctx.gArr[from] = 0;
            ctx.lastNode[from] = from;
            int to = -1;

            while (ctx.toCheck.Count != 0)
            {
                var curNodeId = ctx.toCheck.Pop();
                
                int nodeId; int level;
                UnfoldUnionId(curNodeId, out nodeId, out level);
                if (pred(nodeId, level))
                {
                    to = curNodeId;
                    break;
                }

                // A node is marked closed only when popped; it may sit in the queue more than
                // once, since it is pushed again each time a cheaper cost is found.
                ctx.closedSet[curNodeId] = true;
                var edges = GetEdgesByUnionId(curNodeId, navMask);
                for (int i = 0; i < edges.Count; i++)
                {
                    Edge e = edges[i];
                    var toId = UnionId(e.ToNodeId, e.ToLevel);
                    // Neighbors already expanded have a final cost and are skipped.
                    if (ctx.closedSet.ContainsKey(toId))
                    {
                        continue;
                    }
                    // Tentative cost through the current node: edge weight plus the current node's
                    // settled cost.
                    float weight = e.Weight + ctx.gArr[curNodeId];
                    if (!ctx.gArr.ContainsKey(toId) || weight < ctx.gArr[toId])
                    {
                        ctx.lastNode[toId] = curNodeId;
                        ctx.gArr[toId] = weight;
                        ctx.toCheck.Push(toId);
                    }
                }
                FreeEdges(edges);
            }

            targetNodeId = to;

            NavPath path = new NavPath() {WayPoints = new List<Vector3>(4)};
            // No match leaves to at -1, which is never a key in lastNode, so an empty path
            // returns.
            if (!ctx.lastNode.ContainsKey(to))
            {
                return path;
            }
            int target = to;
            path.TotalWeight = ctx.gArr[to];
            // Walks predecessors back to the start, adding each node's center, then adds the start
            // and reverses, so waypoints run from start to target inclusive; a route via one
            // middle node gives start, middle, target.
            while (to != from)
            {
                path.WayPoints.Add(GetNodePosByUnionId(to));
                if (!ctx.lastNode.ContainsKey(to))
                {
                    Log.Error("error lastnode current={0} from={1} to={2}", to, from, target);
                    return path;
                }
                to = ctx.lastNode[to];
            }
            path.WayPoints.Add(GetNodePosByUnionId(to));
            path.WayPoints.Reverse();
            return path;
        }

        #region Edge

        /// <summary>
        /// One directed step to a cell and level with its cost; ToNodeId equals the source id for
        /// in-cell stair edges.
        /// </summary>
        public struct Edge
        {
            public int ToNodeId;
            public int ToLevel;
            public float Weight;

            public Edge(int toNodeId, int toLevel, float weight)
            {
                ToNodeId = toNodeId;
                ToLevel = toLevel;
                Weight = weight;
            }
        }

        /// <summary>
        /// Static pool of edge lists shared by all graphs; checkXArr and checkZArr are scratch
        /// arrays overwritten by each GetEdges call.
        /// </summary>
        private static readonly Queue<Neighbor> edgesCaches = new Queue<Neighbor>(128);
        private static int[] checkXArr = new int[8];
        private static int[] checkZArr = new int[8];

        /// <summary>
        /// Takes a pooled list or makes a new one.
        /// </summary>
        static Neighbor AllocEdges()
        {
            if (edgesCaches.Count > 0)
            {
                return edgesCaches.Dequeue();
            }
            return new Neighbor(20);
        }
        /// <summary>
        /// Resets Count and returns the list to the pool; the caller must not use it afterwards.
        /// </summary>
        public static void FreeEdges(Neighbor edges)
        {
            edges.Count = 0;
            edgesCaches.Enqueue(edges);
        }
        /// <summary>
        /// Builds the edge list for one cell and level: in-cell stair edges first, then the eight
        /// neighbors in order. navMask is ANDed with each target's tag, and ortho true leaves out
        /// diagonals. One call adds at most 18 edges: 2 in-cell, 3 per orthogonal neighbor and 1
        /// per diagonal.
        /// </summary>
        Neighbor GetEdges(int srcNodeId, int srcLevel, int navMask, bool ortho = false)
        {
            // 增加边
            Neighbor edges = AllocEdges();
            // 如果是楼梯 并且可以通过下楼梯 则增加一条下楼梯边
            if (srcLevel > 0 && nodes[srcNodeId].HasTag((int)Tag.DownStairs, srcLevel) && IsWalkable(srcNodeId, srcLevel - 1, navMask))
            {
                // A DownStairs tag on this cell links to the same cell one level down when that
                // level is walkable; the srcLevel > 0 test keeps level -1 out.
                edges.AddEdge(srcNodeId, srcLevel - 1, downstairsDis);
            }

            // 如果是楼梯 并且可以通过上楼梯 则增加一条上楼梯边
            if (srcLevel < MaxLevel && nodes[srcNodeId].HasTag((int)Tag.UpStairs, srcLevel) && IsWalkable(srcNodeId, srcLevel + 1, navMask))
            {
                edges.AddEdge(srcNodeId, srcLevel + 1, upstairsDis);
            }

            // 增加8个方向的边
            int x;
            int z;
            NodeIdToXZ(srcNodeId, out x, out z);
            // Neighbors run around the cell: even indices are the orthogonal cells (x-1, z), (x,
            // z+1), (x+1, z), (x, z-1), and odd indices are the diagonals between them.
            checkXArr[0] = x - 1;
            checkXArr[1] = x - 1;
            checkXArr[2] = x;
            checkXArr[3] = x + 1;
            checkXArr[4] = x + 1;
            checkXArr[5] = x + 1;
            checkXArr[6] = x;
            checkXArr[7] = x - 1;
            checkZArr[0] = z;
            checkZArr[1] = z + 1;
            checkZArr[2] = z + 1;
            checkZArr[3] = z + 1;
            checkZArr[4] = z;
            checkZArr[5] = z - 1;
            checkZArr[6] = z - 1;
            checkZArr[7] = z - 1;

            // Out-of-grid neighbors are skipped; because x and z are checked separately, no step
            // wraps into another row.
            for (int i = 0; i < checkXArr.Length; i++)
            {
                // 如果不在边界内 直接返回
                if (checkXArr[i] < 0 || checkXArr[i] >= CellXNum || checkZArr[i] < 0 || checkZArr[i] >= CellZNum)
                {
                    continue;
                }
                int xDst = checkXArr[i];
                int zDst = checkZArr[i];
                int dstNodeId = XZToNodeId(xDst, zDst);

                // 上下方向 判断边界可通过
                if (i % 2 == 0)
                {
                    // 如果同层可以通过 增加边
                    if (IsWalkableSameLevel(srcNodeId, dstNodeId, srcLevel, navMask))
                    {
                        // A same-level step needs a None border and a walkable target.
                        edges.AddEdge(dstNodeId, srcLevel, orthoDis);
                    }

                    // 如果边界是下楼梯 并且下面楼梯可通过 增加边
                    if (srcLevel > 0 && GetBorderTag(srcNodeId, srcLevel, dstNodeId) == QuarterBorderTag.DownStairs && IsWalkable(dstNodeId, srcLevel - 1, navMask))
                    {
                        // A DownStairs border leads to the neighbor one level down; the neighbor's
                        // tag on the current level is not consulted.
                        edges.AddEdge(dstNodeId, srcLevel - 1, downstairsDisAcross);
                    }

                    // 如果边界是上楼梯 并且上面楼梯可通过 增加边
                    if (srcLevel < MaxLevel && GetBorderTag(srcNodeId, srcLevel, dstNodeId) == QuarterBorderTag.UpStairs && IsWalkable(dstNodeId, srcLevel + 1, navMask))
                    {
                        edges.AddEdge(dstNodeId, srcLevel + 1, upstairsDisAcross);
                    }
                } // 斜方向
                else if (!ortho)
                {
                    // 如果目标可以通过 且无障碍物 增加边
                    int lastIdx = ((i - 1 + checkXArr.Length)%checkXArr.Length);
                    // lastIdx and nextIdx are the two orthogonal neighbors beside diagonal i,
                    // wrapping at the ends: for i 7 they are 6 (x, z-1) and 0 (x-1, z). Both lie
                    // in the grid whenever the diagonal does.
                    int nextIdx = ((i + 1 + checkXArr.Length)%checkXArr.Length);
                    int lastNodeId = XZToNodeId(checkXArr[lastIdx], checkZArr[lastIdx]);
                    int nextNodeId = XZToNodeId(checkXArr[nextIdx], checkZArr[nextIdx]);
                    // The diagonal is allowed only when both of those orthogonal steps are also
                    // open, so a path cannot cut past a blocked cell or border at the corner.
                    if (IsWalkable(dstNodeId, srcLevel, navMask) && IsWalkableSameLevel(srcNodeId, lastNodeId, srcLevel, navMask) && IsWalkableSameLevel(srcNodeId, nextNodeId, srcLevel, navMask))
                    {
                        edges.AddEdge(dstNodeId, srcLevel, xzDis);
                    }
                }
            }

            return edges;
        }

        #endregion

        #region cal near node
        /** 获取一个给定方向的邻居节点 */
        public Node GetNearNode(Node fromNode, float facing, float dist)
        {
            // Moves dist along facing from the center of fromNode and returns the cell containing
            // that point, with the level taken from its y.
            var src = GetNodePos(fromNode);
            return Vector3ToNode(Utils.GetDistPointByFacingAndDis(src, facing, dist));
        }
        #endregion

        #region Border
        /// <summary>
        /// Pairs that are not orthogonal neighbors are ignored, including the same cell and
        /// diagonals, where |dx| equals |dz|. Ids one apart across a row end differ in x by
        /// CellXNum - 1, so they are ignored too when CellXNum exceeds 2. With 5 columns, from
        /// (2,3) to (3,3) sets xBorders[4 * 3 + 2] = xBorders[14], and from (3,3) to (2,3) sets the
        /// same slot.
        /// </summary>
        public void SetBorderTag(int fromNodeId, int level, int toNodeId, QuarterBorderTag tag)
        {
            int xFrom;
            int zFrom;
            NodeIdToXZ(fromNodeId, out xFrom, out zFrom);
            int xTo;
            int zTo;
            NodeIdToXZ(toNodeId, out xTo, out zTo);
            if (Math.Abs(xFrom - xTo) > 1 || Math.Abs(zFrom - zTo) > 1 || Math.Abs(xFrom - xTo) == Math.Abs(zFrom - zTo))
            {
                return;
            }
            if (xFrom + 1 == xTo)
            {
                xBorders[(CellXNum - 1) * zFrom + xFrom].SetTag(tag, level);
            }
            else if (zFrom - 1 == zTo)
            {
                zBorders[CellXNum * zTo + xFrom].SetTag(tag, level);
            }
            else if (xFrom - 1 == xTo)
            {
                xBorders[(CellXNum - 1) * zFrom + xTo].SetTag(tag, level);
            }
            else if (zFrom + 1 == zTo)
            {
                zBorders[CellXNum * zFrom + xFrom].SetTag(tag, level);
            }
        }
        /// <summary>
        /// Uses the same slot mapping as SetBorderTag; invalid pairs read as Fence, so they never
        /// count as open.
        /// </summary>
        public QuarterBorderTag GetBorderTag(int fromNodeId, int level, int toNodeId)
        {
            int xFrom;
            int zFrom;
            NodeIdToXZ(fromNodeId, out xFrom, out zFrom);
            int xTo;
            int zTo;
            NodeIdToXZ(toNodeId, out xTo, out zTo);
            if (Math.Abs(xFrom - xTo) > 1 || Math.Abs(zFrom - zTo) > 1 || Math.Abs(xFrom - xTo) == Math.Abs(zFrom - zTo))
            {
                return QuarterBorderTag.Fence;
            }
            if (xFrom + 1 == xTo)
            {
                return xBorders[(CellXNum - 1) * zFrom + xFrom].GetTag(level);
            }
            if (zFrom - 1 == zTo)
            {
                return zBorders[CellXNum * zTo + xFrom].GetTag(level);
            }
            if (xFrom - 1 == xTo)
            {
                return xBorders[(CellXNum - 1) * zFrom + xTo].GetTag(level);
            }
            if (zFrom + 1 == zTo)
            {
                return zBorders[CellXNum * zFrom + xFrom].GetTag(level);
            }
            return QuarterBorderTag.Fence;
        }

        #endregion

        /** 是否同层可走通 */
        bool IsWalkableSameLevel(int fromNodeId, int toNodeId, int level, int navMask)
        {
            // 没有边界
            if (GetBorderTag(fromNodeId, level, toNodeId) == QuarterBorderTag.None && IsWalkable(toNodeId, level, navMask))
            {
                return true;
            }
            return false;
        }

        /** 是否可以走通 */
        bool IsWalkable(int nodeId, int level, int navMask)
        {
            // Open when the cell's tag at that level shares any bit with navMask; out-of-range ids
            // read as tag 0 and fail.
            return (GetNodeTag(nodeId, level) & navMask) != 0;
        }

        #region astar
        /** A*寻路 */
        NavPath GetPath(int from, int to, int navMask)
        {
            // A* between two packed ids over the shared caches; the heuristic is straight-line
            // distance between cell centers, including the height difference between levels.
            ClearCache();
            toCheckAstarCache.Push(from);
            gCache[from] = 0;
            hCache[from] = H(from, to);
            lastNodeCache[from] = from;

            while (toCheckAstarCache.Count != 0)
            {
                var curNodeId = toCheckAstarCache.Pop();
                // Stops as soon as the goal is popped; an unreachable goal runs until the queue
                // empties.
                if (curNodeId == to)
                {
                    break;
                }

                closedSetCache[curNodeId] = true;
                var edges = GetEdgesByUnionId(curNodeId, navMask);
                for (int i = 0; i < edges.Count; i++)
                {
                    Edge e = edges[i];
                    var toId = UnionId(e.ToNodeId, e.ToLevel);
                    if (closedSetCache.ContainsKey(toId))
                    {
                        continue;
                    }
                    float weight = e.Weight + gCache[curNodeId];
                    if (!gCache.ContainsKey(toId) || weight < gCache[toId])
                    {
                        lastNodeCache[toId] = curNodeId;
                        gCache[toId] = weight;
                        // hCache is refreshed with each cost update so astarComparer sees g plus h
                        // for this node.
                        hCache[toId] = H(toId, to);
                        toCheckAstarCache.Push(toId);
                    }
                }
                FreeEdges(edges);
            }

            NavPath path = new NavPath() {WayPoints = new List<Vector3>()};
            int target = to;
            // An unreachable goal has no predecessor entry, so an empty path with TotalWeight not
            // set returns.
            if (!lastNodeCache.ContainsKey(target))
            {
                return path;
            }
            path.TotalWeight = gCache[target];
            // Same reconstruction as in GetPathInner: goal back to start, then reversed.
            while (to != from)
            {
                path.WayPoints.Add(GetNodePosByUnionId(to));
                if (!lastNodeCache.ContainsKey(to))
                {
                    Log.Error("error lastnode current={0} from={1} to={2}", to, from, target);
                    return path;
                }
                to = lastNodeCache[to];
            }
            path.WayPoints.Add(GetNodePosByUnionId(to));
            path.WayPoints.Reverse();
            return path;
        }

        /// <summary>
        /// Clears every shared structure, both queues included, so a cached Dijkstra or A* run
        /// always starts empty.
        /// </summary>
        void ClearCache()
        {
            gCache.Clear();
            hCache.Clear();
            closedSetCache.Clear();
            toCheckDijCache.Clear();
            toCheckAstarCache.Clear();
            lastNodeCache.Clear();
        }

        /** 两个坐标点之间的距离 */
        float H(int from, int to)
        {
            return (GetNodePosByUnionId(from) - GetNodePosByUnionId(to)).magnitude;
        }
        #endregion

        #region UnionId

        Neighbor GetEdgesByUnionId(int id, int navMask, bool ortho = false)
        {
            int nodeId;
            int level;
            UnfoldUnionId(id, out nodeId, out level);
            return GetEdges(nodeId, level, navMask, ortho);
        }

        Vector3 GetNodePosByUnionId(int id)
        {
            int nodeId;
            int level;
            UnfoldUnionId(id, out nodeId, out level);
            return GetNodePos(nodeId, level);
        }

        int UnionId(Vector3 pos)
        {
            int nodeId;
            int level;
            Vector3ToNodeId(pos, out nodeId, out level);
            return UnionId(nodeId, level);
        }

        /// <summary>
        /// Packs the level into the top 8 bits and the cell id into the low 24: level 2, cell 37
        /// gives 33554469. Cell ids below 16777216 and levels 0 to 127 round-trip through
        /// UnfoldUnionId.
        /// </summary>
        static int UnionId(int nodeId, int level)
        {
            return (level << 24) | nodeId;
        }

        private static void UnfoldUnionId(int id, out int nodeId, out int level)
        {
            nodeId = id & (0xffffff);
            // The mask widens id to long before the cast back to int, and the arithmetic shift
            // then recovers the level: 33554469 gives level 2 and cell 37.
            level = (int) (id & (0xff000000)) >> 24;
        }
        #endregion

        /** dij context */
        struct DijGetPathContext
        {
            /// <summary>
            /// Per-search state; toCheck's comparer must read this same gArr, which GetCtx and the
            /// cached path both arrange.
            /// </summary>
            public Dictionary<int, bool> closedSet;
            public PriorityQueue<int> toCheck;

            public Dictionary<int, int> lastNode;
            public Dictionary<int, float> gArr;

            /// <summary>
            /// Empties the four collections but keeps them, so the context can be pooled.
            /// </summary>
            public void Clear()
            {
                closedSet.Clear();
                lastNode.Clear();
                gArr.Clear();
                toCheck.Clear();
            }
        }

        /// <summary>
        /// Per-cell record; Tags maps a level to a bitmask, and a missing level means 0.
        /// </summary>
        struct GraphNode
        {
            public int Id;

            public Dictionary<int, int> Tags;

            /** tag */
            public bool HasTag(int mask, int level)
            {
                // TryGetValue leaves tag at 0 for an untagged level, so HasTag is false there.
                int tag;
                Tags.TryGetValue(level, out tag);
                return (tag & mask) != 0;
            }

            /** 获取tag */
            public int GetTag(int level = 0)
            {
                int tag;
                Tags.TryGetValue(level, out tag);
                return tag;
            }

            /** 增加tag */
            public void AddTag(int tag, int level = 0)
            {
                // ORs new bits into an existing level, or starts the level with the given bits.
                if (Tags.ContainsKey(level))
                {
                    Tags[level] |= tag;
                }
                else
                {
                    Tags[level] = tag;
                }
            }

            /** 移除tag */
            public void RemoveTag(int tag, int level = 0)
            {
                // An untagged level is left untouched.
                if (Tags.ContainsKey(level))
                {
                    Tags[level] &= ~tag;
                }
            }
        }

        /** 横向边界 四分之一的格子 */
        struct QuarterBorder
        {
            /** 针对不同level **/
            public Dictionary<int, QuarterBorderTag> Tags;

            /// <summary>
            /// A level with no entry returns what TryGetValue stores on a miss, the enum's default
            /// value, not the initial assignment.
            /// </summary>
            public QuarterBorderTag GetTag(int level)
            {
                var tag = QuarterBorderTag.None;
                Tags.TryGetValue(level, out tag);
                return tag;
            }

            /// <summary>
            /// Overwrites the level's tag; a border holds one value, not a bitmask.
            /// </summary>
            public void SetTag(QuarterBorderTag tag, int level)
            {
                Tags[level] = tag;
            }
        }


        #region NodeComp

        /// <summary>
        /// Ordering is inverted: a lower cost compares as greater. Costs are read at comparison
        /// time, so every pushed id must already have an entry in gArr.
        /// </summary>
        class DijComparer : IComparer<int>
        {
            public Dictionary<int, float> gArr;
            public int Compare(int x, int y)
            {
                float mx = gArr[x];
                float my = gArr[y];
                if (mx < my)
                {
                    return 1;
                }
                else if (mx > my)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Same inverted ordering on g plus h, read from the owning Graph's shared caches; pushed
        /// ids need entries in both.
        /// </summary>
        class AstarComparer : IComparer<int>
        {
            public Graph graph;

            public int Compare(int x, int y)
            {
                float mx = graph.gCache[x] + graph.hCache[x];
                float my = graph.gCache[y] + graph.hCache[y];
                if (mx < my)
                {
                    return 1;
                }
                else if (mx > my)
                {
                    return -1;
                }
                return 0;
            }
        }

        #endregion

    }

    /// <summary>
    /// 图中的节点 方便访问用
    /// </summary>
    public struct Node : IEquatable<Node>
    {
        /// <summary>
        /// Cell id and level of one graph node, compared by value.
        /// </summary>
        public readonly int NodeId;
        public readonly int Level;

        public Node(int nodeId, int level)
        {
            NodeId = nodeId;
            Level = level;
        }

        public override string ToString()
        {
            return String.Format("{0}:{1}", Level, NodeId);
        }

        /// <summary>
        /// Same packing as Graph.UnionId, so equal nodes hash equally and distinct nodes hash apart
        /// while ids fit in 24 bits.
        /// </summary>
        public override int GetHashCode()
        {
            return Level << 24 | NodeId;
        }

        public bool Equals(Node other)
        {
            return NodeId == other.NodeId && Level == other.Level;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            // Exact type check, so only a boxed Node can compare equal.
            if (obj.GetType() != typeof(Node)) { return false; }

            return NodeId == ((Node)obj).NodeId && Level == ((Node)obj).Level;
        }
    }

}
