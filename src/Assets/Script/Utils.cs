using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Script
{
    public static class Utils
    {
        #region node

        public static Node GetNode(this Component component)
        {
            return GetNode(component.transform.position);
        }

        public static Node GetNode(this Vector3 pos)
        {
            return GameManager.Map.Graph.Vector3ToNode(pos);
        }

        public static Node ToNode(this Vector3 pos)
        {
            return GameManager.Map.Graph.Vector3ToNode(pos);
        }

        public static Node ToNode(this Graph.Edge edge)
        {
            return new Node(edge.ToNodeId, edge.ToLevel);
        }

        public static Vector3 ToVector3(this Node node)
        {
            return GameManager.Map.Graph.GetNodePos(node);
        }

        /// <summary>
        /// Level 0 floats; a node above it needs a pillar (or stair) on the level below, under it
        /// or beside it with no wall between.
        /// </summary>
        public static bool HasSupport(this Node node)
        {
            if (node.Level == 0)
            {
                return true;
            }
            var graph = GameManager.Map.Graph;
            int below = node.Level - 1;
            if (graph.HasTag(node.NodeId, below, (int)Tag.Pillar))
            {
                return true;
            }
            return graph.GetNearNodes4SameLevel(node.NodeId, below, (int)Tag.Pillar).Length > 0;
        }

        /// <summary>
        /// A land tile on any level above the node.
        /// </summary>
        public static bool HasShelter(this Node node)
        {
            var map = GameManager.Map;
            for (int level = node.Level + 1; level <= map.Graph.MaxLevel; level++)
            {
                if (map.GetLand(new Node(node.NodeId, level)) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The node on the other side of a wall.
        /// </summary>
        public static Node GetWallNearNode(Location wall)
        {
            return GameManager.Map.Graph.GetNearNode(wall.GetNode(), wall.transform.eulerAngles.y, Graph.CellX);
        }

        #endregion

        #region vector

        public static SerializableVector3 Serialize(this Vector3 v)
        {
            return new SerializableVector3 { X = v.x, Y = v.y, Z = v.z };
        }

        public static Vector3 Deserialize(this SerializableVector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public static Vector3 FixY(this Vector3 v, float y)
        {
            return new Vector3(v.x, y, v.z);
        }

        /// <summary>
        /// Yaw of a direction in degrees, 0 along +z and 90 along +x, in (-180, 180].
        /// </summary>
        public static float GetAngleY(this Vector3 dir)
        {
            return (float)(Math.Atan2(dir.x, dir.z) * 180.0 / Math.PI);
        }

        /// <summary>
        /// The point dis away from from, facing yaw degrees.
        /// </summary>
        public static Vector3 GetDistPointByFacingAndDis(Vector3 from, float facing, float dis)
        {
            double rad = facing * Math.PI / 180.0;
            return new Vector3(from.x + (float)(Math.Sin(rad) * dis), from.y, from.z + (float)(Math.Cos(rad) * dis));
        }

        /// <summary>
        /// Distance from a point to the segment lineStart-lineEnd.
        /// </summary>
        public static float DistancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
        {
            Vector3 line = lineEnd - lineStart;
            Vector3 toPoint = point - lineStart;
            float sqrLength = line.sqrMagnitude;
            float t = 0f;
            if (sqrLength > 0f)
            {
                t = (toPoint.x * line.x + toPoint.y * line.y + toPoint.z * line.z) / sqrLength;
                t = Math.Max(0f, Math.Min(1f, t));
            }
            return (toPoint - line * t).magnitude;
        }

        public static float XZSquaredDistance(Vector3 v)
        {
            return v.x * v.x + v.z * v.z;
        }

        #endregion

        #region item

        public static bool CanBeEat(this int type, Entity entity)
        {
            return ConfigBase<ItemConfig>.Get(type).HungerDec > 0;
        }

        public static bool CanBeDrink(this int type, Entity entity)
        {
            return ConfigBase<ItemConfig>.Get(type).ThirstyDec > 0;
        }

        /// <summary>
        /// The larger count of each item over two item/count maps.
        /// </summary>
        public static Dictionary<int, int> Max(IEnumerable<KeyValuePair<int, int>> a, IEnumerable<KeyValuePair<int, int>> b)
        {
            var max = new Dictionary<int, int>();
            foreach (var kv in a.Concat(b))
            {
                int count;
                if (!max.TryGetValue(kv.Key, out count) || kv.Value > count)
                {
                    max[kv.Key] = kv.Value;
                }
            }
            return max;
        }

        /// <summary>
        /// The smallest whole batch of a cost: every count divided by their greatest common divisor,
        /// e.g. wood 4 and rope 2 give wood 2 and rope 1.
        /// </summary>
        public static KeyValuePair<int, int>[] Base(KeyValuePair<int, int>[] cost)
        {
            int gcd = 0;
            foreach (var kv in cost)
            {
                int a = gcd;
                int b = kv.Value;
                while (b != 0)
                {
                    int r = a % b;
                    a = b;
                    b = r;
                }
                gcd = a;
            }
            if (gcd == 0)
            {
                return cost.ToArray();
            }
            return cost.Select(kv => new KeyValuePair<int, int>(kv.Key, kv.Value / gcd)).ToArray();
        }

        /// <summary>
        /// The share a part is of the whole cost, counted in items: wood 1 of wood 2 is 0.5.
        /// </summary>
        public static float RatioOf(KeyValuePair<int, int> part, KeyValuePair<int, int>[] cost)
        {
            return (float)part.Value / cost.Sum(kv => kv.Value);
        }

        #endregion

        #region coroutine

        public static IEnumerator DelayDo(Action action, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }

        public static IEnumerator DelayDeactive(this GameObject gameObject, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            gameObject.SetActive(false);
        }

        #endregion
    }
}
