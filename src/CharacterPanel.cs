using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

public class CharacterPanel : MonoBehaviour
{
	public Pirate player;
	private GameObject buffElement;
	private CanvasManager Canvas;
	// Use this for initialization
	void Start ()
	{
		Canvas = GameManager.Main.Canvas.GetComponent<CanvasManager>();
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
		Canvas.ClearList(buffList);
        if (player.IsHungry())
        {
            var v = Canvas.AddUI(buffElement, buffList);
            v.GetComponent<Text>().text = "Hungry";
        }
        if (player.IsThirsty())
        {
            var v = Canvas.AddUI(buffElement, buffList);
            v.GetComponent<Text>().text = "Thirsty";
        }
        if (player.IsSleepy())
        {
            var v = Canvas.AddUI(buffElement, buffList);
            v.GetComponent<Text>().text = "Sleepy";
        }
	}//buff显示特效(饥饿状态)

	public void SetPlayer(Pirate p)
	{
		player = p;
	}
}
