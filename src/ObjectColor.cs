/*
 * Sets and reports the main colour of this GameObject's Renderer for a colour picker.
 */
using UnityEngine;

public class ObjectColor : MonoBehaviour
{
	void OnSetColor(Color color)
	{
		// The renderer's own copy of the shared material, made once, so the recolour applies to this renderer alone.
		Material newMaterial = GetComponent<Renderer>().material;
		newMaterial.color = color;
		GetComponent<Renderer>().material = newMaterial;
	}

	void OnGetColor(ColorPicker picker)
	{
		picker.NotifyColor(GetComponent<Renderer>().material.color);
	}
}
