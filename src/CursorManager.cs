/*
 * Component with an empty Update, so it has no effect when attached.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour
{
	
	// Update is called once per frame
	void Update () 
    {
       
	}
}
