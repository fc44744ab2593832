// The game scene "test2": the main object, the UI canvas, the map with its groups, the entity
// manager and generator, the sun, the sea and the camera rig, in the order their Starts need
// (the map loads the save in its Start, so the camera rig and the item counters come after it).
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    public static partial class Scenes
    {
        public static void BuildGame()
        {
            // Main object: game state, day and night, the settlers' looks, the cursors.
            var mainObject = new GameObject("Main");
            var main = mainObject.AddComponent<Main>();
            var weather = mainObject.AddComponent<Weather>();
            var renderData = mainObject.AddComponent<CharacterRenderData>();
            mainObject.AddComponent<CursorManager>();
            main.NormalCursor = Resources.Load<Texture2D>("Cursors/Normal");
            main.NormalCursor2 = Resources.Load<Texture2D>("Cursors/Normal2");
            main.AttackCursor = Resources.Load<Texture2D>("Cursors/Attack");
            main.HelpCursor = Resources.Load<Texture2D>("Cursors/Help");
            main.BuildCursor = Resources.Load<Texture2D>("Cursors/Build");
            main.RepairCursor = Resources.Load<Texture2D>("Cursors/Repair");
            main.DemolishCursor = Resources.Load<Texture2D>("Cursors/Demolish");
            renderData.HairPalatte = new[]
            {
                new Color(0.1f, 0.07f, 0.05f),
                new Color(0.45f, 0.28f, 0.12f),
                new Color(0.9f, 0.78f, 0.45f),
                new Color(0.7f, 0.25f, 0.1f),
            };

            // The world: the groups the save code walks, and the map over them.
            var assets = new GameObject("Assets").transform;
            var map = Node("Map", assets).AddComponent<Map>();
            map.Buildings = Node("Buildings", assets).transform;
            map.Lands = Node("Lands", assets).transform;
            map.Walls = Node("Walls", assets).transform;
            map.Blueprints = Node("Blueprints", assets).transform;
            map.Piles = Node("Piles", assets).transform;
            map.Pirates = Node("Pirates", assets).transform;
            map.Babies = Node("Babies", assets).transform;
            map.Animals = Node("Animals", assets).transform;
            map.TouchLayerRoot = new GameObject("TouchLayers").transform;
            // The ground floor's touch layer is part of the scene; Map.ActivateLevel adds the others.
            var touchLayer = Object.Instantiate(Resources.Load<GameObject>("TouchLayer"));
            touchLayer.transform.position = new Vector3(0, 4.1f + 0.12f, 0);
            touchLayer.transform.SetParent(map.TouchLayerRoot);
            map.TouchLayers.Add(touchLayer.transform);

            new GameObject("EntityManager").AddComponent<EntityManager>();
            new GameObject("EntityGenerator").AddComponent<EntityGenerator>();
            new GameObject("DebugShow").AddComponent<DebugShow>();

            var sun = new GameObject("Sun");
            sun.transform.eulerAngles = new Vector3(50, -30, 0);
            var light = sun.AddComponent<Light>();
            light.intensity = 1;
            weather.Sun = light;

            var sea = new GameObject("Sea");
            var simplify = sea.AddComponent<SimplifyGraphics>();
            simplify.SeaHigh = new GameObject("SeaHigh", typeof(MeshRenderer));
            simplify.SeaLow = new GameObject("SeaLow", typeof(MeshRenderer));
            simplify.SeaLow.SetActive(false);

            // Camera rig: the rig pans and turns, its child zooms along its own forward.
            var rig = new GameObject("CameraRig");
            rig.transform.position = new Vector3(0, 4.1f, 0);
            var cameraController = rig.AddComponent<CameraController>();
            var cameraObject = Node("Camera", rig.transform, new Vector3(0, 20, -12));
            cameraObject.transform.localEulerAngles = new Vector3(60, 0, 0);
            cameraObject.tag = "MainCamera";
            cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioSource>();
            cameraObject.AddComponent<Mute>();

            var eventSystem = MakeEventSystem();

            // The UI.
            var canvas = MakeCanvas("Canvas");
            var ui = canvas.transform;
            var canvasManager = canvas.gameObject.AddComponent<CanvasManager>();
            main.Canvas = canvas;
            main.EventSystem = eventSystem;
            main.GraphicRaycaster = canvas.GetComponent<GraphicRaycaster>();

            // Item counters along the top: one entry per item in store, named by item id.
            var items = Rect("Items", ui, 960, 1050, 1000, 40);
            var itemManager = items.AddComponent<ItemManager>();
            itemManager.itemCountListFather = items.transform;
            itemManager.itemUIPrefab = Resources.Load<GameObject>("UI/ItemCountElement");

            // Floor panel on the right: floors 1 to 9, the shown one marked red.
            var floors = Rect("Floors", ui, 1880, 540, 60, 560);
            for (int i = 0; i < 9; i++)
            {
                var floor = Panel((i + 1).ToString(), floors.transform, 1880, 300 + i * 60, 50, 50);
                Label("Text", floor.transform, 1880, 300 + i * 60, 50, 50, (i + 1).ToString());
            }
            canvasManager.floorPanel = floors;

            // Build panel: a button per category opens that category's list in place of the panel.
            var buildPanel = Panel("BuildPanel", ui, 960, 40, 600, 60);
            string[] categories = { "Resource", "Craft", "Structure", "Furniture" };
            canvasManager.buildMenu_BuildList = new GameObject[categories.Length];
            for (int i = 0; i < categories.Length; i++)
            {
                var scrollView = Panel(categories[i], ui, 960, 150, 800, 200);
                scrollView.AddComponent<ScrollRect>();
                var viewport = Rect("Viewport", scrollView.transform, 960, 150, 800, 200);
                var list = Rect("List", viewport.transform, 960, 150, 800, 200);
                Rect("ToolTips", scrollView.transform, 960, 300, 800, 100);
                scrollView.SetActive(false);
                canvasManager.buildMenu_BuildList[i] = list;
                MakeButton(categories[i], buildPanel.transform, 780 + i * 120, 40, 110, 50, categories[i], () =>
                {
                    canvasManager.InActiveUI(buildPanel);
                    canvasManager.ActiveUI(scrollView);
                });
            }

            // Tools: repair and demolish.
            var tools = Panel("Tools", ui, 1500, 40, 200, 60);
            MakeButton("Repair", tools.transform, 1450, 40, 90, 50, null, main.ClickRepairButton);
            MakeButton("Demolish", tools.transform, 1550, 40, 90, 50, null, main.ClickDemolishButton);

            // Character panel: the selected settler's name and needs.
            var characterPanel = Panel("CharacterPanel", ui, 300, 800, 300, 200);
            Label("Name", characterPanel.transform, 300, 870, 280, 40, "");
            Rect("BuffList", characterPanel.transform, 300, 770, 280, 140);
            characterPanel.SetActive(false);
            canvasManager.characterPanel = characterPanel.AddComponent<CharacterPanel>();

            // Bill panel: a facility's recipes and its queue.
            var billPanelObject = Panel("BillPanel", ui, 1600, 700, 500, 300);
            var billPanel = billPanelObject.AddComponent<BillPanel>();
            billPanel.recipeRoot = Rect("Recipes", billPanelObject.transform, 1600, 780, 480, 120).transform;
            billPanel.billsRoot = Rect("Bills", billPanelObject.transform, 1600, 620, 480, 120).transform;
            billPanel.billButtomPrefab = Resources.Load<GameObject>("UI/BillButton");
            billPanel.billRecipeElementPrefab = Resources.Load<GameObject>("UI/BillRecipeElement");
            billPanel.billPrefab = Resources.Load<GameObject>("UI/BillElement");
            billPanelObject.SetActive(false);
            // Where a hovered recipe's tooltip goes (BuildingListTooltip: the button's parent.parent.parent).
            Rect("ToolTips", ui, 1600, 900, 500, 100);
            canvasManager.billPanel = billPanel;
            main.FocusBillPanel = billPanel;

            // Storage panel: what a storage holds.
            var storagePanelObject = Panel("StoragePanel", ui, 1600, 350, 400, 200);
            var storagePanel = storagePanelObject.AddComponent<StoragePanel>();
            storagePanel.storageRoot = Rect("List", storagePanelObject.transform, 1600, 350, 380, 180).transform;
            storagePanel.storagePrefab = Resources.Load<GameObject>("UI/ItemElement");
            storagePanelObject.SetActive(false);
            canvasManager.storagePanel = storagePanel;

            // System menu (Escape): save, load, restart, quit and the options.
            var systemMenu = Panel("SystemMenu", ui, 960, 540, 400, 520);
            var menu = systemMenu.transform;
            var saveInput = Panel("SaveInput", menu, 960, 720, 300, 40);
            var inputField = saveInput.AddComponent<InputField>();
            inputField.textComponent = Label("Text", saveInput.transform, 960, 720, 300, 40, "");
            inputField.onEndEdit.AddListener(canvasManager.Save);
            saveInput.SetActive(false);
            var saveList = Panel("SaveList", menu, 1400, 540, 400, 520);
            var saveSlots = Rect("Slots", saveList.transform, 1400, 540, 380, 500);
            saveList.SetActive(false);
            MakeButton("Save", menu, 960, 770, 240, 40, "Save", () => canvasManager.ToggleUI(saveInput));
            MakeButton("Load", menu, 960, 670, 240, 40, "Load", () =>
            {
                canvasManager.ToggleUI(saveList);
                canvasManager.RefreshSaveDataList();
            });
            MakeButton("Restart", menu, 960, 620, 240, 40, "Restart", main.RestartGame);
            MakeButton("Quit", menu, 960, 570, 240, 40, "Quit", main.QuitGame);
            MakeToggle("AutoSave", menu, 960, 500, "Auto Save", main.AutoSave, main.SetAutoSave);
            MakeToggle("Pan", menu, 960, 450, "Camera Pan", cameraController.canPan, cameraController.SetCanPan);
            MakeToggle("Sea", menu, 960, 400, "Simple Sea", simplify.IsSimplified, on => simplify.ToggleSea());
            systemMenu.SetActive(false);
            canvasManager.systemMenu = systemMenu;
            canvasManager.systemMenu_SaveInput = saveInput;
            canvasManager.systemMenu_SaveList = saveList;
            canvasManager.systemMenu_SaveSlot = saveSlots;
        }
    }
}
