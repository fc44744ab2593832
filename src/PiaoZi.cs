/*
 * Each frame, this UI element is moved to the screen point where the target's world position
 * projects through the main camera; without a target it stays put.
 */
using UnityEngine;

public class PiaoZi : MonoBehaviour
{

    public Transform target;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (target == null) return;

        var pos = Camera.main.WorldToScreenPoint(target.position);
        GetComponent<RectTransform>().position = pos;
    }
}
