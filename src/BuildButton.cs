/*
 * Logs an error message each frame the mouse hovers over this object's collider.
 */
using Assets;
using Assets.Script;
using UnityEngine;

public class BuildButton : MonoBehaviour {

    void OnMouseOver()  //这个是Unity里面自带的，当鼠标滑过执行
    {
		Log.Error("BuildButton");
    }
}
