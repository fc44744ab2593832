/*
 * Each frame, shows one of three models by the Hp share of its Location: brokenObject1 below 0.3,
 * brokenObject below 0.6, otherwise perfectObject.
 */
using Assets.Script;
using UnityEngine;

public class BrokenRender : MonoBehaviour
{
	public GameObject brokenObject;
	public GameObject brokenObject1;
	public GameObject perfectObject;
	// Use this for initialization
	void Start ()
	{

	}

	//更具hp图像破碎化
	void Update () 
	{
		var hp = GetComponent<Location>().Hp;
		var hpMax = GetComponent<Location>().Config.HpMax;
		// Exactly one of the three stays active after every pass.
		if (hp / hpMax < 0.3)
		{
			brokenObject1.SetActive(true);
			brokenObject.SetActive(false);
			perfectObject.SetActive(false);
		}
		else if (hp / hpMax < 0.6)
		{
			brokenObject1.SetActive(false);
			brokenObject.SetActive(true);
			perfectObject.SetActive(false);
		}
		else
		{
			brokenObject1.SetActive(false);
			brokenObject.SetActive(false);
			perfectObject.SetActive(true);
		}
	}
}
