/*
 * Runs one placed building or blueprint on the map grid: its state, resource intake, construction,
 * interaction and removal. Resources arrive through Feed, which stores what is still needed and
 * then checks whether building or interaction can go ahead; once a check passes, State becomes
 * WaitForPirate, and other callers then drive StartBuild/BuildComplete or
 * OnInteractStart/ProduceResource/ClearInteractState. GetNeedResourceIndeed picks the requirement
 * by mode. OnLoaded wires a finished location into trees and pillars. Dispose undoes that and
 * cascades to buildings, blueprints, piles, pinned locations and upper nodes that lose support.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets;
using Assets.Script;
using UnityEngine;

// 摆放着的建筑块
public class Location : MonoBehaviour
{
    /// <summary>
    /// GetNeedResourceIndeed uses this as the requirement only outside blueprint and repair modes,
    /// and only when the location has no StorageBox-type storage.
    /// </summary>
    [Header("[Configuration]")] public Resource ConsumeRes; // 建造需要的材料

    /// <summary>
    /// ProduceResource adds each entry to Storage and returns false at the first entry that adds
    /// nothing.
    /// </summary>
    public Resource GainRes; // 作为仓库产生的资源

    public Texture2D InteractCursor; // 互动的mouse指针
    public Sprite TaskIcon; // 工作图标
    public LocationConfig Config; // 配置信息

    [Space(20)] [Header("Component")] public GameObject BuildingEffect; // 建筑特效

    public Bar HpBar; // hp条
    public Transform HUD; // 血条（里面有hp数值显示，这个是放血条的地方）
    public Storage Storage; // 仓库

    /// <summary>
    /// Serialized backing field; writing it directly skips the HpBar label update done by the State
    /// setter.
    /// </summary>
    [Space(10)] [Header("State")] public LocationState state; // 状态

    /// <summary>
    /// While this list is non-empty, OnActivate does nothing; Dispose disposes every location in
    /// it.
    /// </summary>
    public List<Location> Pinning = new List<Location>(); // 显示正在绑定这块地皮的建筑数组
    public int Height = 1; // 高度
    public float Hp; // hp
    public bool IsBlueprint; // 是否是蓝图
    public bool Repairing; // 修理中
    public bool Demolishing; // 拆除中
    public bool Disposed; // 已被销毁
    public int CollectCount; // 石头建筑采集次数
    public Pirate InteractingPirate; // 交互者
    public bool HideModel; // 隐藏模型
    public event Action OnBuildComplete; // 建造完成事件

    public LocationState State
    {
        get => state;
        // Mirrors the state name onto the HP bar label whenever a bar exists.
        set
        {
            state = value;
            if (HpBar != null) HpBar.State.text = state.ToString();
        }
    }

    // 类型
    public LocationType LocationType => Config.Type;

    // 生命值
    public float HpMax => Config.HpMax;

    // 建造时间
    public float BuildTime => Config.BuildTime;

    // 交互时间
    public float InteractingTime => Config.InteractingTime;

    //比如木桩现在的订单是哪些 加/减 N物品
    public void AddBill(int id)
    {
        // Does nothing on locations without a BillManager component.
        var billManager = GetComponent<BillManager>();
        if (billManager == null) return;
        billManager.AddBill(id);
    }

    private void Awake()
    {
        ConfigUtils.Init();

        Storage = GetComponent<Storage>();

        // The HP bar is created under the main canvas, outside this object's hierarchy, so Dispose
        // destroys it explicitly.
        var hpBar = Instantiate(Resources.Load("HpBar")) as GameObject;
        hpBar.transform.SetParent(GameManager.Main.Canvas.transform);
        HpBar = hpBar.GetComponent<Bar>();
    }

    private void Start()
    {
        // Config must be set before Start runs; Load sets it right after Instantiate, which only
        // triggers Awake, so Start still sees it.
        Hp = HpMax;
        HpBar.StartBar(this, HUD);
        HpBar.gameObject.transform.Find("Image").gameObject.SetActive(false);
    }

    #region 建造，拆除，修补，交互

    /// <summary>
    /// 预览状态展示
    /// </summary>
    public void PreviewShow()
    {
        gameObject.SetActive(true);
        if (BuildingEffect == null) return;
        BuildingEffect.transform.position = transform.position;
        BuildingEffect.SetActive(true);
    }

    /// <summary>
    /// 预览状态隐藏
    /// </summary>
    public void PreviewHide()
    {
        gameObject.SetActive(false);
        if (BuildingEffect != null) BuildingEffect.SetActive(false);
        if (HpBar != null) HpBar.gameObject.SetActive(false);
    }

    //获取按建筑/修复/可生产原料的type分类，需要的资源
    private Dictionary<int, int> GetNeedResourceIndeed()
    {
        Dictionary<int, int> needRes = null;
        // 没有建造
        if (IsBlueprint)
        {
            // An unbuilt blueprint needs the full build cost.
            needRes = ResourceUtils.ToDict(Config.BuildRes);
        }
        // 修理中
        else if (Repairing)
        {
            // Repair cost scales with missing Hp and rounds up, e.g. HpMax 100, Hp 40 gives factor
            // 0.6, so a build cost of 7 becomes ceil(4.2) = 5.
            var factor = (HpMax - Hp) / HpMax;
            needRes = ResourceUtils.ToDict(Config.BuildRes,
                e => (int) Math.Ceiling(e.Value * factor));
        }
        else
        {
            // 生产资源的 buiding
            var store = GetComponent<Storage>();
            // A StorageBox asks for its storage limit; other locations ask for ConsumeRes.
            if (store != null && store.StorageType == StorageType.StorageBox)
                needRes = ResourceUtils.ToDict(store.StoreLimit);
            else
                needRes = ResourceUtils.ToDict(ConsumeRes);
        }

        return needRes;
    }

    //修复/建造/生产的资源
    public IEnumerable<ResourceEntry> GetNeedResource()
    {
        var need = GetNeedResourceIndeed();
        // Counts what is already covered: loads of pirates in the Feed state whose occupy is set
        // and whose Feeding target is this location, plus what is in Storage, summed per type.
        var onTheWay = GameManager.EntityManager.AllPirates.Where(p => p.EntityState == EntityStateType.Feed && p.occupy && p.Feeding == this)
            .Select(p => p.occupy.ResourceEntry).Concat(Storage.Store.Resources)
            .GroupBy(e => e.Type)
            .ToDictionary(g => g.Key, g => g.Aggregate(0, (val, e) => val + e.Count)); //正在运送和已经在库房中的资源类型和数量
        // Yields only the shortfall, e.g. need 10 wood with 4 carried and 3 stored yields 3;
        // covered types yield nothing.
        foreach (var needKv in need)
            if (!onTheWay.ContainsKey(needKv.Key))
            {
                yield return new ResourceEntry {Type = needKv.Key, Count = needKv.Value};
            }
            else
            {
                var onTheWayCount = onTheWay[needKv.Key];
                if (needKv.Value > onTheWayCount)
                    yield return new ResourceEntry {Type = needKv.Key, Count = needKv.Value - onTheWayCount};
            }
    }

    //喂食投放
    public Pile Feed(Pile pile)
    {
        var need = GetNeedResourceIndeed();
        // A pile of a type this location does not need is handed back untouched.
        if (!need.ContainsKey(pile.ResourceEntry.Type)) return pile;

        // 放入仓库
        var count = Storage.Add(pile.ResourceEntry.Type, Math.Min(need[pile.ResourceEntry.Type], pile.ResourceEntry.Count));
        // 修建
        if (IsBlueprint) CheckBuildResource();//盖东西的时候投喂资源
        // 生产地点
        else if (LocationType != LocationType.Storage && Storage.StorageType != StorageType.StorageBox) CheckInteractResource();//造工具或者收获的时候投喂资源

        //如果放进去之后还有剩余，则需要返回
        if (count == pile.ResourceEntry.Count)
        {
            pile.Dispose();
            return null;
        }

        pile.ResourceEntry.Count -= count;
        return pile;
    }

    //检查是否建造完成
    // 因为需要的变少 喂一个新的材料的时候会再检查一遍
    private void CheckBuildResource()
    {
        if (!IsBlueprint) return;
        var need = GetNeedResourceIndeed();
        // The requirement is checked for every type before anything is removed, so a shortfall
        // removes nothing.
        var enough = need.All(needKv => Storage.TryRemove(needKv.Key) >= needKv.Value);
        if (!enough) return;

        // 收集建筑材料
        foreach (var needKv in need) Storage.Remove(needKv.Key, needKv.Value);

        // 等待接取
        State = LocationState.WaitForPirate;
    }

    //泥巴小人开始建造
    public void StartBuild(Pirate unit)
    {
        State = LocationState.Interacting;
        Log.Debug($"StartBuild location={gameObject.name} Nodeid = {Utils.GetNode(this)} pirate={unit.gameObject.name}");

        // Refreshes the item list so the UI counts match right away.
        GameManager.ItemManager.Refresh();
    }

    //泥巴小人建造完成，把船蓝图变成船
    public void BuildComplete()
    {
        State = LocationState.Idle;

        // 删除建造特效
        if (BuildingEffect != null)
        {
            // BuildingEffect is nulled after destruction so the later null check in Dispose skips
            // it.
            DestroyImmediate(BuildingEffect.gameObject, true);
            BuildingEffect = null;
        }

        // node
        var node = Utils.GetNode(this);
        // 把蓝图变成建筑方块
        GameManager.Map.RemoveBlueprint(node);
        // The node moves from the blueprint set to the location set in the map.
        IsBlueprint = false;
        // 添加进地图建筑的字典里
        GameManager.Map.AddLocation(node, this);

        // Finishing ground-level land resets the map graph; walls need no extra step.
        if (LocationType == LocationType.Land && node.Level == 0)
            GameManager.Map.ResetGraph(); //修复地图
        else if (LocationType == LocationType.Wall)
        {
        } //碰撞面的话不会去检查要不要倒啥的

        // 初始化基础数据
        OnLoaded();

        // 建造完成事件
        if (OnBuildComplete != null) OnBuildComplete();
    }

    //每次读取的时候摆放地图上已经建好的建筑物或者蓝图
    // 建筑完成/场景加载的时候执行（因为Sence加载也要摆放建筑物），LocationType的分类方法和Dispose()一样
    public void OnLoaded()
    {
        var node = Utils.GetNode(this);
        // Locations with HideLand hide the model of the land on their node, and Dispose shows it
        // again.
        if (Config.HideLand) //楼梯
        {
            // 隐藏木级
            var land = GameManager.Map.GetLand(node);
            if (land != null) land.SetModelActive(false);
        }

        // Looks one CellX step in the facing direction and one in the opposite direction and pins
        // this location to a tree found on either side. The Contains check stops a duplicate entry
        // when OnLoaded runs for the blueprint and again after the build.
        if (Config.BetweenTwoTrees)
        {
            // 绑定到树上
            // 建造在树的地皮上，绑定红线 -> x方向 相对方向 2格
            var relative = GameManager.Map.Graph.GetNearNode(Utils.GetNode(this),
                transform.eulerAngles.y, Graph.CellX);
            var building = GameManager.Map.GetBuilding(relative);
            if (building != null && building.Config.Id == LocationConfig.Tree && !building.Pinning.Contains(this))
                building.Pinning.Add(this);

            // 相对方向
            relative = GameManager.Map.Graph.GetNearNode(Utils.GetNode(this),
                transform.eulerAngles.y + 180, Graph.CellX);
            building = GameManager.Map.GetBuilding(relative);
            if (building != null && building.Config.Id == LocationConfig.Tree && !building.Pinning.Contains(this))
                building.Pinning.Add(this);
        }

        // Blueprints get tree binding but no support or pillar setup.
        if (IsBlueprint) return;

        // 放在树中间
        if (Config.BetweenTwoTrees && !GameManager.Map.CheckBetweenTwoTrees(transform, Utils.GetNode(this)))
        {
            Dispose();
            return;
        }

        // 初始化基础数据
        if (node.Level > 0 && LocationType == LocationType.Land)
        {
            // 扫描上一层 所有的建筑，由上层来检查要不要被销毁
            //总结一下的话就是检查该node附近有没有底层建筑，如果有的话由底层建筑来检查有没有支柱（Pillar.cs）
            var adjacentNodes = GameManager.Map.Graph.GetNearNodes4SameLevel(node.NodeId, node.Level - 1, (int)Tag.Pillar);
            for (var i = 0; i < adjacentNodes.Length; ++i)
            {
                var building = GameManager.Map.GetBuilding(Utils.ToNode(adjacentNodes[i]));
                if (building == null) continue;
                var pillar = building.GetComponent<Pillar>();
                if (pillar == null) continue;
                pillar.OnSupportedBuildingLoaded(this);
            }
        }

        var ownPillar = GetComponent<Pillar>();
        if (ownPillar != null) ownPillar.OnLoaded();
    }

    public void SetModelActive(bool active)
    {
        var renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var render in renderers)
        {
            // Renderers on inactive objects are skipped. HideModel is set only when hiding and is
            // never cleared here.
            if (!render.gameObject.activeSelf) continue;
            render.enabled = active;
        }

        if (!active) HideModel = true;
    }

    //互动状态时，互动所需的资源是否足够
    //只是check的，具体的操作需要看别的函数
    public bool IsInteractResourceEnough()
    {
        // 蓝图
        if (IsBlueprint) return false;

        var needRes = GetNeedResourceIndeed();
        // An empty requirement counts as enough, so locations with nothing to consume can go
        // straight to WaitForPirate.
        return needRes.Count == 0 || needRes.All(needKv => Storage.TryRemove(needKv.Key) >= needKv.Value);
    }

    // 检查交互需要的资源
    public void CheckInteractResource()
    {
        if (IsInteractResourceEnough()) State = LocationState.WaitForPirate;
    }

    // 消耗互动需要的资源
    public void ConsumeInteractResource()
    {
        // 获取建筑需要的资源
        var need = GetNeedResourceIndeed();
        //将资源从仓库里拿走
        foreach (var needKv in need) Storage.Remove(needKv.Key, needKv.Value);
    }

    //开始互动
    public void OnInteractStart()
    {
        State = LocationState.Interacting;
        var animator = gameObject.GetComponentInChildren<Animator>();
        // The IsActive animator flag is set here and cleared in ClearInteractState.
        if (animator != null) animator.SetBool("IsActive", true);

        GameManager.ItemManager.Refresh();
    }

    //强制停止互动
    public void InteractStop()
    {
        // Clears this location's own state first, then makes the interacting pirate stop.
        ClearInteractState();

        // 停止互动者
        if (InteractingPirate != null) InteractingPirate.ForceStopInteract();
    }

    //清除互动状态，并做一些结束的动画和效果
    public void ClearInteractState()
    {
        // 已被销毁的情况下不再处理
        if (Disposed) return;

        State = LocationState.Idle;
        var animator = GetComponentInChildren<Animator>();
        if (animator != null) animator.SetBool("IsActive", false);
    }

    //制造资源到仓库
    public bool ProduceResource()
    {
        // Without a Storage, nothing is produced and false is returned after logging.
        if (Storage == null)
        {
            Log.Error("ProduceResource no storage name={0}", gameObject.name);
            return false;
        }

        foreach (var e in GainRes.Resources)
        {
            // 添加到仓库
            var count = Storage.Add(e.Type, e.Count);
            // 放不进去 不要创建掉落物
            if (count == 0) return false;
        }

        GameManager.ItemManager.Refresh();

        // 繁殖特殊需求
        if (Config.Id == 16 && UnityEngine.Random.Range(0f, 1f) < 0.25f && EntityGenerator.CanGenerateBaby())
            EntityGenerator.GenerateBaby(transform.position);


        return true;
    }
    #endregion
    #region 右键可能的功能（建造，拆除，修补，交互等）
    //右键点击后的操作，（建造好的收获，制作好的使用，等待绑定的继续绑定）
    public void OnActivate()
    {
        if (IsBlueprint) return;
        // Locations with pinned dependants ignore activation.
        if (Pinning.Count > 0)
        {
            return;
        }

        var billManager = GetComponent<BillManager>();
        // From Idle, a location with a BillManager starts its bill. Any other location switches to
        // WaitForFeed and checks at once, so enough stored resources send it straight to
        // WaitForPirate.
        if (State == LocationState.Idle)
        {
            // 配方制作是使用方式系统，不受限制
            if (billManager != null)
            {
                billManager.StartBill();
                return;
            }

            State = LocationState.WaitForFeed;
            CheckInteractResource();
        }
        else if (State == LocationState.Interacting && billManager == null)
        {
            // 产物方式为点击生成
            InteractStop();
        }
    }

    //右键点击后的操作，建造好的维修，可以取消维修
    public void OnRepair()
    {
        if (IsBlueprint) return;
        // 满血且不在维修中
        if (Hp > HpMax - 0.01 && !Repairing) return;
        //只有地皮才可以修
        if (LocationType != LocationType.Land) return;

        // Toggles repair: the first call starts feeding for repair, the second cancels it and
        // stops any interaction.
        if (!Repairing)
        {
            Repairing = true;
            State = LocationState.WaitForFeed;
            CheckInteractResource();
        }
        else
        {
            Repairing = false;
            InteractStop();
        }
    }

    //右键点击后的操作，建造好的拆除，可以取消拆除
    public void OnDemolish()
    {
        if (IsBlueprint) return;
        // Resource-type locations cannot be demolished.
        if (LocationType == LocationType.Resource) return;

        if (!Demolishing)
        {
            // Demolition needs no resources, so it goes straight to WaitForPirate.
            Demolishing = true;
            State = LocationState.WaitForPirate;
        }
        else
        {
            Demolishing = false;
            InteractStop();
        }
    }

    #endregion
    #region 建筑物的破碎与移除（被拆除，被泥巴小人破坏，hp归0）
    // 破碎
    public void Breakdown()
    {
        // Pirates standing on breaking land are told to leave first, and the land is disposed
        // after 0.8 seconds; other types are disposed at once.
        if (LocationType == LocationType.Land)
        {
            var units = MapQueryUtils.GetAbovePirates(this);
            foreach (var unit in units) unit.LeaveCurrentLand();

            StartCoroutine(Utils.DelayDo(() => { Dispose(); }, 0.8f));
        }
        else
        {
            Dispose();
        }
    }

    //被拆除时
    //被泥巴小人拆除时
    //hp归0时
    public void Dispose()
    {
        // 已被销毁的情况下不再处理
        if (Disposed) return;
        // Set before any cascade, so recursive calls through Pinning or same-node buildings return
        // early.
        Disposed = true;

        //处理一些摆设
        if (BuildingEffect != null) DestroyImmediate(BuildingEffect.gameObject, true);
        if (HpBar != null) DestroyImmediate(HpBar.gameObject);

        //处理核心功能，分类
        var node = Utils.GetNode(this);

        // 停止互动
        InteractStop();
        // 移除
        GameManager.Map.RemoveLocation(this);

        // Removing land also disposes the building and blueprint on the node, hands its piles to
        // physics and clears them. Pirates above drown at level 0 and fall at higher levels.
        if (LocationType == LocationType.Land)
        {
            // 拆除自己 区分蓝图 拆除建筑 拆除地基
            var building = GameManager.Map.GetBuilding(node);
            var blueprint = GameManager.Map.GetBlueprint(node);
            var piles = GameManager.Map.GetPiles(node);
            if (building != null) building.Dispose();
            if (blueprint != null) blueprint.Dispose();
            // Iterates over a copy of the pile collection.
            foreach (var pile in piles.ToList())
            {
                pile.PilePhysics();
            }

            GameManager.Map.RemovePiles(node);

            var units = MapQueryUtils.GetAbovePirates(this);
            foreach (var unit in units)
                if (node.Level == 0)
                {
                    unit.Drown(transform.position);
                }
                else
                {
                    unit.FallDown();
                }
        }
        // 移除树木/支柱/楼梯上的结点
        else if (LocationType == LocationType.Pillar || LocationType == LocationType.Stair)
        {
            // Removing a pillar or stair checks the node one level up, and disposes it if nothing
            // else supports it.
            var supportNode = new Node(node.NodeId, node.Level + 1); // 因为这里移除的话要查看二级地皮上有没有别的建筑物，也就是level+1

            // 找一找二级地皮还有没有支撑，没有的话就把二级地皮销毁
            if (!Utils.HasSupport(supportNode)) GameManager.Map.DisposeNode(supportNode);

            //上一级的地皮也要检查一下
            var nearNodePositions = GameManager.Map.Graph.GetNearNodes4SameLevel(supportNode.NodeId, supportNode.Level,
                    9).Select(e => Utils.ToVector3(Utils.ToNode(e)))
                .ToArray();

            // Each same-level neighbour of that upper node is disposed too if it has lost support.
            for (var i = 0; i < nearNodePositions.Length; ++i)
            {
                var nearNode = Utils.GetNode(nearNodePositions[i]);
                if (!Utils.HasSupport(nearNode)) GameManager.Map.DisposeNode(nearNode);
            }
        }

        // 通知下级建筑本建筑被移除
        if (node.Level > 0 && LocationType == LocationType.Land)
        {
            // 扫描上一层 所有的建筑
            var adjacentNodes = GameManager.Map.Graph.GetNearNodes4SameLevel(node.NodeId, node.Level - 1, (int)Tag.Pillar);
            for (var i = 0; i < adjacentNodes.Length; ++i)
            {
                var building = GameManager.Map.GetBuilding(Utils.ToNode(adjacentNodes[i]));
                if (building == null) continue;
                var pillar = building.GetComponent<Pillar>();
                if (pillar == null) continue;
                pillar.OnSupportedBuildingDispose(this);
            }
        }

        // 重新显示地皮
        if (Config.HideLand)
        {
            var land = GameManager.Map.GetLand(node);
            if (land != null) land.SetModelActive(true);
        }

        // 解除与树的绑定
        if (Config.BetweenTwoTrees)
        {
            // 相对方向
            var relative = GameManager.Map.Graph.GetNearNode(Utils.GetNode(this),
                transform.eulerAngles.y, Graph.CellX);
            var building = GameManager.Map.GetBuilding(relative);
            if (building != null && building.Config.Id == LocationConfig.Tree) building.Pinning.Remove(this);

            // 相对方向
            relative = GameManager.Map.Graph.GetNearNode(Utils.GetNode(this),
                transform.eulerAngles.y + 180, Graph.CellX);
            building = GameManager.Map.GetBuilding(relative);
            if (building != null && building.Config.Id == LocationConfig.Tree) building.Pinning.Remove(this);
        }

        // 拆除绑定的地基
        foreach (var location in Pinning) location.Dispose();


        // 清理仓库
        if (Storage != null) Storage.Dispose();
        // 彻底删除
        DestroyImmediate(gameObject, true);
    }
    #endregion
    #region 静态加载脚本
    /// <summary>
    /// Creates a location from its config id: the prefab is loaded from Resources/Location by
    /// config name, and Config is assigned after Instantiate, so Awake runs without it.
    /// </summary>
    public static Location Load(int templateId)
    {
        // 配置文件
        var config = ConfigBase<LocationConfig>.Get(templateId);
        // 预制体
        var prefab = Resources.Load<GameObject>("Location/" + config.Name);
        //加载预制体
        var go = Instantiate(prefab); // 预制体实例化
        // 获取脚本
        var location = go.GetComponent<Location>();

        location.Config = config;

        var store = location.GetComponent<Storage>();
        if (store != null)
        {
            // The store limit is checked only after Config is assigned.
            store.CheckStoreLimit();
        }

        return location;
    }
    #endregion
}
