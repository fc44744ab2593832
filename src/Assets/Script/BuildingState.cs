/*
 * Holds the building construction states and a navigation path made of waypoints with a total
 * weight.
 */
using System.Collections.Generic;

namespace Assets.Script
{
    public enum BuildingState
    {
        BuildComplete,
        Blueprint,
        StartBuild
    }

    public struct NavPath
    {
        public List<UnityEngine.Vector3> WayPoints;
        public float TotalWeight;
    }
}
