/*
 * Loads the scene named test2 when GoToMain is called, replacing the current scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadMain : MonoBehaviour
{

    public void GoToMain()
    {
        SceneManager.LoadScene("test2");
    }

}
