/*
 * Each frame gives the object the main camera's rotation combined with the turn that carries world
 * up onto Normal; with the default Normal it simply copies the camera's rotation.
 */
using UnityEngine;

public class FaceToCamera : MonoBehaviour
{

    Camera m_Camera;
    Quaternion direction; //方位

    public Vector3 Normal = new Vector3(0, 1, 0);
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
