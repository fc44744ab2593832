/*
 * Casts a ray from the main camera through the mouse position and reports the first hit on one
 * named layer, drawing a red debug line to the hit point.
 */
using UnityEngine;

namespace Assets
{
    class InputManager
    {
        /// <summary>
        /// 检查layer层上是否有mouse选中的对象，如果是则通过hit返回该对象
        /// </summary>
        public static bool GetMouseRaycastHit(string layer, out RaycastHit hit)
        {
            Ray rayToMouse = Camera.main.ScreenPointToRay(Input.mousePosition);
            var layerIndex = LayerMask.NameToLayer(layer);
            // Shifting 1 by the layer index builds a mask for that single layer, and colliders
            // farther than 1000 units along the ray are not hit.
            bool hasHit = Physics.Raycast(rayToMouse, out hit, 1000f, 1 << layerIndex);
            //Physics.Raycast()的返回值为bool，有射线经过就为True，这里是判断是否有射线经过
            if (!hasHit)
            {
                return false;
            }
            Debug.DrawLine(rayToMouse.origin, hit.point, Color.red);
            return true;
        }
    }
}
