/*
 * Switches between two sea objects: each ToggleSea call flips IsSimplified, then shows SeaLow when
 * true or SeaHigh when false, so exactly one is active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 简化画面
/// </summary>
public class SimplifyGraphics : MonoBehaviour
{

    public GameObject SeaHigh;
    public GameObject SeaLow;
    /// <summary>
    /// Start does nothing, so the seas follow this flag only after the first toggle.
    /// </summary>
    public bool IsSimplified;

	void Start () {
		
	}
	
	void Update () {
		
	}

    public void ToggleSea()
    {
        print(111111);
        IsSimplified = !IsSimplified;
        if (IsSimplified)
        {
            SeaLow.SetActive(true);
            SeaHigh.SetActive(false);
        }
        else
        {
            SeaLow.SetActive(false);
            SeaHigh.SetActive(true);
        }
    }

}
