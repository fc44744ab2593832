/*
 * Each frame this copies the main camera's rotation, then applies a fixed offset that turns the up
 * axis toward Normal, so the object stays aligned with the camera. Normal is read only once, in
 * Start.
 */
using UnityEngine;

namespace Assets.Script
{
    public class FaceToCamera : MonoBehaviour
    {
        private Camera m_Camera;

        public Vector3 Normal = new Vector3(0, 1, 0);
        private Quaternion direction;

        // Use this for initialization
        void Start()
        {
            direction = Quaternion.FromToRotation(new Vector3(0, 1, 0), Normal);
            m_Camera = Camera.main;
        }

        // Update is called once per frame
        void Update()
        {
            transform.rotation = m_Camera.transform.rotation * direction;
        }
    }
}
