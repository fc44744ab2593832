/*
 * Builds the bill window for one Location: a button for each bill its config offers, each with an
 * ingredient tooltip, and a row of icons mirroring the BillManager queue. Clicking a button queues
 * the bill on the location and appends its icon. Location must be set before Init runs, and
 * CanvasManager does this before it shows the panel.
 */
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
		// Destroy is deferred to the end of the frame, so childCount stays fixed while these loops
		// run.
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
		foreach (var billId in config.Bills)
		{
			var billButton = Instantiate(billButtomPrefab);
			billButton.GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + BillConfig.Get(billId).Name);
			billButton.GetComponentInChildren<Text>().text = BillConfig.Get(billId).Name;
			billButton.transform.SetParent(recipeRoot);
			// Each foreach pass has its own billId, so every button queues its own bill.
			billButton.GetComponent<Button>().onClick.AddListener(() => { AddTask(billId); });

			foreach (var ingredient in BillConfig.Get(billId).Consume)
			{
				var recipeElement = Instantiate(billRecipeElementPrefab);
				// The tooltip transform is found in BuildingListTooltip.Awake, which has already
				// run by the time Instantiate returns for an active prefab.
				recipeElement.transform.SetParent(billButton.GetComponent<BuildingListTooltip>().tooltip);
				recipeElement.GetComponentInChildren<Text>().text = "x" + ingredient.Value;
				recipeElement.GetComponentInChildren<Image>().sprite = Resources.Load<Sprite>("Icons/" + ItemConfig.Get(ingredient.Key).Name);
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

	public void AddQueueBill(int billId)
	{
		var billElement = Instantiate(billPrefab);
		billElement.transform.SetParent(billsRoot);
		billElement.GetComponent<Image>().sprite = Resources.Load<Sprite>("Icons/" + BillConfig.Get(billId).Name);
		if (billElement.GetComponentInChildren<Text>())
		{
			billElement.GetComponentInChildren<Text>().text = BillConfig.Get(billId).Name;
		}
	}
}
