/*
 * Grows a built object through timed stages. Once its Location fires OnBuildComplete, Grow counts
 * time for each stage, and SetCurrentStage swaps which stage model is visible and what the
 * location yields. StageObject and StageGainRes are indexed by stage, so each needs at least as
 * many entries as StageTime.
 */
using Assets.Script;
using UnityEngine;
using System.Collections;

public class Growable : MonoBehaviour
{

    public float[] StageTime;
    public GameObject[] StageObject;
    public Resource[] StageGainRes;

    public Location Location;
    public int CurStage;

    void Awake()
    {
        Location = GetComponent<Location>();
    }

    // Use this for initialization
    void Start()
    {
        Location.OnBuildComplete += OnBuildComplete;
    }

    public void OnBuildComplete()
    {
        StartGrow();
    }

    public void StartGrow()
    {
        StartCoroutine(Grow());
    }

    public void SetCurrentStage(int stage)
    {
        // A stage past the last StageTime index is ignored, so the model and the yield stay as
        // they were.
        if (stage >= StageTime.Length) return;
        CurStage = stage;

        //1、隐藏所有stage
        foreach (var obj in StageObject)
        {
            obj.SetActive(false);
        }

        //2、显示指定Stage
        StageObject[CurStage].SetActive(true);

        //重置属性
        Location.GainRes = StageGainRes[CurStage];
        if (CurStage > 0)
        {
            Location.Height = 2;
        }

    }

    IEnumerator Grow()
    {
        while (CurStage < StageTime.Length)
        {
            var growTime = 0f;
            // Each 0.5 s tick adds 0.5 by day, 0.1 at night and nothing when the node has shelter.
            // A StageTime of 10 therefore takes 10 s of daylight or 50 s of night.
            while (growTime < StageTime[CurStage])
            {
                yield return new WaitForSeconds(0.5f);
				var node = Utils.GetNode(Location);
				if (node.HasShelter())
				{
				}
				else if (GameManager.Main.IsNight)
                {
                    growTime += 0.1f;
                }
                else
                {
                    growTime += 0.5f;
                }
            }

            // With three StageTime entries, stages 1 and 2 are shown in turn. Finishing stage 2
            // raises CurStage to 3, which SetCurrentStage skips and which ends the loop.
            CurStage++;
            SetCurrentStage(CurStage);
        }
    }
}
