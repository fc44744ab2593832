/*
 * A pile of one resource type, drawn as a set of item objects. Update shows the first Count of
 * them, so Count against items.Length also decides IsFull. Add builds a pile from the type's item
 * config and falls back to a default prefab. A pile ends only once, either at once through Dispose
 * or by scattering its items with PilePhysics; both set Disposed first, so a later call to either
 * does nothing.
 */
using Assets.Script;
using UnityEngine;

public class Pile : MonoBehaviour
{
    public ResourceEntry ResourceEntry;

    /// <summary>
    /// 是否作消亡处理
    /// </summary>
    public bool Disposed;

    public ItemConfig Config;

    /// <summary>
    /// 占用者
    /// </summary>
    public Entity Occupier;

    public GameObject[] items;


    /// <summary>
    /// 这个资源堆是否满了
    /// </summary>
    public bool IsFull
    {
        // With 4 items and a Count of 4 or more the pile is full, and every item is then visible.
        get { return ResourceEntry.Count >= items.Length; }
    }

    public void Dispose()
    {
        if (Disposed) return;
        Disposed = true;
        DestroyImmediate(gameObject);
    }

    public static Pile Add(int type, int count)
    {
        var _config = ConfigBase<ItemConfig>.Get(type);
        // The prefab name comes from the lowercased config name, so an item named "Wood" looks for
        // Pile/Pile_wood.
        var _resourcePrefab = Resources.Load<GameObject>(string.Format("Pile/Pile_{0}",_config.Name.ToLower()));
        if (_resourcePrefab == null) _resourcePrefab = Resources.Load<GameObject>("Pile/Pile_default");
        var _pileGo = Instantiate<GameObject>(_resourcePrefab);
        var _pile = _pileGo.GetComponent<Pile>();
        _pile.Config = _config;
        _pile.ResourceEntry = new ResourceEntry { Type = type, Count = count };
        return _pile;
    }

    // Update is called once per frame
    void Update()
    {
        // With 5 items and a Count of 3, items 0–2 are shown and items 3–4 hidden; a Count above
        // the item count just shows them all.
        for (var i = 0; i < items.Length; i++)
        {
            if (i < ResourceEntry.Count)
            {
                items[i].SetActive(true);
            }
            else
            {
                items[i].SetActive(false);
            }
        }
    }

    public void PilePhysics()
    {
        if (Disposed) return;
        Disposed = true;
        //执行物理消亡的逻辑
        foreach (var item in items)
        {
            // Clearing isKinematic hands each item to physics, so the push and spin below move it.
            // The pile object is removed 3 s later, since physics gives no signal when it has
            // finished.
            item.GetComponent<Rigidbody>().isKinematic = false;

            // Random sideways push of up to 50 per axis in the item's own space, plus a random
            // spin, so the items scatter in different ways.
            var force = new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
            force *= 50f;
            item.GetComponent<Rigidbody>().AddRelativeForce(force);
            var torque = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            torque *= 50f;
            item.GetComponent<Rigidbody>().AddRelativeTorque(torque);
        }

        //啊 需要播放一个完整的动画 这个物体是根据物理系统做的动画
        //完整动画之后需要消亡
        //FU BAD 我特么怎么知道什么时候物理系统消亡了
        Destroy(gameObject, 3f);
    }
}
