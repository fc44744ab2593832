/*
 * Holds a location's item stock against a per-item limit and hands items in and out. Start maps
 * the location's type to a storage kind. A blueprint then has its limit built from build costs,
 * yields, bills or a shared default. A built storage box instead runs the build-complete step at
 * once. After build completion a storage box is inactive, and the first nonzero Add narrows its
 * limit to that single item type. Dispose drops every stored entry as a pile on the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Script;
using UnityEngine;
using Random = System.Random;


public class Storage : MonoBehaviour
{
    /// <summary>
    /// Per-item caps. CheckStoreLimit merges computed caps into this list, and OnBuildComplete
    /// prunes it.
    /// </summary>
    [Header("[Configuration]")] public Resource StoreLimit;

    [Header("State"), Space(20)]
    public StorageType StorageType;

    /// <summary>
    /// Current stock; Add and Remove update its entries in place.
    /// </summary>
    public Resource Store;
    /// <summary>
    /// False after build completion, until the first nonzero Add picks the item type a storage box
    /// will hold.
    /// </summary>
    public bool Activated = true;

    public StoragePanel storagePanel;
    public bool Disposed = false;

    public Location Location;


    // Use this for initialization
    private void Awake()
    {
        // Cached here so that Start, which runs after every Awake, can read the location type.
        Location = GetComponent<Location>();
    }

    void Start()
    {
        // Types not listed here (Building, Pillar, Stair, Wall) keep their serialized StorageType.
        switch (Location.LocationType)
        {
            case LocationType.Bed:
            case LocationType.Resource:
            case LocationType.Land:
                StorageType = StorageType.Building;
                break;
            case LocationType.Facility:
                StorageType = StorageType.Facility;
                break;
            case LocationType.Storage:
                StorageType = StorageType.StorageBox;
                break;
        }

        // Blueprints get their caps computed now. A built storage box skips that and goes straight
        // to the build-complete pruning.
        if (Location.IsBlueprint)
        {
            CheckStoreLimit();
        }
        else
        {
            if(StorageType==StorageType.StorageBox)
            {
                OnBuildComplete();
            }
        }
    }

    /// <summary>
    /// Shared by every Storage; it is built once on first use and reused afterwards.
    /// </summary>
    private static Dictionary<int, int> commonStorageLimit;

    private static Dictionary<int, int> GetCommonStorageLimit()
    {
        if (commonStorageLimit != null)
        {
            return commonStorageLimit;
        }

        // Every storable item gets a cap of 10.
        commonStorageLimit = ConfigBase<ItemConfig>.Configs.Where(c => c.CanStore).ToDictionary(c => c.Id, c => 10);
        return commonStorageLimit;
    }

    public void CheckStoreLimit()
    {
        // Copies the build costs into a new dictionary, so merging never writes into the config's
        // own data.
        var proposedStoreLimit = Location.Config.BuildRes != null
            ? Location.Config.BuildRes.ToDictionary(kv => kv.Key, kv => kv.Value)
            : new Dictionary<int, int>();
        switch (Location.LocationType)
        {
            case LocationType.Bed:
            case LocationType.Resource:
                var gainLimit = Location.GainRes.ToDict();
                proposedStoreLimit = Utils.Max(proposedStoreLimit, gainLimit);
                break;
            case LocationType.Land:
                break;
            case LocationType.Facility:
                // Each bill's consume and produce amounts are multiplied by 5, so a bill consuming
                // 2 of an item allows 10. All bills are then folded together with Utils.Max.
                var consumeLimit = Location.Config.Bills.Select(billId =>
                {
                    var bill = ConfigBase<BillConfig>.Get(billId);
                    return bill.Consume.Concat(bill.Produce)
                        .Select(kv => new KeyValuePair<int, int>(kv.Key, kv.Value * 5));
                }).Aggregate(new Dictionary<int, int>(), Utils.Max);
                proposedStoreLimit = Utils.Max(proposedStoreLimit, consumeLimit);
                break;
            case LocationType.Storage:
                proposedStoreLimit = Utils.Max(proposedStoreLimit, GetCommonStorageLimit());
                // Storage-type locations run OnBuildComplete when construction finishes, which
                // drops the build-material caps.
                this.Location.OnBuildComplete += OnBuildComplete;
                break;
            case LocationType.Building:
                // Plain buildings subscribe only when their storage kind is a storage box.
                if (StorageType == StorageType.StorageBox)
                {
                    this.Location.OnBuildComplete += OnBuildComplete;
                }
                break;
        }

        // Merges the result with caps already present, such as inspector values, then replaces the
        // list with the merged result.
        proposedStoreLimit = Utils.Max(StoreLimit.ToDict(), proposedStoreLimit);
        StoreLimit.Resources = proposedStoreLimit.Select(kv => new ResourceEntry {Type = kv.Key, Count = kv.Value})
            .ToList();
    }

    void OnBuildComplete()
    {
        if (Location.LocationType == LocationType.Building)
        {
            // Drops the caps for build materials, so the finished building no longer accepts them.
            StoreLimit.Resources.RemoveAll(re => Location.Config.BuildRes.Any(kv => kv.Key == re.Type));
        }
        // The wood cap is removed for every location type.
        var woodIndex = StoreLimit.Resources.FindIndex(re => re.Type == ItemConfig.Wood);
        if (woodIndex >= 0)
        {
            StoreLimit.Resources.RemoveAt(woodIndex);
        }
        // Left inactive so that the next nonzero Add locks a storage box to that item. The
        // location then waits to be fed.
        Activated = false;
        Location.State = LocationState.WaitForFeed;
    }


    public bool CanAdd(int type)
    {
        return TryAdd(type) != 0;
    }

    public bool CanRemove(int type)
    {
        return TryRemove(type) != 0;
    }

    /// <summary>
    /// <returns>还可以接受数量</returns>
    /// </summary>
    public int TryAdd(int type)
    {
        // Returns the remaining room; for example, 3 stored with a cap of 10 returns 7.
        var existCount = Store.GetCount(type);
        var limitCount = StoreLimit.GetCount(type);
        if (existCount == limitCount)
        {
            return 0;
        }

        if (existCount < limitCount)
        {
            return limitCount - existCount;
        }

        // Stock above the cap is logged and treated as full.
        Log.Error("TryAdd exist > limit exist={0} limit={1}", existCount, limitCount);
        return 0;
    }

    /// <summary>
    /// <returns>实际增加数量</returns>
    /// </summary>
    public int Add(int type, int count)
    {
        var existCount = Store.GetCount(type);
        var limitCount = StoreLimit.GetCount(type);

        // The entry is fetched or created before clamping, so it exists even when nothing fits.
        var entry = Store.TryAddAndGetEntry(type);
        if (existCount + count <= limitCount)
        {
            entry.Count = existCount + count;
            CheckActivate(type, count);
            return count;
        }

        // Overflow is clamped: with 8 stored and a cap of 10, adding 5 sets the count to 10 and
        // returns 2.
        entry.Count = limitCount;
        CheckActivate(type, limitCount - existCount);
        return limitCount - existCount;
    }

    private void CheckActivate(int type, int count)
    {
        // Refreshes the panel after every Add, including a zero-count one.
        if (storagePanel != null)
        {
            storagePanel.Init();
        }

        // Only an inactive storage box reacts, and only when something was actually added.
        if (StorageType != StorageType.StorageBox || Activated || count == 0)
        {
            return;
        }

        Activated = true;
        // Keeps only the added item's cap, so this box accepts no other type afterwards.
        var entry = StoreLimit.Resources.Find(re => re.Type == type);
        StoreLimit.Resources.Clear();
        StoreLimit.Resources.Add(entry);
    }

    /// <summary>
    /// <returns>还可以拿出数量</returns>
    /// </summary>
    public int TryRemove(int type)
    {
        // Everything stored can be taken out, so the stored count is returned.
        return Store.GetCount(type);
    }

    /// <summary>
    /// <returns>拿出的数量</returns>
    /// </summary>
    public int Remove(int type, int count)
    {
        var entry = Store.GetEntry(type);
        if (entry == null)
        {
            return 0;
        }

        // A partial take leaves the rest in place. Otherwise the entry is removed and all of it is
        // returned; for example, with 3 stored, asking for 5 returns 3.
        if (entry.Count > count)
        {
            entry.Count -= count;
            return count;
        }

        Store.RemoveEntry(type);
        return entry.Count;
    }

    public void Dispose()
    {
        Disposed = true;
        // Each stored entry becomes a pile on the map.
        foreach (var re in Store.Resources)
        {
            if (Location.LocationType == LocationType.Land)
            {
                Vector3 nodePos;
                // Land locations drop the pile at the nearest land node; if no node is found, that
                // entry is not dropped.
                if (GameManager.Map.TryGetNearNode(Tag.Land, transform.position, out nodePos, false))
                {
                    GameManager.Map.DropPile(re, nodePos);
                }
            }
            else
            {
                // Other locations drop the pile at this object's own position.
                GameManager.Map.DropPile(re, transform.position);
            }
        }
    }
}
