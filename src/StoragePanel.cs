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
        if (Location == null) {
            return;
        }
        for (int i = 0; i < storageRoot.childCount; i++) {
            Destroy(storageRoot.GetChild(i).gameObject);
        }

        Resource store = Location.GetComponent<Storage>().Store;
        foreach (var item in store.Resources) {
            AddQueueStorage(item);
        }
    }

    public void AddQueueStorage(ResourceEntry m) {
        var obj = Instantiate(storagePrefab);
        obj.transform.SetParent(storageRoot);

        obj.GetComponent<UnityEngine.UI.Image>().sprite = Resources.Load<Sprite>("Icons/" + ItemConfig.Get(m.Type).Name);
        if (obj.GetComponentInChildren<UnityEngine.UI.Text>())
            obj.GetComponentInChildren<UnityEngine.UI.Text>().text = "x" + m.Count;
    }
}
