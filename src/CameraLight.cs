using UnityEngine;

public class CameraLight : MonoBehaviour
{
	public Transform target;
	// Use this for initialization
	void Start ()
	{

	}

	// Update is called once per frame
	void Update ()
	{
		var tarPos = target.position;
		tarPos.y = 4;
		transform.position = tarPos;
	}
}
