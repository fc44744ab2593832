/*
 * Holds the icon and count text that EntityHUD.PlayLack fills in on each shortage popup.
 */
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

public class LackResource : MonoBehaviour
{
    public Image Resource;
    public Text Count;
}
