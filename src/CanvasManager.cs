/*
 * Runs the game's UI panels. On Awake it registers itself as GameManager.CanvasManager. It fills
 * the build menu from LocationConfig, toggles the system, character, bill and storage panels,
 * lists and writes JSON saves in a relative save folder, and highlights the current floor button.
 * The panel toggles share one pattern: a null target closes the panel, the same target while open
 * closes it, and any other target rebinds and opens it. Opening the system menu pauses the game
 * and turns off canInput; closing it restores the pause state saved on opening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets;
using Assets.Script;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

public class CanvasManager : MonoBehaviour
{
	public enum UIOperateMode
	{
		Active,
		InActive,
		Toggle
	}

	[Header("[Slots]")]

	public GameObject systemMenu;
	public GameObject systemMenu_SaveList;
	public GameObject systemMenu_SaveInput;
	public GameObject systemMenu_SaveSlot;

	public GameObject[] buildMenu_BuildList;

	public CharacterPanel characterPanel;

    public GameObject floorPanel;

	public int floorIndex = 1;

	public BillPanel billPanel;

	public StoragePanel storagePanel;

	public bool lastPause;

	// Use this for initialization
	void Awake()
	{
		GameManager.CanvasManager = this;
		// Floor 0 starts highlighted, which needs floorPanel to have at least nine children.
		RefreshFloorPanel(0);
	}

	// Use this for initialization
	void Start ()
	{
		InitBuildingList();
	}

	public void InitBuildingList()
	{
		foreach (var config in LocationConfig.Configs)
		{
			var elementPrefab = Resources.Load<GameObject>("UI/BuildingListElement");
			if (!config.ShowInBuildingList)
				continue;
			// The BuildingType enum value indexes buildMenu_BuildList, so each type needs a list
			// at that position.
			var element = AddUI(elementPrefab, buildMenu_BuildList[(int)config.BuildingType]);
			var nameLabel = element.transform.Find("ToolTip").Find("Name");
			nameLabel.GetComponent<Text>().text = config.Name;
			//立刻布局
			buildMenu_BuildList[(int)config.BuildingType].transform.parent.parent.GetComponent<ScrollRect>().Rebuild(CanvasUpdate.Layout);
			var sprite = Resources.Load<Sprite>("BuildingListIcons/" + config.Name);
			if (sprite != null)
			{
				element.transform.Find("Icon").GetComponent<Image>().sprite = sprite;
			}
			// config is fresh on each foreach pass, so each button sends its own Id.
			element.GetComponent<Button>().onClick.AddListener(() => { GameManager.Main.ClickBuildButton(config.Id); });

			var buildRes = config.BuildRes;
			var materialSlot = element.transform.Find("ToolTip").Find("MaterialSlot").gameObject;
			var materialElementPrefab = Resources.Load<GameObject>("UI/BuildMaterialElement");
			foreach (var res in buildRes)
			{
				var materialElement = AddUI(materialElementPrefab, materialSlot);
				materialElement.GetComponentInChildren<Text>().text = "x" + res.Value;
				materialElement.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Icons/" + ItemConfig.Get(res.Key).Name);
			}
		}
	}

	public void OperateUI(UIOperateMode mode, GameObject targetUI)
	{
		if (mode == UIOperateMode.Active)
			ActiveUI(targetUI);
		if (mode == UIOperateMode.InActive)
			InActiveUI(targetUI);
		if (mode == UIOperateMode.Toggle)
			ToggleUI(targetUI);
	}

	public void ActiveUI(GameObject targetUI)
	{
		targetUI.SetActive(true);
	}

	public void InActiveUI(GameObject targetUI)
	{
		targetUI.SetActive(false);
	}

	public void ToggleUI(GameObject targetUI)
	{
		if (targetUI.activeSelf)
		{
			targetUI.SetActive(false);
		}
		else
		{
			targetUI.SetActive(true);
			// This happens only on opening: a target with an InputField gets keyboard focus so the
			// user can type at once.
			var inputField = targetUI.GetComponent<InputField>();
			if (inputField != null)
			{
				inputField.ActivateInputField();
			}
		}
	}

	/// <summary>
	/// 系统菜单(esc...)
	/// </summary>
	public void SystemMenu_Active()
	{
		systemMenu.transform.SetAsLastSibling();
		systemMenu.SetActive(true);
	}

	public void SystemMenu_InActive()
	{
		systemMenu_SaveList.SetActive(false);
		systemMenu_SaveInput.SetActive(false);
		systemMenu.SetActive(false);
	}

	public void SystemMenu_Toggle()
	{
		// Closing restores the pause flag captured on opening, so a game that was paused before
		// the menu stays paused.
		if (systemMenu.activeSelf)
		{
			SystemMenu_InActive();
			GameManager.Main.SetPause(lastPause);
		}
		else
		{
			lastPause = GameManager.Main.Pause;
			SystemMenu_Active();
			GameManager.Main.SetPause(true);
		}
		// This is read after the toggle, so input is off exactly while the menu is open, which
		// also halts CameraController.
		GameManager.Main.canInput = !systemMenu.activeSelf;
	}

	//角色信息窗口
	public void ToggleCharacterPanel(Pirate target)
	{
		if (target == null)
		{
			characterPanel.SetPlayer(null);
			characterPanel.gameObject.SetActive(false);
			GameManager.Main.currentCameraTarget = null;
			return;
		}
		// Clicking the shown character again closes the panel and drops the camera follow. Another
		// character switches the panel and makes the camera follow it.
		if (characterPanel.gameObject.activeSelf && target == characterPanel.player)
		{
			characterPanel.SetPlayer(null);
			characterPanel.gameObject.SetActive(false);
			GameManager.Main.currentCameraTarget = null;
		}
		else
		{
			characterPanel.SetPlayer(target);
			characterPanel.gameObject.SetActive(true);
			GameManager.Main.currentCameraTarget = target.gameObject;
		}
	}

	//工作订单界面
	public void ToggleBillPanel(Location target)
	{
		if (target == null)
		{
			billPanel.gameObject.SetActive(false);
			billPanel.Location = null;
			return;
		}
		if (billPanel.gameObject.activeSelf && target == billPanel.Location)
		{
			billPanel.gameObject.SetActive(false);
			billPanel.Location = null;
		}
		else
		{
			// Location is set before Init because Init reads Location.Config and the BillManager
			// queue.
			billPanel.Location = target;
			billPanel.Init();
			billPanel.gameObject.SetActive(true);
		}
	}

	//建筑储存界面
	public void ToggleStoragePanel(Location target)
	{
		if (target == null)
		{
			storagePanel.gameObject.SetActive(false);
			storagePanel.Location = null;
			return;
		}
		if (storagePanel.gameObject.activeSelf && target == storagePanel.Location)
		{
			storagePanel.gameObject.SetActive(false);
			storagePanel.Location = null;
		}
		else
		{
			storagePanel.Location = target;
			storagePanel.Init();
			storagePanel.gameObject.SetActive(true);
		}
	}

	//清空列表
	public void ClearList(GameObject list)
	{
		// Destroy is deferred to the end of the frame, so iterating the transform while removing
		// children works.
		foreach (Transform child in list.transform)
		{
			Destroy(child.gameObject);
		}
	}

	//往子窗口添加文字
	public void WriteInChild(GameObject target, string name, string text)
	{
		target.transform.Find(name).GetComponent<Text>().text = text;
	}

	//刷新存档列表
	public void RefreshSaveDataList()
	{
		// With no save folder, the old slots are left as they are.
		if (!Directory.Exists("save"))
		{
			return;
		}
		var files = Directory.GetFiles("save", "*");
		List<GameObject> oldSlots = new List<GameObject>();
		// Newest file first; the query is lazy and runs once in the foreach below.
		var saveHeads = files.Select(p => new SaveHead()
		{
			FileName = Path.GetFileName(p),
			LastChangedTime = File.GetLastWriteTime(p)
		}).OrderByDescending(p => p.LastChangedTime);
		// Children are copied into a list first, so destruction does not depend on the live child
		// set.
		for (int i = 0; i < systemMenu_SaveSlot.transform.childCount; i++)
		{
			oldSlots.Add(systemMenu_SaveSlot.transform.GetChild(i).gameObject);
		}
		foreach (var child in oldSlots)
		{
			Destroy(child);
		}
		foreach (var saveHead in saveHeads)
		{
			//需要创建新存档格子
			var saveElementPrefab = Resources.Load<GameObject>("UI/SaveElement");
			var saveElement = AddUI(saveElementPrefab, systemMenu_SaveSlot);
			// Clicking a slot stores its relative path in GameManager.LoadName, loads the test2
			// scene and sets time scale back to 1.
			saveElement.GetComponent<Button>().onClick.AddListener(() =>
			{
				GameManager.LoadName = string.Format("save/{0}", saveHead.FileName);
				Application.LoadLevel("test2");
				Time.timeScale = 1f;
			});
			//给格子设置信息
			saveElement.transform.Find("SaveName").GetComponent<Text>().text = saveHead.FileName;
			saveElement.transform.Find("Time").GetComponent<Text>().text = saveHead.LastChangedTime.ToString();
			Debug.Log(string.Format("name:{0} time:{1}", saveHead.FileName, saveHead.LastChangedTime));

		}
	}

	//通过路径来添加UI(返回GameObject)
	public GameObject AddUI(GameObject prefab, GameObject slot)
	{
		var instance = Instantiate(prefab);
		instance.transform.SetParent(slot.transform);
		instance.transform.localPosition = Vector3.zero;
		return instance;
	}

    //刷新楼层视图切换列表
    public void RefreshFloorPanel(int index)
    {
        // Walks the first nine floor buttons. RefreshFloorPanel(2) paints child 2 red and the rest
        // white, and sets floorIndex to 2. An index outside 0 to 8 paints all of them white and
        // keeps floorIndex.
        for (int i = 0; i < 9; i++)
        {
            if (i == index)
            {
                floorPanel.transform.GetChild(i).GetComponent<Image>().color = Color.red;
				floorIndex = i;
            }
            else
            {
                floorPanel.transform.GetChild(i).GetComponent<Image>().color = Color.white;
            }
        }
    }

    //保存JSON
    public void Save(string fileName)
	{
		// Cancelling the name field, for example with Escape, aborts the save; an empty name also
		// writes nothing.
		if (systemMenu_SaveInput.activeSelf && systemMenu_SaveInput.GetComponent<InputField>().wasCanceled)
		{
			return;
		}
		if (String.IsNullOrEmpty(fileName))
			return;

		try
		{
			var saveData = GameManager.GetSaveData();

			if (!Directory.Exists("save"))
			{
				Directory.CreateDirectory("save");
			}

			var jsonString = JsonConvert.SerializeObject(saveData, Formatting.Indented);
			// Writes indented JSON to save/fileName, replacing any file of that name; errors are
			// logged, not thrown.
			File.WriteAllText(string.Format("save/{0}", fileName), jsonString);
			Log.Debug("save succeed {0}", fileName);
		}
		catch (Exception e)
		{
			Log.Error(e);
		}
	}

	public void UIFollowObject(GameObject ui, GameObject followTarget)
	{//获取被跟随物体的屏幕位置
		// Projects the target's world position through the main camera and places the UI there in
		// screen pixels.
		Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, followTarget.transform.position);
		ui.transform.position = screenPos;
	}

}
