/*
 * Every frame, copies the world positions of the pos transforms into points and hands them to this
 * GameObject's LineRenderer.
 */
using UnityEngine;

public class Rope : MonoBehaviour
{
	public Transform[] pos;

	LineRenderer lineRenderer;
	
	public Vector3[] points;

	void Start()
	{
		lineRenderer = GetComponent<LineRenderer>();
	}

	private void Update()
	{
		// Reallocated each frame, so a change to the length of pos is picked up at once.
		points = new Vector3[pos.Length];

		// Set the positions for the line renderer.
		for (int i = 0; i < pos.Length; i++)
		{
			points[i] = pos[i].position;
		}

		// Pass the array to the LineRenderer.
		lineRenderer.SetPositions(points);
	}
}
