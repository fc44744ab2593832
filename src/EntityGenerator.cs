/*
 * Runs an endless spawning loop as a coroutine started in Start. Each cycle waits, adds at most
 * one shark and then at most one seagull while their counts are below caps derived from the map's
 * land counts. It then may ask a satisfied, controllable male pirate to pair with a female.
 * Pairing needs the pirate population to be under its cap and a growing cooldown to have passed.
 * GenerateBaby places a baby prefab under the map's Babies parent at a given position.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Script;
using UnityEngine;

public class EntityGenerator : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        StartCoroutine(GenerateRoutine());
    }
    /// <summary>
    /// One pass takes at least 25 seconds, because of the 15 second and 10 second waits.
    /// </summary>
    IEnumerator GenerateRoutine()
    {
        // Both values are locals of the coroutine, so the cooldown resets only if the coroutine is
        // restarted. The first pairing needs Time.time above 180.
        float pirateGeneratePeriod = 180;
        float lastPirateGenerateTime = 0;

        while (true)
        {
            yield return new WaitForSeconds(15);
            var sharkCount = ActiveSharkCount();
            // At most one shark is added per pass, so a cap jump from 3 to 6 takes at least three
            // passes.
            if (GameManager.EntityManager.Count<Shark>() < sharkCount)
            {
                var shark = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Shark")).GetComponent<Shark>();
                shark.transform.position = new Vector3(0, -2.5f, 0);
                GameManager.EntityManager.Add(shark);
                shark.transform.SetParent(GameManager.Map.Animals);
            }

            yield return new WaitForSeconds(10);

            var seagullCount = ActiveSeagullCount();
            if (GameManager.EntityManager.Count<Seagull>() < seagullCount)
            {
                var seagull = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Seagull")).GetComponent<Seagull>();
                seagull.transform.position = Seagull.GetRandomShowUpPosition();
                GameManager.EntityManager.Add(seagull);
                seagull.transform.SetParent(GameManager.Map.Animals);
            }

            // FirstOrDefault takes the first match in AllPirates order, giving null when no pirate
            // qualifies.
            var satisfiedMale = GameManager.EntityManager.AllPirates.FirstOrDefault(
                p => p.GetComponent<CharacterRender>().gender == CharacterRender.sex.man
                    && p.IsSatisfied && p.CanBeUnderControl);
            var satisfiedFemale = GameManager.EntityManager.AllPirates.FirstOrDefault(
                p => p.GetComponent<CharacterRender>().gender == CharacterRender.sex.woman
                    && p.IsSatisfied && p.CanBeUnderControl);
            if (satisfiedMale != null && satisfiedFemale != null
                && CanGenerateBaby()
                && Time.time - lastPirateGenerateTime > pirateGeneratePeriod)
            {
                satisfiedMale.ForceFuck(satisfiedFemale);
                lastPirateGenerateTime = Time.time;
                // Each pairing lengthens the next wait: 180, then 240, then 300 seconds.
                pirateGeneratePeriod += 60;
            }
        }
    }

    public static void GenerateBaby(Vector3 pos)
    {
        var baby = Instantiate(Resources.Load<GameObject>("baby"));
        baby.transform.SetParent(GameManager.Map.Babies);
        baby.transform.position = pos;
    }

    /// <summary>
    /// Below 25 land the cap is land/10+1, so 24 gives 3. From 25 on it is land²/100, so 25 gives 6
    /// and 30 gives 9.
    /// </summary>
    public static int ActiveSharkCount()
    {
        if (GameManager.Map.Level0LandCount < 25)
            return GameManager.Map.Level0LandCount / 10 + 1;
        else
            return GameManager.Map.Level0LandCount * GameManager.Map.Level0LandCount / 100;
    }

    /// <summary>
    /// Integer division: a LandCount of 35 gives 35/10+1 = 4 seagulls.
    /// </summary>
    public static int ActiveSeagullCount()
    {
        return GameManager.Map.LandCount / 10 + 1;
    }

    /// <summary>
    /// A LandCount of 35 gives 3, and under 10 land gives 0, which blocks every pairing.
    /// </summary>
    public static int ActivePirateCount()
    {
        return GameManager.Map.LandCount / 10;
    }

    /// <summary>
    /// Babies count toward the cap. A LandCount of 50 gives 5, so 3 pirates plus 1 baby (4) still
    /// allows one more.
    /// </summary>
    public static bool CanGenerateBaby()
    {
        return ActivePirateCount() > GameManager.EntityManager.Count<Pirate>() + GameManager.EntityManager.BabyCount;
    }
}
