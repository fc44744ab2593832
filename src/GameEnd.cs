/*
 * Activates the assigned end-screen object whenever another script calls End.
 */
using UnityEngine;

public class GameEnd : MonoBehaviour {

    public GameObject endUI;

    public float gameTime = 180f;


    public void End()
    {
        endUI.SetActive(true);
    }
}
