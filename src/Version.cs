using UnityEngine;
using UnityEngine.UI;
public class Version : MonoBehaviour {
    public Text Ver;
	// Use this for initialization
	void Start () {
        Ver.text = GameManager.Version;
    }
}
