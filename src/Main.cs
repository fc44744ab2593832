/*
 * Drives one gameplay scene: each frame it reads the player's mouse and keyboard input, advances a
 * day/night clock, and turns clicks into commands for pirates, buildings and UI panels. Update
 * calls HandleInput first and then moves the clock. HandleInput tries its keyboard shortcuts in a
 * fixed order and stops at the first one that fires. It then ignores the mouse while the pointer
 * is over UI, and otherwise dispatches on OperationMode. In Build mode a preview Location
 * (BuildingBuilding) follows the cursor, snapped to graph nodes, and is checked against placement
 * rules before a blueprint copy is created. The panel Toggle methods, SetCursor, CancelCurrentMode
 * and the tool-button methods all share OperationMode, the preview and the cursor cache.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets;
using Assets.Script;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using UnityEngine.UI;

public class Main : MonoBehaviour {
    [Header("[Configuration]")]
    public Sprite[] CharacterTex;
    /// <summary>
    /// Inspector tuning values. No method here reads them; they are kept on this component so other
    /// scripts can reach them through GameManager.Main.
    /// </summary>
    public float OrangeRecoverValue = 40;
    public float FoodRecoverValue = 80;
    public Texture2D NormalCursor;
    public Texture2D NormalCursor2;
    public Texture2D AttackCursor;
    public Texture2D HelpCursor;
    public Texture2D BuildCursor;
    public Texture2D RepairCursor;
    public Texture2D DemolishCursor;

    public Canvas Canvas;

    /// <summary>
    /// Lengths in scaled seconds of the day and night phases. Update compares dayTimer against
    /// whichever phase is current.
    /// </summary>
    public float dayTimeLength = 12;
    public float nightTimeLength = 12;

    [Space(20)]
    [Header("Component")]
    public BillPanel FocusBillPanel;
    public CanvasManager canvasManager;

    /// <summary>
    /// Reads GameManager.Map on every access instead of caching it, so it always points at the
    /// current map.
    /// </summary>
    private Map map {
        get {
            return GameManager.Map;
        }
    }
    public EventSystem EventSystem;
    public GraphicRaycaster GraphicRaycaster;

    /// <summary>
    /// When false, HandleInput still handles Escape but ignores every other key and all mouse
    /// input.
    /// </summary>
    public bool canInput = true;

    public bool AutoSave = true;

    [Space(20)]
    [Header("State")]
    public OperationMode OperationMode;

    /// <summary>
    /// The floating preview used in Build mode. It survives CancelCurrentMode (it is only hidden),
    /// so choosing the same building again reuses it.
    /// </summary>
    public Location BuildingBuilding = null;

    public int DieCount = 0;
    public bool IsNight = false;
    /// <summary>
    /// Seconds spent in the current day or night phase. It is reset to zero at each switch, so any
    /// overshoot past the phase length is dropped.
    /// </summary>
    public float dayTimer;

    public bool Pause = false;

    public int World = 0;

    public int DayCount = 0;

    public GameObject currentCameraTarget;
    public float cameraHeight;
    public ShowLevelType ShowLevelType;

    Coroutine thunderCoroutine;

    /// <summary>
    /// Cache of the last cursor texture passed to SetCursor, used to skip repeated Cursor.SetCursor
    /// calls.
    /// </summary>
    public Texture2D CurrentCursor;

#region mono

    /// <summary>
    /// Sets up globals before other scripts' Start methods run. The config system is initialised
    /// here, and GameManager.Main is registered so that other components can reach this instance.
    /// </summary>
    private void Awake()
    {
        canvasManager = Canvas.GetComponent<CanvasManager>();
        Application.targetFrameRate = 60;
        // Forces normal speed, because a scene can be reloaded after the previous one was paused
        // with timeScale 0.
        Time.timeScale = 1;
        Assets.Script.ConfigUtils.Init();
        GameManager.Main = this;
        SetCursor(NormalCursor);
    }

    private void ResetHoverBillPanel()
    {
        GameObject panel = Instantiate(Resources.Load<GameObject>("BillPanel"));
        panel.transform.SetParent(Canvas.transform);
        panel.SetActive(false);
    }

    // Use this for initialization
    void Start () {

        // Loads every Sprite under Resources/CharacterHeadTexture, replacing whatever was assigned
        // in the inspector.
        CharacterTex = Resources.LoadAll<Sprite>(@"CharacterHeadTexture/");
    }

    public void SetAutoSave(bool autoSave)
    {
        AutoSave = autoSave;
    }

    /// <summary>
    /// Reused by CheckHitUI on every call so that each frame's UI raycast does not allocate a new
    /// list.
    /// </summary>
    private List<RaycastResult> hitList = new List<RaycastResult>();

    /// <summary>
    /// Unscaled time of the last right-button press made outside UI, read by MouseRightClick to
    /// tell a quick click from a held drag.
    /// </summary>
    private float lastMouseRightButtonDownTime;


    /// <summary>
    /// Input runs before the clock advances, and the Build-mode cursor is forced last so that it
    /// wins over any cursor HandleInput set this frame.
    /// </summary>
    void Update () {
        HandleInput();
        // deltaTime is scaled, so the clock stops while SetPause holds timeScale at 0.
        dayTimer += Time.deltaTime;

        if (IsNight == false)
        {
            // Example with both lengths at 12: after 12 s the night starts, and 12 s later the day
            // returns, DayCount goes from 0 to 1 and an autosave is attempted.
            if (dayTimer >= dayTimeLength)
            {
                IsNight = true;
                RefreshDay();
                dayTimer = 0;
            }
        }
        else
        {
            if (dayTimer >= nightTimeLength)
            {
                IsNight = false;
                RefreshDay();
                dayTimer = 0;
                ++DayCount;
                // The autosave runs only at dawn, after DayCount has been incremented, so the save
                // name carries the new day number.
                CheckAutoSave();
            }
        }


        if(OperationMode == OperationMode.Build)
        {
            SetCursor(BuildCursor);
        }
    }

    void CheckAutoSave()
    {
        if (AutoSave)
        {
            // With World 0 and DayCount 3 the save name is "AutoSave0_Day3".
            GameManager.CanvasManager.Save(string.Format("AutoSave{0}_Day{1}", World, DayCount));
        }
    }

    /// <summary>
    /// Requires a Weather component on the same GameObject; it is called with IsNight already
    /// updated so the matching Day or Night transition runs.
    /// </summary>
    public void RefreshDay()
    {
        if (IsNight)
        {
            gameObject.GetComponent<Weather>().Night();
        }
        else
        {
            gameObject.GetComponent<Weather>().Day();
        }
        
    }

    public void SetCursor(Texture2D cursor)
    {
        if (CurrentCursor != cursor)
        {
            CurrentCursor = cursor;
            // The hotspot is the texture's top-left corner.
            Cursor.SetCursor(CurrentCursor, Vector2.zero, CursorMode.Auto);
        }
    }

    /// <summary>
    /// Returns early when the state is unchanged. Pausing sets timeScale to 0, which freezes scaled
    /// timers but not unscaledTime.
    /// </summary>
    public void SetPause(bool pause)
    {
        if (pause == Pause)
        {
            return;
        }
        Pause = pause;

        if (Pause)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Counts a right-button release as a click only if it comes within 0.2 unscaled seconds of the
    /// press recorded in HandleInput. For example, a press at 5.00 s and a release at 5.15 s is a
    /// click, while a release at 5.30 s is not. Unscaled time keeps this working while paused.
    /// </summary>
    public bool MouseRightClick()
    {
        if (Input.GetMouseButtonUp(1) && Time.unscaledTime - lastMouseRightButtonDownTime < 0.2f)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raycasts the UI under the mouse. It returns true as soon as any hit object is not tagged
    /// "BlockUI"; hits that carry only that tag do not block world input.
    /// </summary>
    public bool CheckHitUI()
    {
        hitList.Clear();
        var pointerEventData = new PointerEventData(EventSystem);
        pointerEventData.pressPosition = Input.mousePosition;
        pointerEventData.position = Input.mousePosition;
        GraphicRaycaster.Raycast(pointerEventData, hitList);
        for (int i = 0; i < hitList.Count; i++)
        {
            if (!hitList[i].gameObject.tag.Equals("BlockUI"))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 處理玩家輸入
    /// </summary>
    void HandleInput()
    {
        // Escape is checked before canInput, so it works even while input is disabled, but only
        // outside any operation mode; in a mode, Escape is handled further down as a cancel. It
        // closes every open panel, and opens the system menu only if none was open.
        if (Input.GetKeyUp(KeyCode.Escape) && OperationMode == OperationMode.None)
        {
            bool closedSomething = false;
            if (canvasManager.characterPanel.gameObject.activeSelf)
            {
                canvasManager.ToggleCharacterPanel(null);

                closedSomething = true;
            }
            if (canvasManager.billPanel.gameObject.activeSelf)
            {
                canvasManager.ToggleBillPanel(null);
                closedSomething = true;
            }
            if (canvasManager.storagePanel.gameObject.activeSelf)
            {
                canvasManager.ToggleStoragePanel(null);
                closedSomething = true;
            }
            // Each build list sits two levels under its menu container. Closing an open container
            // also hides its ToolTips children and shows the top-level BuildPanel again.
            foreach (GameObject buildList in canvasManager.buildMenu_BuildList)
            {
                if (buildList.transform.parent.parent.gameObject.activeSelf)
                {
                    buildList.transform.parent.parent.gameObject.SetActive(false);
                    foreach (Transform child in buildList.transform.parent.parent.Find("ToolTips"))
                    {
                        child.gameObject.SetActive(false);
                    }
                    canvasManager.transform.Find("BuildPanel").gameObject.SetActive(true);
                    closedSomething = true;
                }
            }
            if (closedSomething == false)
            {
                canvasManager.SystemMenu_Toggle();
            }
            return;

        }

        if (canInput == false)
        {
            return;
        }

        // Space toggles pause. Every shortcut below returns right away, so at most one shortcut is
        // handled per frame, and mouse handling is skipped in that frame.
        if (Input.GetKeyUp(KeyCode.Space))
        {
            SetPause(Pause == false);
            return;
        }

        if (Input.GetKeyUp(KeyCode.F12))
        {
            GameManager.DebugMode = !GameManager.DebugMode;
            // Debug mode shows or hides each pirate's debug helper and state label and each
            // location's HP-bar state, then redraws the level view.
            foreach(var pirate in GameManager.EntityManager.AllPirates)
            {
                if(pirate.DebugHelper != null)
                {
                    pirate.DebugHelper.SetActive(GameManager.DebugMode);
                }
                
                pirate.HUDView.State.gameObject.SetActive(GameManager.DebugMode);
            }

            foreach(var location in GameManager.Map.AllLocations)
            {
                if(location.HpBar != null)
                {
                    location.HpBar.State.gameObject.SetActive(GameManager.DebugMode);
                }
            }

            map.RefreshLevel();
            return;
        }

        if(Input.GetKeyUp(KeyCode.F10))
        {
            GameManager.SwitchShowLevelType();
            map.RefreshLevel();
            return;
        }

        //儲存地圖
        if (Input.GetKeyUp(KeyCode.F5))
        {
            SaveData saveData = GameManager.GetSaveData();
            // Writes the save as indented JSON to a file named "save05", relative to the process
            // working directory.
            using (StreamWriter sw = new StreamWriter("save05"))
            {
                string data = JsonConvert.SerializeObject(saveData, Formatting.Indented);
                sw.WriteLine(data);
                sw.Close();
            }
            return;
        }

        // Ctrl+R reloads the scene. It is checked before the plain R shortcut, so holding Ctrl
        // turns R from rotate into reload.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                SceneManager.LoadScene("test2");
                return;
            }
        }

        if (Input.GetKeyUp(KeyCode.E))
        {
            map.ResetGraphForce();
            return;
        }

        // 選擇樓層
        for (KeyCode key = KeyCode.Alpha1; key <= KeyCode.Alpha9; ++key)
        {
            if (Input.GetKeyUp(key))
            {
                map.ActivateLevel(key - KeyCode.Alpha1);
                canvasManager.RefreshFloorPanel(key - KeyCode.Alpha1);
                return;
            }
        }
        // Tab steps through floors 0 to 8 and wraps around: from floor 8 it goes back to 0, and
        // from floor 3 it goes to 4.
        if (Input.GetKeyUp(KeyCode.Tab))
        {
            int floor = canvasManager.floorIndex;
            if (floor < 8)
            {
                floor += 1;
            }
            else
            {
                floor = 0;
            }
            canvasManager.RefreshFloorPanel(floor);
            map.ActivateLevel(floor);
            return;
        }

        if (Input.GetKeyUp(KeyCode.R))
        {
            // Turns the Build preview 90 degrees about Y. In Wall mode this rotation also picks
            // which neighbouring node the wall faces.
            if (OperationMode == OperationMode.Build && BuildingBuilding != null)
            {
                var angle = BuildingBuilding.transform.eulerAngles;
                BuildingBuilding.transform.eulerAngles = new Vector3(angle.x, angle.y + 90, angle.z);
            }
            return;
        }

        // All mouse handling below is skipped while the pointer is over UI, so clicks on panels do
        // not also act on the world.
        if (CheckHitUI())
        {
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            // The press time is recorded only when the press happens outside UI, so a press that
            // starts on a panel never counts as a world right-click.
            lastMouseRightButtonDownTime = Time.unscaledTime;
        }

        if (OperationMode != OperationMode.None)
        {
            // A right-click or Escape leaves any active mode. Because the function returns here,
            // the same click is not also applied to the world.
            if (MouseRightClick() || Input.GetKeyUp(KeyCode.Escape))
            {
                CancelCurrentMode();
                return;
            }
        }

        switch (OperationMode)
        {
            case OperationMode.None:
            case OperationMode.Repair:
            case OperationMode.Demolish:
                // The "Player" layer is raycast once for all three modes. The hit pirate is used
                // later for drowning rescue, the F9 throw and the character panel.
                Pirate hitPlayer = null;
                {
                    RaycastHit hit = new RaycastHit();
                    if (InputManager.GetMouseRaycastHit("Player", out hit))
                    {
                        hitPlayer = hit.transform.gameObject.GetComponent<Pirate>();
                    }
                }
                if (OperationMode == OperationMode.None)
                {
                    // The pirate currently shown in the character panel, or null. Attack orders go
                    // to this pirate; if it is null, the order goes to the nearest controllable
                    // pirate.
                    var player = canvasManager.characterPanel.player;
                    {
                        RaycastHit hit = new RaycastHit();
                        if (InputManager.GetMouseRaycastHit("Shark", out hit))
                        {
                            Shark hitShark = hit.transform.gameObject.GetComponent<Shark>();
                            // Only a shark that is biting something can be targeted. Hovering one
                            // returns early, so nothing behind it gets a hover cursor or a click.
                            if (hitShark != null && hitShark.Bitting != null)
                            {
                                SetCursor(AttackCursor);
                                if (Input.GetMouseButtonUp(0))
                                {
                                    // If a pirate is selected but cannot attack, or is already
                                    // attacking this shark, the click does nothing; the
                                    // nearest-pirate fallback applies only when no pirate is
                                    // selected.
                                    if (player != null && player.CanAttack(hitShark) && player.Attacking != hitShark)
                                    {
                                        player.ForceAttack(hitShark, hitShark.Bitting);
                                    }
                                    else if (player == null)
                                    {
                                        var nearest = GameManager.Map.FindNearestPirate(hitShark.Bitting.transform.position, p => p.CanBeUnderControl && p.Attacking != hitShark);
                                        if (nearest != null && nearest.CanAttack(hitShark))
                                        {
                                            nearest.ForceAttack(hitShark, hitShark.Bitting);
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }

                    {
                        RaycastHit hit = new RaycastHit();
                        if (InputManager.GetMouseRaycastHit("Seagull", out hit))
                        {
                            Seagull hitSeagull = hit.transform.gameObject.GetComponent<Seagull>();
                            if (hitSeagull != null && hitSeagull.Bitting != null)
                            {
                                SetCursor(AttackCursor);
                                if (Input.GetMouseButtonUp(0))
                                {
                                    // Unlike the shark case, the attack target location is the
                                    // land tile under the bitten object, found by converting its
                                    // position to a graph node.
                                    Node target = GameManager.Map.Graph.Vector3ToNode(hitSeagull.Bitting.transform.position);
                                    Location land = GameManager.Map.GetLand(target);
                                    if (player != null && player.CanAttack(hitSeagull) && player.Attacking != hitSeagull)
                                    {
                                        player.ForceAttack(hitSeagull, land);
                                    }
                                    else if (player == null)
                                    {
                                        var nearest = GameManager.Map.FindNearestPirate(hitSeagull.Bitting.transform.position, p => p.CanBeUnderControl && p.Attacking != hitSeagull);
                                        if (nearest != null && nearest.CanAttack(hitSeagull))
                                        {
                                            nearest.ForceAttack(hitSeagull, land);
                                        }
                                    }
                                }
                                return;
                            }
                        }
                    }

                    // Clicking a drowning pirate sends the first controllable pirate other than
                    // itself. Nothing is sent if any pirate is already helping it, which stops
                    // duplicate rescuers.
                    if (hitPlayer != null && hitPlayer.EntityState == EntityStateType.Drown)
                    {
                        SetCursor(AttackCursor);
                        if (Input.GetMouseButtonUp(0))
                        {
                            Pirate helper = GameManager.EntityManager.AllPirates.FirstOrDefault(p => p.CanBeUnderControl && p != hitPlayer);
                            if (helper != null && GameManager.EntityManager.AllPirates.All(p=>p.Helping != hitPlayer))
                            {
                                helper.ForceHelp(hitPlayer);
                            }
                            else
                            {
                                Log.Error("no available pirate!!!");
                            }
                        }
                        return;
                    }
                }

                RaycastHit touchHit = new RaycastHit();
                // The world position comes from the "TouchLayer" collider. If it misses, or lands
                // outside the node graph, the normal cursor is restored and the rest is skipped.
                if (!InputManager.GetMouseRaycastHit("TouchLayer", out touchHit))
                {
                    SetCursor(NormalCursor);
                    return;
                }

                if (!map.Graph.IsInGraph(touchHit.point))
                {
                    SetCursor(NormalCursor);
                    return;
                }
                Node touchNode = map.Graph.GetNearestNode(touchHit.point);

                // A direct hit on the "Building" layer takes priority. If it misses, the function
                // falls back to whatever building the map records at the touched node.
                Location building = null;
                {
                    RaycastHit hit = new RaycastHit();
                    if (InputManager.GetMouseRaycastHit("Building", out hit))
                    {
                        building = hit.transform.gameObject.GetComponent<Location>();
                    }
                }
                if (building == null)
                {
                    building = map.GetBuilding(touchNode);
                }


                var landLocation = map.GetLand(touchNode);
                var blueprintLocation = map.GetBlueprint(touchNode);

                // In these show modes, any location whose node is not on the displayed level is
                // discarded, so clicks cannot reach buildings on hidden floors.
                if (ShowLevelType == ShowLevelType.ShowCurrent || ShowLevelType == ShowLevelType.ShowLower)
                {
                    if (building != null)
                    {
                        if (building.GetNode().Level != map.Graph.ShowLevel)
                        {
                            building = null;
                        }
                    }
                    if (landLocation != null)
                    {
                        if (landLocation.GetNode().Level != map.Graph.ShowLevel)
                        {
                            landLocation = null;
                        }
                    }
                    if (blueprintLocation != null)
                    {
                        if (blueprintLocation.GetNode().Level != map.Graph.ShowLevel)
                        {
                            blueprintLocation = null;
                        }
                    }
                }

                // With F9 released over a pirate, that pirate is thrown and nothing else is
                // handled this frame.
                if (Input.GetKeyUp(KeyCode.F9) && hitPlayer != null)
                {
                    hitPlayer.Throw();
                    return;
                }

                if (Input.GetMouseButtonUp(0))
                {
                    switch (OperationMode)
                    {
                        case OperationMode.None:
                            // While F9 is held, building clicks are ignored and fall through to
                            // the character-panel branch.
                            if (building != null && !Input.GetKey(KeyCode.F9))
                            {
                                // A building with bills opens the bill panel; one without bills
                                // closes it and is activated instead, unless its config forbids
                                // activation. The storage panel opens only if the object has a
                                // Storage component and its config asks for the panel.
                                if (building.Config.Bills.Length > 0)
                                {
                                    canvasManager.ToggleBillPanel(building);
                                }
                                else
                                {
                                    canvasManager.ToggleBillPanel(null);
                                }
                                if (!building.Config.CanNotActivate && building.Config.Bills.Length == 0)
                                {
                                    building.OnActivate();
                                }
                                if (building.GetComponent<Storage>() && building.Config.ShowStoragePanel)
                                {
                                    canvasManager.ToggleStoragePanel(building);
                                }
                                else
                                {
                                    canvasManager.ToggleStoragePanel(null);
                                }
                            }
                            else
                            {
                                canvasManager.ToggleBillPanel(null);
                                canvasManager.ToggleStoragePanel(null);
                                if (hitPlayer != null)
                                {
                                    canvasManager.ToggleCharacterPanel(hitPlayer);
                                }
                                else
                                {
                                    canvasManager.ToggleCharacterPanel(null);
                                }
                            }
                            break;
                        case OperationMode.Repair:
                            if (landLocation != null)
                            {
                                landLocation.OnRepair();
                            }
                            break;
                        // Demolish prefers the building on the node and falls back to the land
                        // tile only when no building is there.
                        case OperationMode.Demolish:
                            if (building != null)
                            {
                                building.OnDemolish();
                            }
                            else if (landLocation != null)
                            {
                                landLocation.OnDemolish();
                            }
                            break;
                    }
                }
                else if (MouseRightClick())
                {
                    switch (OperationMode)
                    {
                        case OperationMode.None:
                            // In normal mode, right-clicking removes a blueprint that is still
                            // waiting for materials.
                            if (blueprintLocation != null && blueprintLocation.State == LocationState.WaitForFeed)
                            {
                                blueprintLocation.Dispose();
                            }
                            break;
                        case OperationMode.Repair:
                            break;
                        case OperationMode.Demolish:
                            break;
                    }
                }
                else
                {
                    switch (OperationMode)
                    {
                        case OperationMode.None:
                            if (building == null)
                            {
                                SetCursor(NormalCursor);
                            }
                            else
                            {
                                // The building's own interact cursor is shown only for finished
                                // buildings that have a cursor and are not pinned by anything.
                                if (building.IsBlueprint == false && building.InteractCursor != null && building.Pinning.Count == 0)
                                {
                                    SetCursor(building.InteractCursor);
                                }
                                else
                                {
                                    SetCursor(NormalCursor);
                                }
                            }
                            break;
                        case OperationMode.Repair:
                            SetCursor(RepairCursor);
                            break;
                        case OperationMode.Demolish:
                            SetCursor(DemolishCursor);
                            break;
                    }
                }
                break;
            case OperationMode.Build:
                {
                    RaycastHit hit = new RaycastHit();
                    // In Build mode every failed placement rule hides the preview and returns.
                    // Because of this, a visible preview means the current node passed all the
                    // checks.
                    if (!InputManager.GetMouseRaycastHit("TouchLayer", out hit) || !map.Graph.IsInGraph(hit.point))
                    {
                        BuildingBuilding.PreviewHide();
                        return;
                    }
                    Node hitNode = map.Graph.Vector3ToNode(hit.point);

                    Vector3 nodePos = map.Graph.GetNodePos(hitNode);
                    if (BuildingBuilding.LocationType == LocationType.Land)
                    {
                        // Land tiles cannot go where the node already has land or a blueprint.
                        if (map.HasTag(hitNode.NodeId, hitNode.Level, Tag.Land | Tag.Blueprint))
                        {
                            BuildingBuilding.PreviewHide();
                            return;
                        }
                        // On the ground floor, land must be laid on water and must be near
                        // existing land or a building, so new land grows from what already exists.
                        if (hitNode.Level == 0)
                        {
                            if (!map.HasTag(hitNode.NodeId, hitNode.Level, Tag.Water))
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                            else
                            {
                                Vector3 pos;
                                if (!map.TryGetNearNode(Tag.Land | Tag.Building, hit.point, out pos, true))
                                {
                                    BuildingBuilding.PreviewHide();
                                    return;
                                }
                            }
                        }
                        // On upper floors, the node needs support and the building below must not
                        // be taller than one level, since a taller one would fill this space.
                        if (hitNode.Level != 0)
                        {
                            if (!hitNode.HasSupport())
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                            else
                            {
                                var hitBuilding = map.GetBuilding(new Node(hitNode.NodeId, hitNode.Level - 1));
                                if (hitBuilding != null && hitBuilding.Height > 1)
                                {
                                    BuildingBuilding.PreviewHide();
                                    return;
                                }
                            }
                        }
                    }
                    else if (BuildingBuilding.LocationType == LocationType.Wall)
                    {
                        if (!map.HasTag(hitNode, Tag.Land))
                        {
                            BuildingBuilding.PreviewHide();
                            return;
                        }
                        // A wall lies between the hit node and the node one cell away in the
                        // direction of the preview's Y rotation. That edge must carry no border
                        // yet.
                        var nextNode = map.Graph.GetNearNode(hitNode, BuildingBuilding.transform.eulerAngles.y, Graph.CellX);
                        var borderTag = map.Graph.GetBorderTag(hitNode.NodeId, hitNode.Level, nextNode.NodeId);
                        if (borderTag != QuarterBorderTag.None)
                        {
                            BuildingBuilding.PreviewHide();
                            return;
                        }
                        // This rejects a wall blueprint on the neighbouring node that faces back
                        // toward this node, because it already covers the same edge from the other
                        // side.
                        var nearBlueprint = map.GetBlueprint(nextNode);
                        if (nearBlueprint != null && nearBlueprint.LocationType == LocationType.Wall)
                        {
                            var nearBlueprintNode = map.Graph.GetNearNode(nearBlueprint.GetNode(), nearBlueprint.transform.eulerAngles.y, Graph.CellX);
                            if (nearBlueprintNode.Equals(hitNode))
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                        }
                        var building1 = GameManager.Map.GetBuilding(hitNode);
                        var building2 = GameManager.Map.GetBuilding(nextNode);
                        if (building1 != null && building2 != null)
                        {
                            // A wall cannot be placed between two buildings when either one pins
                            // the other.
                            if (building1.Pinning.Contains(building2) || building2.Pinning.Contains(building1))
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                        }
                    }
                    else //Tower or AnyWhere
                    {
                        // Other types need an empty land node with no building, blueprint or down
                        // stairs. Buildings taller than one level also need the level above to
                        // have no land.
                        if (map.HasTag(hitNode, Tag.Building | Tag.Blueprint | Tag.DownStairs))
                        {
                            BuildingBuilding.PreviewHide();
                            return;
                        }
                        if (!map.HasTag(hitNode, Tag.Land))
                        {
                            BuildingBuilding.PreviewHide();
                            return;
                        }
                        if (BuildingBuilding.Height > 1)
                        {
                            //檢查上一層有沒有土地
                            if (map.HasTag(hitNode.NodeId, hitNode.Level + 1, Tag.Land))
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                        }
                        if (BuildingBuilding.Config.BetweenTwoTrees)
                        {
                            if(map.CheckBetweenTwoTrees(BuildingBuilding.transform, hitNode) == false)
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                        }
                        if(BuildingBuilding.Config.OnlyBuildOnLevel0)
                        {
                            if(hitNode.Level != 0)
                            {
                                BuildingBuilding.PreviewHide();
                                return;
                            }
                        }
                    }

                    // Placement needs the preview's GameObject to be active. The blueprint is a
                    // fresh prefab instance that takes the preview's config and rotation and snaps
                    // to the node centre. The mode stays Build, so more copies can be placed right
                    // away.
                    if (Input.GetMouseButtonUp(0) && BuildingBuilding.gameObject.activeSelf)
                    {
                        GameObject go = Resources.Load<GameObject>("Location/" + BuildingBuilding.Config.Name);
                        Location newBlueprint = GameObject.Instantiate(go).GetComponent<Location>();
                        newBlueprint.Config = BuildingBuilding.Config;
                        newBlueprint.transform.position = nodePos;
                        newBlueprint.transform.eulerAngles = BuildingBuilding.transform.eulerAngles;
                        newBlueprint.BuildingEffect = GameObject.Instantiate(Resources.Load<GameObject>("BuildingPlanEffect"));
                        newBlueprint.BuildingEffect.transform.position = newBlueprint.transform.position;
                        newBlueprint.BuildingEffect.transform.SetParent(newBlueprint.transform);
                        newBlueprint.IsBlueprint = true;

                        // New blueprints start out waiting for materials, which is the same state
                        // the right-click disposal in normal mode checks for.
                        newBlueprint.State = LocationState.WaitForFeed;

                        newBlueprint.transform.SetParent(map.Blueprints);
                        map.AddBlueprint(hitNode, newBlueprint);
                        return;
                    }
                    else if ((hit.point - nodePos).magnitude > 1)
                    {
                        Vector3 pos = hit.point - map.Graph.InitialPos;
                        Vector3 pos2 = pos + new Vector3(Graph.CellX / 2, 0, Graph.CellZ / 2);
                        int nodex = Mathf.FloorToInt(pos2.x / Graph.CellX);
                        int nodez = Mathf.FloorToInt(pos2.z / Graph.CellZ);

                        Log.Error("hitObj:{0} InitialPos:{1} hitNode:{2} hit:{3} nodeIdPos:{4} hitOffset:{5} {6} {7} {8}", hit.transform.gameObject.name, map.Graph.InitialPos, hitNode, hit.point, nodePos, pos, pos2, nodex, nodez);
                    }
                    // On a non-placing frame the preview snaps to the node centre and is shown.
                    BuildingBuilding.transform.position = nodePos;
                    BuildingBuilding.PreviewShow();
                    break;
                }
        }
    }

    private bool CheckGuiRaycastObjects()
    {
        var pointerEventData = new PointerEventData(EventSystem);
        pointerEventData.pressPosition = Input.mousePosition;
        pointerEventData.position = Input.mousePosition;
        List<RaycastResult> list = new List<RaycastResult>();
        GraphicRaycaster.Raycast(pointerEventData, list);
        return list.Count > 0;
    }

    /// <summary>
    /// 工具按鈕
    /// </summary>
    public void ClickRepairButton()
    {
        CancelCurrentMode();
        OperationMode = OperationMode.Repair;
        SetCursor(RepairCursor);
    }

    /// <summary>
    /// 工具按鈕
    /// </summary>
    public void ClickDemolishButton()
    {
        CancelCurrentMode();
        OperationMode = OperationMode.Demolish;
        SetCursor(DemolishCursor);
    }

    /// <summary>
    /// 建築按鈕
    /// </summary>
    public void ClickBuildButton(int index)
    {
        // Choosing the building that is already previewed keeps the existing preview. Choosing a
        // different one destroys the old preview at once and creates a new template, hidden until
        // the cursor finds a valid node.
        OperationMode = OperationMode.Build;
        if (BuildingBuilding != null)
        {
            if (BuildingBuilding.Config.Id != index)
            {
                GameObject.DestroyImmediate(BuildingBuilding.gameObject);
            }
            else
            {
                return;
            }
        }
        BuildingBuilding = CreateBuildingTemplate(index);
        BuildingBuilding.PreviewHide();
    }

    /// <summary>
    /// Builds a preview instance for a config id by loading the prefab at "Location/" plus the
    /// config name. It is marked as a blueprint waiting for materials and gets a child plan effect.
    /// Placement later clones the prefab again, not this object.
    /// </summary>
    public static Location CreateBuildingTemplate(int id)
    {
        LocationConfig config = ConfigBase<LocationConfig>.Get(id);

        GameObject go = Instantiate(Resources.Load<GameObject>("Location/" + config.Name));
        var building = go.GetComponent<Location>();
        building.Config = config;
        building.IsBlueprint = true;
        building.State = LocationState.WaitForFeed;
        building.BuildingEffect = GameObject.Instantiate(Resources.Load<GameObject>("BuildingPlanEffect"));
        building.BuildingEffect.transform.SetParent(building.transform);
        return building;
    }

    /// <summary>
    /// 取消建造或維護
    /// </summary>
    void CancelCurrentMode()
    {
        if (OperationMode == OperationMode.None)
        {
            return;
        }
        if (OperationMode == OperationMode.Build)
        {
            BuildingBuilding.PreviewHide();
        }
        OperationMode = OperationMode.None;
        SetCursor(NormalCursor);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void RestartGame()
    {
        // The load name is set before the scene load so the new scene can read it. timeScale is
        // reset so a paused game restarts at normal speed.
        GameManager.LoadName = "init";
        SceneManager.LoadScene("test2");
        Time.timeScale = 1;
    }
    #endregion
}
