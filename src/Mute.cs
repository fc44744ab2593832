/*
 * Each release of the M key flips the mute flag on this object's AudioSource, switching its sound
 * off or back on.
 */
using UnityEngine;

public class Mute : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.M))
        {
            bool isMute = GetComponent<AudioSource>().mute;
            GetComponent<AudioSource>().mute = !isMute;
        }
    }
}
