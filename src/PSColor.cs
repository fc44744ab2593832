/*
 * Sets and reads the "_TintColor" property on this particle system's renderer material for a
 * colour picker.
 */
using UnityEngine;


public class PSColor : MonoBehaviour
{
    void OnSetColor(Color color)
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().material.SetColor("_TintColor", color);
    }

    void OnGetColor(ColorPicker picker)
    {
        picker.NotifyColor(GetComponent<ParticleSystem>().GetComponent<Renderer>().material.GetColor("_TintColor"));
    }
}
