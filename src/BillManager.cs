/*
 * Queues bill ids for the Location on the same object, and StartBill loads the next bill's
 * consumed and produced resources into it. A coroutine calls Location.OnActivate every half second
 * while the component runs.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Script;
using UnityEngine;

public class BillManager : MonoBehaviour
{

	public Location Location;

	public Queue<int> QueuedBills = new Queue<int>();

	// Use this for initialization
	void Awake ()
	{
		Location = GetComponent<Location>();
	}
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(CheckStartBill());
	}

	//每隔0.5检测工作是否开化
	IEnumerator CheckStartBill()
	{
		while (true)
		{
			yield return new WaitForSeconds(0.5f);

			Location.OnActivate();
		}
	}

	public void StartBill()
	{
		if (QueuedBills.Count == 0)
		{
			return;
		}
		var bill = BillConfig.Get(QueuedBills.Dequeue());
		Location.ConsumeRes = bill.Consume.ToResource();
		Location.GainRes = bill.Produce.ToResource();
		// Only an idle location moves on to waiting for input; a busy one keeps its state but
		// takes the new resources.
		if (Location.State == LocationState.Idle)
		{
			Location.State = LocationState.WaitForFeed;
			Location.CheckInteractResource();
		}
	}

	public void AddBill(int bill)
	{
		QueuedBills.Enqueue(bill);
	}
}
