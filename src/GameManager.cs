/*
 * Keeps static references to the scene's main managers and turns the live scene into a SaveData
 * snapshot and back. GetSaveData walks the children of the "Assets" scene object. It picks how to
 * read each child group by the group's exact name, skips inactive objects and builds one record
 * per object. LoadSaveData parses JSON with Newtonsoft, creates a prefab for each record and
 * parents it under the matching Map group, so a later save finds it again. Both methods use Main,
 * Map and EntityManager without null checks, so these statics must be assigned before either is
 * called.
 */
using Assets.Script;
using Newtonsoft.Json;
using UnityEngine;

public class GameManager
{
    /// <summary>
    /// Shared scene references used by both save and load; they are null until assigned elsewhere.
    /// </summary>
    public static Main Main;

    public static Map Map;

    public static RandomEvent RandomEvent;

    public static ItemManager ItemManager;

    public static CanvasManager CanvasManager;

    public static EntityManager EntityManager;

    public static RuntimeConfig RuntimeConfig;

    public static float PlayAnimTime = 1.5f;
    
    public static string Version = "Ver 0.3.7";

    /// <summary>
    /// The value "init" loads the bundled TextAsset resource named init; any other value is treated
    /// as a file path and read with File.ReadAllText.
    /// </summary>
    public static string LoadName = "init";

    public static bool DebugMode = false;

    /// <summary>
    /// Cycles ShowLevelType through four values, wrapping with modulo 4, e.g. 3 becomes (3 + 1) % 4
    /// = 0; this relies on the enum using values 0 to 3.
    /// </summary>
    public static void SwitchShowLevelType()
    {
        int next = (int)Main.ShowLevelType;
        next = (next + 1) % 4;
        Main.ShowLevelType =  (ShowLevelType)next;
    }
    
