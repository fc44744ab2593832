/*
 * Drives a seagull entity. A Think loop polls every 0.4 to 1.2 seconds and, while the gull is Idle
 * or None, either starts an EatPile state toward an unsheltered edible pile or flies to a
 * random point above the map. Hp drains only in Idle or None and is restored by eating. When Hp
 * drops below zero the gull falls, may place location 17 on nearby empty land, and is destroyed.
 * Bitting marks the pile a gull has claimed so that other gulls skip it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Random = UnityEngine.Random;

public class Seagull : Entity
{
    /// <summary>
    /// Pile this gull is eating. Other gulls read it in CheckTargetValid and reject a pile already
    /// claimed here. It is cleared when eating ends or the state exits.
    /// </summary>
    public Pile Bitting;

    private void Awake()
    {
        // Cruise speeds. EatPileRoutine raises them, and the EatPile exit callback restores
        // these same values.
        MoveSpeed = 1f;
        RotateSpeed = 10f;
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Think());
    }

    void Update()
    {
        if(Die)
            return;

        // Hp only drains while the gull is not busy, so a gull flying to or eating a pile cannot
        // starve mid-task.
        if (EntityState == EntityStateType.Idle || EntityState == EntityStateType.None)
        {
            Hp -= Time.deltaTime * GameManager.RuntimeConfig.SeagullHpDropSpeed;
            if (Hp < 0)
            {
                Die = true;
                // Coroutines are stopped first so that Think and any state routine end. The fall
                // coroutine is started afterwards so the stop does not cancel it.
                StopAllCoroutines();
                GameManager.EntityManager.Remove(this);
                StartCoroutine(FallDownRoutine());
            }
        }
    }

    /// <summary>
    /// Lerps the gull straight down to y 0 over SeagullFallDownTime. Each frame it checks the node
    /// 2 units above for land; on a hit it stops falling there and uses that land's position as the
    /// search origin. It then waits 0.1 seconds, places location 17 at the nearest empty land found
    /// from that origin if a path exists, and always destroys the gull.
    /// </summary>
    System.Collections.IEnumerator FallDownRoutine()
    {
        Vector3 to = new Vector3(this.transform.position.x, 0, this.transform.position.z);
        float time = 0;
        var originPos = this.transform.position;
        bool hitLand = false;
        while (time < GameManager.RuntimeConfig.SeagullFallDownTime)
        {
            time += Time.deltaTime;
            this.transform.position = Vector3.Lerp(originPos, to, time/GameManager.RuntimeConfig.SeagullFallDownTime);

            var node = GameManager.Map.Graph.Vector3ToNode(this.transform.position + new Vector3(0, 2.0f, 0));
            var land = GameManager.Map.GetLand(node);
            if (land != null)
            {
                to = land.transform.position;
                hitLand = true;
                break;
            }
            yield return null;
        }

        // Snaps to the ground point; this covers a zero fall time, where the loop never runs.
        if (!hitLand)
        {
            this.transform.position = to;
        }
        yield return new WaitForSeconds(0.1f);

        Node targetNode;
        var path = GameManager.Map.GetPathToEmptyLand(to, Tag.Land, out targetNode, true);
        if (path.Count > 0)
        {
            Location location = Location.Load(LocationConfig.SeagullBody);
            location.transform.position = targetNode.ToVector3();
            location.transform.eulerAngles = new Vector3(0, this.transform.eulerAngles.y, 0);
            GameManager.Map.AddLocation(targetNode, location);
        }

        GameObject.DestroyImmediate(this.gameObject);
    }

    bool CheckEatPile()
    {
        if(Defeated)
            return false;

        // Only about 30 percent of polls go on to look for a pile.
        if (UnityEngine.Random.Range(0f, 1f) < 0.7f)
            return false;

        // Takes the first unsheltered pile this gull can eat. Whether another gull already claimed
        // it is left to CheckTargetValid during the flight.
        var targetPile = GameManager.Map.GetAllPiles().FirstOrDefault(p => !p.GetNode().HasShelter() && p.ResourceEntry.Type.CanBeEat(this));
        if (targetPile == null)
            return false;

        Node node = targetPile.GetNode();

        var pos = targetPile.transform.position;
        var thisPos = this.transform.position;

        var thisNode = this.GetNode();
        // On the same level the gull flies straight to the pile. Otherwise it flies level to a
        // point above the pile at its own height, then drops, e.g. from (0,5,0) to a pile at
        // (3,1,3) via (3,5,3).
        if (node.Level == thisNode.Level)
        {
            // However the state ends, the exit callback restores cruise speeds and clears the
            // claim and the biting animation.
            StartState(EntityStateType.EatPile, EatPileRoutine(pos, new List<Vector3>() {thisPos, pos}), () =>
            {
                MoveSpeed = 1;
                RotateSpeed = 10;
                Bitting = null;
                GetComponentInChildren<Animator>().SetBool("IsBiting", false);
            });
        }
        else
        {
            StartState(EntityStateType.EatPile, EatPileRoutine(pos, new List<Vector3>() {thisPos, new Vector3(pos.x, thisPos.y, pos.z), pos}), () =>
            {
                MoveSpeed = 1;
                RotateSpeed = 10;
                Bitting = null;
                GetComponentInChildren<Animator>().SetBool("IsBiting", false);
            });
        }
        return true;
    }

    IEnumerator Think()
    {
        // The idle flight is awaited, so no new decision is made until it finishes.
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.4f, 1.2f));

            if (EntityState != EntityStateType.None && EntityState != EntityStateType.Idle)
                continue;
            if (CheckEatPile())
                continue;

            yield return StartCoroutine(IdleRoutine());
        }
    }

    /// <summary>
    /// Random x and z inside the graph bounds, at the height of the top level, so idle flights stay
    /// above every tile.
    /// </summary>
    public static Vector3 GetRandomShowUpPosition()
    {
        Bounds bounds = GameManager.Map.Graph.Bounds;
        return new Vector3(
            Random.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x), GameManager.Map.Graph.GetPosYByLevel(GameManager.Map.Graph.MaxLevel), 
            Random.Range(bounds.center.z - bounds.extents.z, bounds.center.z + bounds.extents.z));
    }

    /// <summary>
    /// A target is valid while its node has no shelter and holds an undisposed edible pile that no
    /// other gull has claimed. EatPileRoutine uses this as the flight's keep-going test and checks
    /// it again on arrival.
    /// </summary>
    bool CheckTargetValid(Vector3 target)
    {
        Node node = target.ToNode();
        return !node.HasShelter() && GameManager.Map.HasPileByPred(node, (p) =>
        {
            if(p.Disposed)
                return false;
            if (!p.ResourceEntry.Type.CanBeEat(this))
                return false;
            foreach (var s in GameManager.EntityManager.AllSeagulls)
            {
                if (s != this && s.Bitting == p)
                    return false;
            }

            return true;
        }); 
    }

    IEnumerator IdleRoutine()
    {
        List<Vector3> path = new List<Vector3>();
        path.Add(transform.position);
        path.Add(GetRandomShowUpPosition());

        yield return BeginFollowPath(path);
        yield return new WaitForSeconds(1);
    }

    IEnumerator EatPileRoutine(Vector3 pilePos, List<Vector3> pathToPile)
    {
        MoveSpeed = 4;
        RotateSpeed = 25;
        yield return BeginFollowPath(pathToPile, () => CheckTargetValid(pilePos));

        if (!CheckTargetValid(pilePos))
            yield break;
        
        // The pile is looked up again at the node actually reached, so it may differ from the one
        // the path was aimed at.
        var node = GameManager.Map.Graph.Vector3ToNode(transform.position);
        var pile = GameManager.Map.GetPileByPred(node, (p) => p.ResourceEntry.Type.CanBeEat(this));
        if (pile == null)
            yield break;

        Bitting = pile;
        GetComponentInChildren<Animator>().SetBool("IsBiting", true);
        float eatTime = 0;
        var config = ItemConfig.Get(pile.ResourceEntry.Type);
        float toEatTime = Random.Range(5f, 10f);

        // Landing on the pile alone restores 10 Hp.
        Hp += 10;

        // Every 5 to 10 seconds one unit is eaten, and Hp rises by HungerDec plus ThirstyDec plus
        // 10; with 4 and 2 that is 16 per unit. The loop ends when the pile is empty, disposed or
        // inactive, or when the gull is Defeated.
        while (pile.ResourceEntry.Count > 0 && !pile.Disposed && pile.gameObject.activeSelf)
        {
            yield return null;
            if (Defeated || pile.Disposed)
                break;
            eatTime += Time.deltaTime;
            if (eatTime > toEatTime)
            {
                eatTime = 0;
                toEatTime = Random.Range(5f, 10f);
                pile.ResourceEntry.Count -= 1;

                Hp += config.HungerDec + config.ThirstyDec + 10;
                GameManager.ItemManager.Refresh();
            }
        }

        // The gull that empties the pile removes it from the map and disposes it; the Disposed
        // check keeps it from being removed twice.
        if (pile.ResourceEntry.Count == 0 && !pile.Disposed)
        {
            GameManager.Map.RemovePile(pile);
            pile.Dispose();
            
        }

        // Pirates whose Attacking target is this gull end their state once the gull stops eating.
        foreach (var pirate in GameManager.EntityManager.AllPirates.Where(p => p.Attacking == this))
        {
            pirate.StopCurrentState();
        }

        if (Defeated)
        {
            OnDefeated();
        }

        Bitting = null;
        GetComponentInChildren<Animator>().SetBool("IsBiting", false);
    }

    /// <summary>
    /// Costs 20 Hp and clears Defeated after 20 to 40 seconds. Until then CheckEatPile refuses, so
    /// the gull only idles while Update keeps draining its Hp.
    /// </summary>
    void OnDefeated()
    {
        Hp -= 20;
        this.StartCoroutine(Utils.DelayDo(() => { Defeated = false; }, Random.Range(20f, 40f)));
    }
}
