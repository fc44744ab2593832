// Stand-in for the third-party colour picker component: it asks its receiver for the colour to
// show (OnGetColor), sends the receiver a picked colour (OnSetColor) and draws itself as an IMGUI
// label naming the picker and its colour. A pick is a new value set on `color`: a click inside the
// drawn label's rect picks the colour at that point (hue along x, value from 1 at its top down).
using UnityEngine;

public class ColorPicker : MonoBehaviour
{
    // The object whose colour is picked; it answers OnGetColor(picker) and OnSetColor(color).
    public GameObject receiver;

    // The colour shown. A new value is sent to the receiver in the next Update.
    public Color color;

    // Order for DrawGUIOrderColorPicker, which draws the highest first.
    public int drawOrder;

    // Set when another script calls _DrawGUI instead of this picker's own OnGUI.
    public bool useExternalDrawer;

    Color sentColor;

    void Start()
    {
        sentColor = color;
        receiver.SendMessage("OnGetColor", this);
    }

    void Update()
    {
        if (!color.Equals(sentColor))
        {
            sentColor = color;
            receiver.SendMessage("OnSetColor", color);
        }
    }

    // The receiver's answer to OnGetColor: the colour to show.
    public void NotifyColor(Color color)
    {
        this.color = color;
        sentColor = color;
    }

    void OnGUI()
    {
        if (!useExternalDrawer)
        {
            _DrawGUI();
        }
    }

    public void _DrawGUI()
    {
        var rect = new Rect(10, 10 + 30 * drawOrder, 300, 30);
        GUI.Label(rect, name + ": " + color, GUI.skin.label);
        var point = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        if (Input.GetMouseButtonDown(0) && rect.Contains(point))
            color = Color.HSVToRGB((point.x - rect.x) / rect.width, 1, 1 - (point.y - rect.y) / rect.height);
    }
}
