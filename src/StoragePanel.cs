/*
 * Shows a location's stored items as icon-and-count elements under storageRoot. Awake loads the
 * element prefab. Init runs from Start and after every Storage.Add; it destroys the old elements
 * and creates one element per store entry.
 */
using Assets.Script;
using UnityEngine;

public class StoragePanel : MonoBehaviour {
    public GameObject storagePrefab;
    public Transform storageRoot;
    public Location Location;
    public LocationConfig config;
    public int[] bills;

    void Awake() {
        storagePrefab = Resources.Load("UI/ItemElement") as GameObject;
    }
    void Start () {
        Init();
    }

    void Update() {
    }


    public void Init() {
        // Nothing is shown until a Location is assigned.
        if (Location == null) {
            return;
        }
        // Destroy takes effect at the end of the frame, so old and new children briefly exist
        // together.
        for (int i = 0; i < storageRoot.childCount; i++) {
            Destroy(storageRoot.GetChild(i).gameObject);
        }

        Resource store = Location.GetComponent<Storage>().Store;
        foreach (var entry in store.Resources) {
            AddQueueStorage(entry);
        }
    }

    public void AddQueueStorage(ResourceEntry entry) {
        var element = Instantiate(storagePrefab);
        element.transform.SetParent(storageRoot);

        // The icon is loaded by the item's config name under Icons. The count label is set only if
        // the prefab has a Text child.
        element.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Icons/" + ItemConfig.Get(entry.Type).Name);
        if (element.GetComponentInChildren<UnityEngine.UI.Text>())
            element.GetComponentInChildren<UnityEngine.UI.Text>().text = "x" + entry.Count;
    }
}
