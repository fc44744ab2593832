/*
 * Collects colour pickers from the inspector array or the whole scene and sorts them by drawOrder
 * from highest to lowest. It flags each one for external drawing and draws them itself every OnGUI
 * call in that order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DrawGUIOrderColorPicker : MonoBehaviour
{
    public ColorPicker[] colorPicker;
    List<ColorPicker> mColorPickerList;
    public bool loadFromScene = true;

	// Use this for initialization
	void Start () 
    {
        if (loadFromScene)
        {
            // Replaces any inspector array with every ColorPicker found in the scene.
            colorPicker = FindObjectsOfType<ColorPicker>();
        }
        mColorPickerList = new List<ColorPicker>();
        mColorPickerList.AddRange(colorPicker);
        // An ascending sort followed by Reverse gives descending drawOrder, for example 1, 3, 2
        // becoming 3, 2, 1.
        mColorPickerList = mColorPickerList.OrderBy(item => item.drawOrder).ToList();
        mColorPickerList.Reverse();
        // Writes the sorted order back. The array is exactly long enough because the list was
        // built from it.
        mColorPickerList.CopyTo(colorPicker);
        foreach (ColorPicker cp in mColorPickerList)
        {
            cp.useExternalDrawer = true;
        }
    }
	
    void OnGUI()
    {
        foreach (ColorPicker cp in mColorPickerList)
        {
            // Later IMGUI calls draw over earlier ones, so the picker with the lowest drawOrder
            // ends up on top.
            cp._DrawGUI();
        }
    }
}
