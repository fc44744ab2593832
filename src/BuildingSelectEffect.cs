using UnityEngine;

public class BuildingSelectEffect : MonoBehaviour {

	public bool isChosed = false;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void Refresh(bool isChosen)
	{
		isChosed = isChosen;
		if (isChosen==true)
		{
			transform.Find("ChooseEffect").gameObject.SetActive(true);
		}
		else
		{
			transform.Find("ChooseEffect").gameObject.SetActive(false);
		}
		
	}
}
