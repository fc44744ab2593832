/*
 * Draws a screen-space bar whose fill follows Value, usually a Location's Hp once StartBar binds
 * it. StartBar takes Max from the location config and pins the bar over an owner transform. Update
 * then copies Hp into Value, turns Value/Max into a 0 to 1 fill width on Current, and fires Empty
 * or OverFlow at either end.
 */
using System;
using Assets.Script;
using UnityEngine;
using UnityEngine.UI;

public class Bar : MonoBehaviour
{
	public float Value;

	public Image Border;

	public Image Current;

	public Image taskIcon;

	public Text State;

	private float rate;

	public Transform Root;

	public Location Land;

	public float Max = 100f;

	public event Action OverFlow;

	public event Action Empty;

	// Update is called once per frame
	private void Update()
	{
		if (Root != null)
		{
			var screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, Root.position);
			transform.position = screenPos;
		}
		if (Land != null)
		{
			// While bound, an unchanged Hp skips the rest of the frame, so the events fire only on
			// a change; unbound, they fire every frame at a bound.
			if (Mathf.Abs(Value - Land.Hp) < 0.001f)
			{
				return;
			}
			Value = Land.Hp;
		}
		// For example, Value 40 and Max 100 give a rate of 0.4, a fill 40% wide.
		rate = Value / Max;
		if (rate <= 0)
		{
			rate = 0;
			if (Empty != null)
			{
				Empty();
			}
		}
		if (rate >= 1)
		{
			rate = 1;
			if (OverFlow != null)
			{
				OverFlow();
			}
		}

		var scale = Current.gameObject.GetComponent<RectTransform>().localScale;
		Current.gameObject.GetComponent<RectTransform>().localScale = new Vector3(rate, scale.y, scale.z);
	}

	public void AddValue(int val)
	{
		if (Value + val > Max)
		{
			Value = Max;
		}
		else if (Value + val < 0)
		{
			Value = 0;
		}
		else
		{
			Value += val;
		}
	}

	public void StartBar(Location land, Transform owner)
	{
		Land = land;
		Root = owner;
		Border.gameObject.SetActive(true);
		Current.gameObject.SetActive(true);
		Max = land.Config.HpMax;
		State.text = land.State.ToString();
		State.gameObject.SetActive(GameManager.DebugMode);

		var screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, Root.position);
		transform.position = screenPos;
	}
}
