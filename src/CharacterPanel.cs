/*
 * Shows the selected Pirate's name and a Hungry, Thirsty or Sleepy tag for each need it has. The
 * tag list is rebuilt from scratch every frame through CanvasManager. With no player set, the
 * panel hides itself.
 */
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour
{
	public Pirate player;
	private GameObject buffElement;
	private CanvasManager canvasManager;
	// Use this for initialization
	void Start ()
	{
		// Needs GameManager.Main.Canvas to carry the CanvasManager; Update uses both cached
		// values.
		canvasManager = GameManager.Main.Canvas.GetComponent<CanvasManager>();
		buffElement = Resources.Load("UI/BuffElement") as GameObject;
	}

	// Update is called once per frame
	void Update ()
	{
		if (player == null)
		{
			gameObject.SetActive(false);
			return;
		}
		transform.Find("Name").GetComponent<Text>().text = player.GetComponent<CharacterRender>().name;
		var buffList = transform.Find("BuffList").gameObject;
		// Old tags are destroyed at the end of the frame, so only this frame's tags remain.
		canvasManager.ClearList(buffList);
        if (player.IsHungry())
        {
            var buff = canvasManager.AddUI(buffElement, buffList);
            buff.GetComponent<Text>().text = "Hungry";
        }
        if (player.IsThirsty())
        {
            var buff = canvasManager.AddUI(buffElement, buffList);
            buff.GetComponent<Text>().text = "Thirsty";
        }
        if (player.IsSleepy())
        {
            var buff = canvasManager.AddUI(buffElement, buffList);
            buff.GetComponent<Text>().text = "Sleepy";
        }
	}//buff显示特效(饥饿状态)

	public void SetPlayer(Pirate p)
	{
		player = p;
	}
}
