/*
 * Moves this object to the end of its parent's children whenever it is enabled.
 */
using UnityEngine;

/// <summary>
/// 置于父级的最上层
/// </summary>
public class SetAsLastSibling : MonoBehaviour
{
	void Start () {
		
	}

	void Update () {
		
	}

	void OnEnable()
	{
		transform.SetAsLastSibling();

	}
}
