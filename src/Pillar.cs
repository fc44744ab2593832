/*
 * Shows or hides the support pieces in slots, one per side, as supported buildings beside it
 * appear or are removed. Each event turns the direction to the building into a local yaw angle,
 * and SetPillar maps that angle to a slot. OnLoaded does the same for every neighbouring node the
 * map graph reports one level above, switching on the slot that faces each one.
 */
using Assets.Script;
using UnityEngine;

public class Pillar : MonoBehaviour
{
    public Transform[] slots;

    #region 拆建事件

    /// <summary>
    /// 当依赖的建筑创建完毕之后回调
    /// </summary>
    /// <param name="building"></param>
    public void OnSupportedBuildingLoaded(Location building)
    {
        // The offset is converted into the pillar's local space, so the chosen slot follows the
        // pillar's own rotation rather than the world axes.
        var dir = transform.InverseTransformDirection((building.transform.position - transform.position).FixY(0));
        var y = dir.GetAngleY();
        SetPillar(y, true);
    }


    /// <summary>
    /// 当依赖的建筑被拆除之后回调
    /// </summary>
    /// <param name="building"></param>
    public void OnSupportedBuildingDispose(Location building)
    {
        var dir = transform.InverseTransformDirection((building.transform.position - transform.position).FixY(0));
        var y = dir.GetAngleY();
        SetPillar(y, false);
    }
	
    // 暂时只有一种情况所以干脆这样做
    public void OnLoaded()
    {
        var node = Utils.GetNode(transform.position);
        // The level above is used because the pillar's node sits one level below the structure it
        // holds up.
        var edges = GameManager.Map.Graph.GetNearNodes4SameLevel(node.NodeId,node.Level+1,1);
        foreach (var edge in edges)
        {
            var dir = transform.InverseTransformDirection((edge.ToNode().ToVector3() - transform.position).FixY(0));
            var y = dir.GetAngleY();
            SetPillar(y, true);
        }
    }
    #endregion

    void SetPillar(float angle, bool active)
    {
        // Each slot accepts its angle within 2°, written either positive or negative: slots[0]
        // near 0 or -360, [1] near 90 or -270, [2] near ±180, [3] near 270 or -90. An angle of -90
        // sets slots[3], while 45 matches no slot and changes nothing. slots needs four entries.
        if ((angle >= -2 && angle <= +2) || (angle >= -360 - 2 && angle <= -360 + 2)) slots[0].gameObject.SetActive(active);
        if ((angle >= 90 - 2 && angle <= +90 + 2) || (angle >= -270 - 2 && angle <= -270 + 2)) slots[1].gameObject.SetActive(active);
        if ((angle >= 180 - 2 && angle <= 180 + 2) || (angle >= -180 - 2 && angle <= -180 + 2)) slots[2].gameObject.SetActive(active);
        if ((angle >= 270 - 2 && angle <= +270 + 2) || (angle >= -90 - 2 && angle <= -90 + 2)) slots[3].gameObject.SetActive(active);
    }
}
