/*
 * Ages a baby by frame time. Once age passes growTime, 120 s by default, it swaps the baby for a
 * settler spawned from playerPrefab at the same spot, with an even-odds gender. BabyCount rises in
 * Start and falls at the swap, so it counts babies still growing.
 */
using Assets.Script;
using UnityEngine;

public class GrowUp : MonoBehaviour
{

    public float age;
    public float growTime = 120f;

    public GameObject playerPrefab;





    // Use this for initialization
    void Start()
    {
        GameManager.EntityManager.BabyCount++;
    }

    // Update is called once per frame
    void Update()
    {
        if (age > growTime)
        {

            var child = GameObject.Instantiate(playerPrefab, transform.position, Quaternion.identity);

            if (Random.Range(0f, 1f) > 0.5f)
            {
                child.GetComponent<CharacterRender>().gender = CharacterRender.sex.man;
            }
            else
            {
                child.GetComponent<CharacterRender>().gender = CharacterRender.sex.woman;
            }
            // Destroy only takes effect at the end of the frame, so registering the child and the
            // lines after it still run.
            Destroy(gameObject);

            GameManager.EntityManager.Add(child.GetComponent<Pirate>());


            child.transform.SetParent(GameManager.Map.Pirates);
            GameManager.EntityManager.BabyCount--;

        }

        age += Time.deltaTime;
    }
}
