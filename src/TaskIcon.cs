using UnityEngine;

public class TaskIcon : MonoBehaviour {
    public Sprite[] taskTexs;
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
