/*
 * Builds a pirate's look from a list of five indices into the shared prefab lists and colour
 * palette of CharacterRenderData. Awake fetches that data component from GameManager.Main, and
 * Start rolls a random list for the character's gender only when none was assigned beforehand.
 * ChangeAppearanceByData then chooses the head, hair, body and hat prefabs and instantiates each
 * under its slot. It tints the hair from the palette, picks a first name if none is set and
 * renames the GameObject to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterRender : MonoBehaviour
{
    public string name;
    public sex gender;
    public enum sex { man, woman}
    public Transform headSlot;
    public Transform bodySlot;
    public Transform hatSlot;
    public GameObject headPrefab;
    public GameObject hairPrefab;
    public GameObject bodyPrefab;
    public GameObject hatPrefab;
    public CharacterRenderData data;
    /// <summary>
    /// Index layout: [0] head, [1] hair, [2] body, [3] hat (-1 when there are no hats), [4] hair
    /// colour in HairPalatte.
    /// </summary>
    public List<int> AppearanceData;

    string[] maleNames = new string[] {
        "Jack",   "Thomas", "Joshua",  "William", "Daniel",
        "Matthew", "James", "Joseph",  "Harry",   "Samuel"
    };               

    string[] femaleNames = new string[] {
        "Emily", "Chloe",  "Megan", "Jessica", "Emma",
        "Sarah", "Elizabeth", "Sophie", "Olivia", "Lauren"
    };
    /// <summary>
    /// Done in Awake so data is already set when Start or an early ChangeAppearanceData call reads
    /// it.
    /// </summary>
    void Awake()
    {
        data = GameManager.Main.GetComponent<CharacterRenderData>();
    }
    // Use this for initialization
    void Start()
    {
        // A list assigned before Start is kept, and this branch then builds nothing. Only a
        // freshly rolled list is rendered here.
        if (AppearanceData == null || AppearanceData.Count == 0)
        {
            // The enum order makes man 0 and woman 1, matching the sex argument of
            // GenerateAppearance.
            AppearanceData = data.GenerateAppearance((int)this.gender);
            ChangeAppearanceByData();
        }
    }

    // Update is called once per frame
    void Update()
    {
            
    }
    
    public void ChangeAppearanceData(List<int> appearanceData)
    {
        // Stores the caller's list itself, so later edits to that list also change AppearanceData.
        AppearanceData = appearanceData;
        ChangeAppearanceByData();
    }
    public void ChangeAppearanceByData()
    {
        // An empty prefab list skips its lookup, and the prefab field keeps whatever it held
        // before, such as an inspector value.
        if (gender ==sex.man)
        {
            List<GameObject> manHead = data.ManHead;
            if (manHead.Count != 0)
                headPrefab = manHead[AppearanceData[0]];
            List<GameObject> manHair = data.ManHiar;
            if (manHair.Count != 0)
                hairPrefab = manHair[AppearanceData[1]];
            List<GameObject> manBody = data.ManBody;
            if (manBody.Count != 0)
                bodyPrefab = manBody[AppearanceData[2]];
            List<GameObject> hat = data.Hat;
            if (hat.Count != 0)
                hatPrefab = hat[AppearanceData[3]];

            // Only an empty name is replaced, so a name set beforehand survives a rebuild.
            if (string.IsNullOrEmpty(name))
            {
                name = maleNames[Random.Range(0, maleNames.Length)];
            }
        }
        if (gender == sex.woman)//woman 
        {
            List<GameObject> womanHead = data.WomanHead;
            if (womanHead.Count != 0)
                headPrefab = womanHead[AppearanceData[0]];
            List<GameObject> womanHair = data.WomanHair;
            if (womanHair.Count != 0)
                hairPrefab = womanHair[AppearanceData[1]];
            List<GameObject> womanBody = data.WomanBody;
            if (womanBody.Count != 0)
                bodyPrefab = womanBody[AppearanceData[2]];
            List<GameObject> hat = data.Hat;
            if (hat.Count != 0)
                hatPrefab = hat[AppearanceData[3]];

            if (string.IsNullOrEmpty(name))
            {
                name = femaleNames[Random.Range(0, femaleNames.Length)];
            }
        }


        // Each part is parented to its slot first, then zeroed locally so it sits exactly on the
        // slot's pivot.
        Transform headInstance = GameObject.Instantiate(headPrefab).transform;
        headInstance.SetParent(headSlot);
        headInstance.localPosition = Vector3.zero;
        headInstance.localEulerAngles = Vector3.zero;

        Transform hairInstance = GameObject.Instantiate(hairPrefab).transform;
        // Tinting runs over the direct children only. Each child needs a MeshRenderer in its own
        // hierarchy, and .material gives each renderer its own copy so the shared prefab material
        // keeps its colour.
        if (hairInstance.GetComponentInChildren<MeshRenderer>())
        {
            foreach (Transform item in hairInstance.transform)
            {
                item.GetComponentInChildren<MeshRenderer>().material.color = data.HairPalatte[AppearanceData[4]];
            }
        }
        hairInstance.SetParent(headSlot);
        hairInstance.localPosition = Vector3.zero;
        hairInstance.localEulerAngles = Vector3.zero;

        Transform bodyInstance = GameObject.Instantiate(bodyPrefab).transform;
        bodyInstance.SetParent(bodySlot);
        bodyInstance.localPosition = Vector3.zero;
        bodyInstance.localEulerAngles = Vector3.zero;
        // The hat is optional. With no hat prefab the hat slot stays empty.
        if (hatPrefab != null)
        {
            Transform hatInstance = GameObject.Instantiate(hatPrefab).transform;
            hatInstance.SetParent(hatSlot);
            hatInstance.localPosition = Vector3.zero;
            hatInstance.localEulerAngles = Vector3.zero;
        }

        // The scene object takes the character's first name, for example "Emma".
        this.gameObject.name = name;
    }
}
