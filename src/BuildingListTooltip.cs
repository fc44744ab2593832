using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingListTooltip : EventTrigger
{
	// Use this for initialization
	public Transform tooltip;
	void Awake()
	{
		tooltip = transform.Find("ToolTip");
	}

	public override void OnPointerEnter(PointerEventData data)
	{
		if (tooltip.parent == transform)
		{
			tooltip.SetParent(transform.parent.parent.parent.Find("ToolTips"));
		}
		tooltip.gameObject.SetActive(true);
	}

	public override void OnPointerExit(PointerEventData data)
	{
		tooltip.gameObject.SetActive(false);
	}

	// A tooltip moved out to ToolTips goes with its button.
	void OnDestroy()
	{
		if (tooltip != null && tooltip.parent != transform)
		{
			Destroy(tooltip.gameObject);
		}
	}

	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{

	}
}
