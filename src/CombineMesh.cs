/*
 * Component with empty Start and Update, so it has no effect when attached.
 */
using UnityEngine;

public class CombineMesh : MonoBehaviour {

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
