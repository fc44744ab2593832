using UnityEngine;
using UnityEngine.UI;
using Assets.Script;

public class BillPanel : MonoBehaviour
{
	// Use this for initialization
	public GameObject billButtomPrefab;
	public GameObject billRecipeElementPrefab;
	public GameObject billPrefab;

	public Transform recipeRoot;
	public Transform billsRoot;

	public Location Location;

	void Start()
	{
		Init();
	}

	public void Init()
	{
		for (int i = 0; i < recipeRoot.childCount; i++)
		{
			Destroy(recipeRoot.GetChild(i).gameObject);
		}
		for (int i = 0; i < billsRoot.childCount; i++)
		{
			Destroy(billsRoot.GetChild(i).gameObject);
		}
		var config = Location.Config;
		//可以制作的对象
		foreach (var i in config.Bills)
		{
			var vb = Instantiate(billButtomPrefab);
			vb.GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + BillConfig.Get(i).Name);
			vb.GetComponentInChildren<Text>().text = BillConfig.Get(i).Name;
			vb.transform.SetParent(recipeRoot);
			vb.GetComponent<Button>().onClick.AddListener(() => { AddTask(i); });

			foreach (var recipe in BillConfig.Get(i).Consume)
			{
				var ve = Instantiate(billRecipeElementPrefab);
				ve.transform.SetParent(vb.GetComponent<BuildingListTooltip>().tooltip);
				ve.GetComponentInChildren<Text>().text = "x" + recipe.Value;
				ve.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Icons/" + ItemConfig.Get(recipe.Key).Name);
			}
		}

		var queue = Location.GetComponent<BillManager>().QueuedBills;
		foreach (var bill in queue)
		{
			AddQueueBill(bill);
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	//提交需求
	public void AddTask(int id)
	{
		Location.AddBill(id);
		AddQueueBill(id);
	}

	public void AddQueueBill(int b)
	{
		var vb = Instantiate(billPrefab);
		vb.transform.SetParent(billsRoot);
		vb.GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + BillConfig.Get(b).Name);
		if (vb.GetComponentInChildren<Text>())
		{
			vb.GetComponentInChildren<Text>().text = BillConfig.Get(b).Name;
		}
	}
}
