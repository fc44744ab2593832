/*
 * Lets a colour picker set and read the background colour of this GameObject's Camera.
 */
using UnityEngine;


public class CameraBgColor : MonoBehaviour
{
    void OnSetColor(Color color)
    {
        GetComponent<Camera>().backgroundColor = color;
    }

    void OnGetColor(ColorPicker picker)
    {
        picker.NotifyColor(GetComponent<Camera>().backgroundColor);
    }
}
