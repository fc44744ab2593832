/*
 * Draws two small fixed-size text labels near the top-right corner of the screen.
 */
using UnityEngine;

public class DemoGUI_ColorPickerDemo : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	void OnGUI()
	{
        // A copy of the skin's label style, so changing the font size leaves the shared skin
        // untouched.
        GUIStyle defStyle = new GUIStyle(GUI.skin.label);
        defStyle.fontSize = 12;
		GUI.Label(new Rect(Screen.width - 180, 10, 180, 80), "Copyright (C) Eldenex Quabevo", defStyle);
        GUI.Label(new Rect(Screen.width - 180, 30, 180, 80), "Website http://priridex.com", defStyle);
	}
}
