using UnityEngine;


public class TitleMain : MonoBehaviour {

	// Use this for initialization
	void Start () {
        Time.timeScale = 1f;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
