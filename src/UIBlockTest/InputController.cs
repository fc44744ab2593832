/*
 * On each left click, casts a ray from the main camera into the scene and logs the name of the
 * object hit. This is skipped when the pointer is over a UI element tagged BlockUI. The UI check
 * uses the EventSystem and GraphicRaycaster from UIBlockTestMain, so that object's Awake must run
 * first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIBlockTest
{
    public class InputController : MonoBehaviour
    {
        void Update()
        {
            // A BlockUI element under the pointer suppresses the world raycast.
            if (CheckHitUI())
                return;

            // 假设鼠标左键按下 
            if (Input.GetMouseButtonDown(0))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo))
                {
                    Debug.Log( "[InputController] Hit gameObject:" +  hitInfo.transform.name );
                }
            }
        }

        /// <summary>
        /// Reused for every check and cleared first, so hits from an earlier frame never count.
        /// </summary>
        List<RaycastResult> hitList = new List<RaycastResult>();

        bool CheckHitUI()
        {
            hitList.Clear();

            PointerEventData pData = new PointerEventData(UIBlockTestMain.Instance.eventSystem);
            pData.pressPosition = Input.mousePosition;
            pData.position = Input.mousePosition;

            UIBlockTestMain.Instance.graphicRaycaster.Raycast(pData, hitList);

            bool hitUI = false;
            for (int i = 0; i < hitList.Count; i++)
            {
                // One tagged hit is enough; untagged UI lets the click through.
                if (hitList[i].gameObject.tag.Equals(Constants.BLOCK_TAG))
                {
                    hitUI = true;
                    break;
                }
            }

            return hitUI;
        }
    }
}
