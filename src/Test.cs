using UnityEngine;

public class Test : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetKey(KeyCode.V))
        {
            GetComponent<Animator>().SetTrigger("Active");
        }
	}
}
