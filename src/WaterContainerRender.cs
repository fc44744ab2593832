/*
 * Polls the attached Storage at random intervals of 0.3 to 0.7 seconds and shows the water object
 * only while any water is stored.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Script;
using UnityEngine;

public class WaterContainerRender : MonoBehaviour {
    public GameObject water;

    private void Start()
    {
        StartCoroutine(Render());
    }

    private void Update()
    {
    }

    IEnumerator Render()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.3f, 0.7f));
            // Storage is looked up on every poll. The loop runs until the object is deactivated or
            // destroyed.
            var count = GetComponent<Storage>().Store.GetCount(ItemConfig.Water);
            if (count > 0)
            {
                water.SetActive(true);
            }
            else
            {
                water.SetActive(false);
            }
        }
    }
}
