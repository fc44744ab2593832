/*
 * Once at start, the mesh's material colour is set to the fixed value below; nothing happens after
 * that.
 */
using UnityEngine;

	public class FadeOut : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
        {
            Color color = new Color(1,1,1,5/255f);
            GetComponent<MeshRenderer>().material.color = color;
               
        }

        // Update is called once per frame
        void Update ()
        {
         
        }
	}