    /// <summary>
    /// Builds the snapshot group by group; a child of "Assets" whose name matches no branch is
    /// ignored, and records follow the scene's child order.
    /// </summary>
    public static SaveData GetSaveData()
    {
        var saveData = new SaveData();
        GameObject assets = GameObject.Find("Assets");
        for (int i = 0; i < assets.transform.childCount; i++)
        {
            var nGroup = assets.transform.GetChild(i).gameObject;
            
            if (nGroup.name.Equals("Buildings") ||
                    nGroup.name.Equals("Lands") ||
                    nGroup.name.Equals("Walls"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var location = nGroup.transform.GetChild(j).gameObject;
                    // Inactive children are left out of the save, and the same check appears in
                    // every group below.
                    if (!location.activeSelf)
                    {
                        continue;
                    }

                    Location nLocation = location.GetComponent<Location>();
                    // Only the Y rotation is kept as Facing, so any X or Z tilt is lost on reload;
                    // the position goes through Utils.Serialize and comes back through
                    // Utils.Deserialize on load.
                    AssetInfo assetInfo = new AssetInfo
                    {
                        TempalteId = nLocation.Config.Id,
                        Position = Utils.Serialize(nLocation.transform.position),
                        Facing = nLocation.transform.eulerAngles.y,
                    };

                    var storage = nLocation.GetComponent<Storage>();
                    if (storage != null)
                    {
                        assetInfo.Store = ResourceUtils.ToDict(storage.Store);
                        // Only a StorageBox saves its limit; other storages call CheckStoreLimit
                        // instead, and on load StoreLimit is applied only when the record carries
                        // one.
                        if (storage.StorageType == StorageType.StorageBox)
                        {
                            assetInfo.StoreLimit = ResourceUtils.ToDict(storage.StoreLimit);
                        }
                        else
                        {
                            storage.CheckStoreLimit();
                        }
                    }

                    var growable = nLocation.GetComponent<Growable>();
                    if (growable != null)
                    {
                        // Only the current stage is stored; loading sets that stage and then calls
                        // StartGrow to resume growth.
                        assetInfo.GrowInfo = new GrowInfo
                        {
                            CurrentStage = growable.CurStage
                            
                        };
                    }
                    saveData.Assets.Add(assetInfo);
                }  
            }

            else if (nGroup.name.Equals("Pirates"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var pirate = nGroup.transform.GetChild(j).gameObject;
                    if (!pirate.activeSelf)
                    {
                        continue;
                    }

                    var pirateComponent = pirate.GetComponent<Pirate>();
                    var render = pirate.GetComponent<CharacterRender>();
                    // render.name is the GameObject's own name, which loading restores from Name.
                    var pirateInfo = new PirateInfo
                    {
                        Gender = render.gender,
                        Hp = pirateComponent.Hp,
                        Status = pirateComponent.PirateStatus,
                        Attr = pirateComponent.PirateAttr,
                        Position = Utils.Serialize(pirateComponent.transform.position),
                        AppearanceData = render.AppearanceData,
                        Name = render.name
                    };

                    // Carrying is recorded only when it holds a non-empty entry; on load a stored
                    // entry is rebuilt as a new pile that the pirate picks up.
                    if (pirateComponent.Carrying != null &&
                            pirateComponent.Carrying.ResourceEntry.Count != 0)
                    {
                        pirateInfo.Carrying = pirateComponent.Carrying.ResourceEntry;
                    }
                    saveData.Pirates.Add(pirateInfo);
                }
            }

            else if (nGroup.name.Equals("Blueprints"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var blueprint = nGroup.transform.GetChild(j).gameObject;
                    if (!blueprint.activeSelf)
                    {
                        continue;
                    }

                    var locationComponent = blueprint.GetComponent<Location>(); 
                    // A blueprint already in WaitForPirate, Interacting or PirateClaimed counts as
                    // StartBuild, and any other state counts as Blueprint. On load StartBuild
                    // restores WaitForPirate and Blueprint restores WaitForFeed, so Interacting
                    // and PirateClaimed both come back as WaitForPirate.
                    var info = new AssetInfo
                    {
                        TempalteId = locationComponent.Config.Id,
                        Position = Utils.Serialize(locationComponent.transform.position),
                        Facing = locationComponent.transform.eulerAngles.y,
                        BuildingState = locationComponent.State == LocationState.WaitForPirate ||
                            locationComponent.State == LocationState.Interacting || 
                            locationComponent.State == LocationState.PirateClaimed 
                            ? BuildingState.StartBuild : BuildingState.Blueprint
                    };
                    
                    saveData.Assets.Add(info);
                } 
            }
            
            else if (nGroup.name.Equals("Piles"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var pile = nGroup.transform.GetChild(j).gameObject;
                    if (!pile.activeSelf)
                    {
                        continue;
                    }

                    var pileComponent = pile.GetComponent<Pile>();
                    // Resourece is the field name as declared on PileInfo; loading reads it both
                    // to pick the prefab and to restore the entry.
                    var pileInfo = new PileInfo
                    {
                        Resourece = pileComponent.ResourceEntry,
                        Position = Utils.Serialize(pileComponent.transform.position)
                    };
                    
                    saveData.Piles.Add(pileInfo);
                } 
            }
            else if (nGroup.name.Equals("Animals"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var animal = nGroup.transform.GetChild(j).gameObject;
                    if (!animal.activeSelf)
                    {
                        continue;
                    }

                    var entity = animal.GetComponent<Entity>();

                    // Children without an Entity component are skipped rather than saved.
                    if (entity == null)
                    {
                        continue;
                    }
                    
                    var animalInfo = new AnimalInfo
                    {
                        Position = Utils.Serialize(entity.transform.position),
                        Facing = entity.transform.eulerAngles.y,
                        Hp = entity.Hp,
                    };

                    // Only Shark and Seagull set Type; any other Entity subtype keeps Type's
                    // default, and that name is later used as the prefab name on load.
                    if (entity is Shark)
                    {
                        animalInfo.Type = AnimalType.Shark;
                    }
                    else if (entity is Seagull)
                    {
                        animalInfo.Type = AnimalType.Seagull;
                    }
                    
                    saveData.Animals.Add(animalInfo);
                } 
            }

            else if (nGroup.name.Equals("Babies"))
            {
                for (int j = 0; j < nGroup.transform.childCount; j++)
                {
                    var baby = nGroup.transform.GetChild(j).gameObject;
                    if (!baby.activeSelf)
                    {
                        continue;
                    }

                    var growUp = baby.GetComponent<GrowUp>();

                    // Only position and age are saved for a baby; children without GrowUp are
                    // skipped.
                    if (growUp == null)
                    {
                        continue;
                    }
                    
                    var babyInfo = new BabyInfo
                    {
                        Position = Utils.Serialize(baby.transform.position),
                        Age = growUp.age
                    };

                    saveData.Babies.Add(babyInfo);
                } 
            }
        }

        // World-level state is copied last, after all groups have been walked.
        saveData.IsNight = Main.IsNight;
        saveData.DayTimer = Main.dayTimer;
        saveData.World = Main.World;
        saveData.DayCount = Main.DayCount;
        return saveData;
    }
    
