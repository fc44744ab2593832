/*
 * Keeps an on-screen list of item counts in step with the world. Refresh sums resources from map
 * piles, loads carried by pirates and the storage of every map location into one total per type.
 * It then walks every configured item id: a positive total creates a UI entry if none exists and
 * updates it, and a zero total removes the entry. Refresh runs once at Start and then every half
 * second from a coroutine. GetResourceCount reads the totals left by the last Refresh.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using ItemConfig = Assets.Script.ItemConfig;

public class ItemManager : MonoBehaviour
{
    /// <summary>
    /// One row of the count list, keyed by item id in itemCountList, holding the instantiated UI
    /// object for that item.
    /// </summary>
    public struct ItemUIlist
    {
        public int id;
        public int amount;
        public GameObject UIObject;

        public ItemUIlist(int id, int amount, GameObject ui)
        {
            this.id = id;
            this.amount = amount;
            this.UIObject = ui;
        }
    }

    /// <summary>
    /// Maps item id to its UI row; holds only items whose last refreshed total was above zero.
    /// </summary>
    public Dictionary<int, ItemUIlist> itemCountList = new Dictionary<int, ItemUIlist>();
    /// <summary>
    /// Per-type totals rebuilt from scratch on every Refresh; types with nothing in the world are
    /// absent rather than zero.
    /// </summary>
    private readonly Dictionary<int, int> resources = new Dictionary<int, int>();
    public Transform itemCountListFather;
    public GameObject itemUIPrefab;

    private void Awake()
    {
        // Registers this instance in GameManager so other code, such as Location, can trigger a
        // Refresh.
        GameManager.ItemManager = this;
    }

    private void Start()
    {
        StartCoroutine(ForceRefreshInterval());
        Refresh();
    }

    private IEnumerator ForceRefreshInterval()
    {
        while (true)
        {
            // Polls every 0.5 seconds for as long as the component runs, so counts change even
            // when no event calls Refresh.
            yield return new WaitForSeconds(0.5f);
            Refresh();
        }
    }

    public void Refresh()
    {
        var pileResources = GameManager.Map.GetAllPiles().Select(p => p.ResourceEntry).ToList();
        var pirateResources = GameManager.EntityManager.AllPirates.Where(p => p.Carrying != null)
            .Select(p => p.Carrying.ResourceEntry).ToList();
        // Collects the resource entries in every location's storage; locations without a Storage
        // add nothing.
        var mapBuildingResources = GameManager.Map.AllLocations
            .Aggregate(new List<ResourceEntry>(), (res, location) =>
            {
                if (location.Storage != null) res.AddRange(location.Storage.Store.Resources);
                return res;
            }).ToList();

        resources.Clear();
        // Sums entries of the same type across all three sources, e.g. a pile of 3 and a carried
        // load of 2 of type 4 give resources[4] = 5.
        foreach (var resourceEntry in pileResources.Concat(pirateResources).Concat(mapBuildingResources))
            if (resources.ContainsKey(resourceEntry.Type))
                resources[resourceEntry.Type] += resourceEntry.Count;
            else
                resources[resourceEntry.Type] = resourceEntry.Count;

        var allResources = new Dictionary<int, int>();
        var allItems = ConfigBase<ItemConfig>.Configs;
        // Walks the item config list so every configured id gets a total; TryGetValue leaves count
        // at 0 for ids absent from resources.
        foreach (var item in allItems)
        {
            resources.TryGetValue(item.Id, out var count);
            allResources.Add(item.Id, count);
        }

        // A new id is added first and then refreshed, so its text and icon are set in the same
        // pass.
        foreach (var pair in allResources)
            if (pair.Value > 0)
            {
                if (itemCountList.TryGetValue(pair.Key, out var entry))
                {
                    RefreshItemUI(pair.Key, pair.Value);
                }
                else
                {
                    AddItemUI(pair.Key, pair.Value);
                    RefreshItemUI(pair.Key, pair.Value);
                }
            }
            else if (pair.Value == 0)
            {
                RemoveItemUI(pair.Key);
            }
    }

    public void AddItemUI(int id, int amount)
    {
        // The row is parented under itemCountListFather and named after its id.
        var itemUIObject = Instantiate(itemUIPrefab);
        itemUIObject.transform.SetParent(itemCountListFather);
        itemUIObject.name = id.ToString();
        itemCountList.Add(id, new ItemUIlist(id, amount, itemUIObject));
    }

    public void RemoveItemUI(int id)
    {
        itemCountList.TryGetValue(id, out var entry);
        Destroy(entry.UIObject);
        itemCountList.Remove(id);
    }

    public void RefreshItemUI(int id, int amount)
    {
        itemCountList.TryGetValue(id, out var entry);
        entry.amount = amount;
        // Writes the count into the first Text found in the row's children.
        entry.UIObject.GetComponentInChildren<Text>().text = amount.ToString();
        var itemInfo = ConfigBase<ItemConfig>.Get(id);

        var itemName = itemInfo.Name;
        // Loads the icon from Resources/Icons using the lowercased item name from the config.
        entry.UIObject.GetComponentInChildren<Image>().sprite =
            Resources.Load<Sprite>("Icons/" + itemName.ToLower());
    }

    /// <summary>
    /// Returns 0 for types missing from the totals of the last Refresh.
    /// </summary>
    public int GetResourceCount(int itemId)
    {
        var count = 0;
        resources.TryGetValue(itemId, out count);
        return count;
    }
}
