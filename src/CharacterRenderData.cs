/*
 * Loads every character part prefab from the Resources "Skins" folders into per-part lists once,
 * in Awake. It also rolls random appearances as five-int index lists into those lists and into the
 * hair colour palette. CharacterRender reads the same lists back with those indices, so list order
 * must stay fixed after loading.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterRenderData : MonoBehaviour {
    
    /// <summary>
    /// These lists are filled in Awake by appending, so entries set in the inspector stay in front
    /// of the loaded prefabs.
    /// </summary>
    public List<GameObject> ManHead;
    public List<GameObject> ManBody;
    public List<GameObject> WomanHead;
    public List<GameObject> WomanHair;
    public List<GameObject> ManHiar;
    public List<GameObject> WomanBody;
    public List<GameObject> Hat;
    public List<GameObject> hand;

    /// <summary>
    /// Set in the inspector. Its length bounds the hair colour index at position [4].
    /// </summary>
    public Color[] HairPalatte;

    private void Awake()
    {
        GameObject[] manHeads = Resources.LoadAll<GameObject>("Skins/ManHead");
        foreach (var go in manHeads)
        {
            ManHead.Add(go);
        }

        GameObject[] manBodies = Resources.LoadAll<GameObject>("Skins/ManBody");
        foreach (var go in manBodies)
        {
            ManBody.Add(go);
        }

        GameObject[] womanHeads = Resources.LoadAll<GameObject>("Skins/WomanHead");
        foreach (var go in womanHeads)
        {
            WomanHead.Add(go);
        }

        GameObject[] womanHairs = Resources.LoadAll<GameObject>("Skins/WomanHair");
        foreach (var go in womanHairs)
        {
            WomanHair.Add(go);
        }

        GameObject[] manHairs = Resources.LoadAll<GameObject>("Skins/ManHair");
        foreach (var go in manHairs)
        {
            ManHiar.Add(go);
        }

        GameObject[] womanBodies = Resources.LoadAll<GameObject>("Skins/WomanBody");
        foreach (var go in womanBodies)
        {
            WomanBody.Add(go);
        }
        GameObject[] hats = Resources.LoadAll<GameObject>("Skins/Hat");
        foreach (var go in hats)
        {
            Hat.Add(go);
        }
    }

    // Update is called once per frame
    void Update()
    {
            
    }
    /// <summary>
    /// sex 0 rolls from the man lists and any other value from the woman lists. Random.Range with
    /// ints excludes the upper bound, so ManHead.Count 4 gives 0 to 3, and an empty list gives 0.
    /// </summary>
    public List<int> GenerateAppearance(int sex)
    {
        if (sex == 0)
        {
            List<int> AppearanceData = new List<int>();
            AppearanceData.Add(Random.Range(0, ManHead.Count));
            AppearanceData.Add(Random.Range(0, ManHiar.Count));
            AppearanceData.Add(Random.Range(0, ManBody.Count));
            if (Hat.Count > 0)
            {
                AppearanceData.Add(Random.Range(0, Hat.Count));
            }
            else
            {
                // -1 marks "no hat". It is never used as an index, because CharacterRender skips
                // the hat lookup when Hat is empty.
                AppearanceData.Add(-1);
            }
            AppearanceData.Add(Random.Range(0, HairPalatte.Length));
            return AppearanceData;
        }
        else
        {
            List<int> AppearanceData = new List<int>();
            AppearanceData.Add(Random.Range(0, WomanHead.Count));
            AppearanceData.Add(Random.Range(0, WomanHair.Count));
            AppearanceData.Add(Random.Range(0, WomanBody.Count));
            if (Hat.Count > 0)
            {
                AppearanceData.Add(Random.Range(0, Hat.Count));
            }
            else
            {
                AppearanceData.Add(-1);
            }
            AppearanceData.Add(Random.Range(0, HairPalatte.Length));
            return AppearanceData;
        }

    }
}