    /// <summary>
    /// Adds objects on top of what the scene already holds; nothing here removes existing children,
    /// so loading twice duplicates everything.
    /// </summary>
    public static void LoadSaveData()
    {
        string saveStr = string.Empty;
        if (LoadName.Equals("init"))
        {
            var saveFile = Resources.Load<TextAsset>("init");
            saveStr = saveFile.text;
        }
        else
        {
            saveStr = System.IO.File.ReadAllText(LoadName);     
        }

        // The Assets, Pirates, Piles, Animals and Babies lists are iterated without null checks,
        // so the JSON is expected to contain each of them.
        var saveData = JsonConvert.DeserializeObject<SaveData>(saveStr);
        foreach (var item in saveData.Assets)
        {
            // The template id selects the config, and the config's Name selects the prefab under
            // Resources "Location/".
            var config = ConfigBase<LocationConfig>.Get(item.TempalteId);
            var assetPrefab = Resources.Load<GameObject>("Location/" + config.Name);
            var assetGObj = GameObject.Instantiate(assetPrefab);
            var nLocation = assetGObj.GetComponent<Location>();
            nLocation.Config = config;
            nLocation.transform.position = Utils.Deserialize(item.Position);
            nLocation.transform.eulerAngles = new Vector3(0, item.Facing, 0);

            // Records saved from Buildings, Lands or Walls never set BuildingState, so they rely
            // on that field's default value to reach the BuildComplete branch.
            switch (item.BuildingState)
            {
                case BuildingState.Blueprint:
                    nLocation.State = LocationState.WaitForFeed;
                    nLocation.IsBlueprint = true;
                    break;
                case BuildingState.StartBuild:
                    nLocation.State = LocationState.WaitForPirate;
                    nLocation.IsBlueprint = true;
                    break;
                case BuildingState.BuildComplete:
                    nLocation.IsBlueprint = false;
                    break;
            }

            if (item.GrowInfo != null)
            {
                var growable = nLocation.GetComponent<Growable>();
                growable.SetCurrentStage(item.GrowInfo.CurrentStage);
                growable.StartGrow();
            }

            if (item.Store != null)
            {
                nLocation.GetComponent<Storage>().Store = ResourceUtils.ToResource(item.Store);
            }
            if (item.StoreLimit != null)
            {
                nLocation.GetComponent<Storage>().StoreLimit = ResourceUtils.ToResource(item.StoreLimit);
            }

            // Each blueprint gets a BuildingPlanEffect child and a preview display, whether or not
            // building has started.
            if (nLocation.IsBlueprint)
            {
                nLocation.BuildingEffect = (GameObject.Instantiate(Resources.Load("BuildingPlanEffect")) as GameObject);
                nLocation.BuildingEffect.transform.SetParent(nLocation.transform);
                nLocation.PreviewShow();
            }
            
            // The parent decides which group GetSaveData reads next time. Blueprints go to
            // Blueprints whatever their type, and finished locations are sorted by config Type
            // into Lands, Walls or Buildings.
            if (nLocation.IsBlueprint)
            {
                nLocation.transform.SetParent(Map.Blueprints);
            }
            else if (nLocation.Config.Type == LocationType.Land)
            {
                nLocation.transform.SetParent(Map.Lands);
            }
            else if (nLocation.Config.Type == LocationType.Wall)
            {
                nLocation.transform.SetParent(Map.Walls);
            }
            else
            {
                nLocation.transform.SetParent(Map.Buildings);
            }
        }

        foreach (var item in saveData.Pirates)
        {
            // Every pirate comes from the "Player" prefab; gender, name and optional appearance
            // data are then applied on its CharacterRender.
            var pirateGObj = GameObject.Instantiate(Resources.Load("Player")) as GameObject;
            var pirate = pirateGObj.GetComponent<Pirate>();
            pirate.transform.position = Utils.Deserialize(item.Position);
            pirate.Hp = item.Hp;
            pirate.PirateStatus = item.Status;
            pirate.PirateAttr = item.Attr;
            pirateGObj.GetComponent<CharacterRender>().gender = item.Gender;
            pirateGObj.name = item.Name;
            pirateGObj.GetComponent<CharacterRender>().name = item.Name;
            if (item.AppearanceData != null)
            {
                pirateGObj.GetComponent<CharacterRender>().ChangeAppearanceData(item.AppearanceData);
            }
            // The pirate is registered with EntityManager before it is parented and before any
            // carried pile is handed to it.
            EntityManager.Add<Pirate>(pirate);
            pirate.transform.SetParent(Map.Pirates);

            if (item.Carrying != null)
            {
                // The carried resource is rebuilt as a fresh pile of the saved type and count,
                // then passed to PickUp.
                var pile = Pile.Add(item.Carrying.Type, item.Carrying.Count);
                pirate.PickUp(pile);
            }
        }
        
        foreach (var item in saveData.Piles)
        {
            var config = ConfigBase<ItemConfig>.Get(item.Resourece.Type);
            // The prefab path is "Pile/Pile_" plus the lowercased config name, e.g. a config named
            // AbC loads "Pile/Pile_abc".
            var pileGObj = GameObject.Instantiate(Resources.Load<GameObject>($"Pile/Pile_{config.Name.ToLower()}"));
            var pile = pileGObj.GetComponent<Pile>();
            pile.transform.position = Utils.Deserialize(item.Position);
            pile.Config = config;
            pile.ResourceEntry = item.Resourece;
            pile.transform.SetParent(Map.Piles);
        }
        
        foreach (var item in saveData.Animals)
        {
            // The prefab name is the enum value's text, so Shark loads the "Shark" prefab.
            var animalGObj = GameObject.Instantiate(Resources.Load<GameObject>(string.Format("{0}", item.Type)));
            var entity = animalGObj.GetComponent<Entity>();
            entity.transform.position = Utils.Deserialize(item.Position);
            entity.transform.eulerAngles = new Vector3(0, item.Facing, 0);
            entity.Hp = item.Hp;
            entity.transform.SetParent(Map.Animals);

            // Only sharks and seagulls are registered with EntityManager; an animal of any other
            // type is placed in the scene but not registered.
            if (item.Type == AnimalType.Shark)
            {
                EntityManager.Add<Shark>(entity as Shark);
            }
            else if (item.Type == AnimalType.Seagull)
            {
                EntityManager.Add<Seagull>(entity as Seagull);
            }
        }

        
        foreach (var item in saveData.Babies)
        {
            // Babies are only instantiated, positioned and parented; they are not registered with
            // EntityManager here.
            var baby = GameObject.Instantiate(Resources.Load<GameObject>("baby"));
            var growUp = baby.GetComponent<GrowUp>();
            growUp.transform.position = Utils.Deserialize(item.Position);
            growUp.age = item.Age;
            growUp.transform.SetParent(Map.Babies);
        }

        Main.IsNight = saveData.IsNight;
        Main.dayTimer = saveData.DayTimer;
        // RefreshDay runs once IsNight and dayTimer are restored, but before World and DayCount
        // are set.
        Main.RefreshDay();
        Main.World = saveData.World;
        Main.DayCount = saveData.DayCount;

        // A World of 0 is treated as unset and replaced with a random int; Range with int bounds
        // excludes int.MaxValue.
        if (Main.World == 0)
        {
            Main.World = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        }
    }
}
