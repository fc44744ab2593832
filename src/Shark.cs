/*
 * Drives a shark entity through a Think loop polled every 0.4 to 0.8 seconds. A surfaced shark
 * with no state first tries a night attack on land straight toward the map centre, then an attack
 * on a drowning pirate. Failing both, it swims to a random deep-water point, and it dives out of
 * sight after repeated failures to find one. A diving shark waits, then resurfaces at a random
 * deep-water node only if the count of surfaced sharks allows it. Attacks drain the target's Hp
 * over time, each Defeated outcome costs 20 Hp, and at zero the shark dies and may place location
 * 16 on nearby land.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Random = UnityEngine.Random;

public class Shark : Entity
{
    /// <summary>
    /// Land tile this shark is chewing; CheckTargetValid rejects a tile that another shark holds
    /// here.
    /// </summary>
    public Location Bitting;
    /// <summary>
    /// True from the end of Dive until the shark resurfaces in Think.
    /// </summary>
    public bool Diving = false;
    /// <summary>
    /// Seconds that MoveVertically takes to rise or sink.
    /// </summary>
    public float SharkAppearTime = 2f;
    public float SharkMoveDis = 2f;
    /// <summary>
    /// Hp removed per second from a pirate or land tile; with SharkAttackTime 10, one attack
    /// removes at most 4 x 10 = 40 Hp.
    /// </summary>
    public float SharkAttack = 4;
    public float SharkAttackTime = 10;

    private void Awake()
    {
        MoveSpeed = 1f;
        RotateSpeed = 10f;
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(Think());
    }

    bool CheckAttackPirate()
    {
        // Half of all polls skip pirates.
        if (Random.Range(0f, 1f) < 0.5f)
            return false;

        if (Defeated)
            return false;

        // Attacks the first drowning pirate reachable through water or deep water; pirates it
        // cannot reach are skipped.
        foreach (var pirate in GameManager.EntityManager.AllPirates.Where((p) => p.EntityState == EntityStateType.Drown))
        {
            List<Vector3> path = GameManager.Map.GetPathToNear(transform.position, pirate.transform.position,
                Tag.DeepWater | Tag.Water);
            if(path.Count == 0)
                continue;
            StartState(EntityStateType.AttackEntity, AttackPirateRoutine(pirate, path), () =>
            {
                MoveSpeed = 1f;
                RotateSpeed = 10f;
                GetComponentInChildren<Animator>().SetBool("IsBiting", false);
            });

            return true;
        }
        return false;
    }

    bool CheckAttackLandDirect()
    {
        if(Defeated)
            return false;
        // Land attacks happen only at night, in about 40 percent of polls, and only while there
        // are at least 3 level-0 land tiles.
        if (!GameManager.Main.IsNight)
            return false;

        if (Random.Range(0f, 1f) < 0.6f)
            return false;

        if (GameManager.Map.Level0LandCount < 3)
            return false;

        // Aims at the centre of the graph bounds. The raycast path runs over water tiles, and dest
        // is where it stops; it is attacked only if it holds land.
        Quaternion dir = Quaternion.LookRotation(GameManager.Map.Graph.Bounds.center - transform.position);

        Node dest;
        var path = GameManager.Map.GetRaycastPath(transform.position, dir.eulerAngles.y, Tag.Water | Tag.DeepWater, out dest);
        Location land = GameManager.Map.GetLand(dest);
        if (land != null && path.Count > 0)
        {
            StartState(EntityStateType.AttackLand, AttackLandRoutine(land, path), () =>
            {
                MoveSpeed = 1f;
                RotateSpeed = 10f;
                Bitting = null;
                GetComponentInChildren<Animator>().SetBool("IsBiting", false);
            });
            return true;
        }

        return false;
    }


    IEnumerator Think()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(0.4f, 0.8f));
            var upSharkCount =
                GameManager.EntityManager.AllSharks.Count((s) => s.Diving == false);
            // A diving shark waits another 10 to 20 seconds, then recounts surfaced sharks. It
            // rises while that count is at most ActiveSharkCount, e.g. with a limit of 3 and 3
            // sharks up it still rises. If no deep-water node exists, it stays down and retries on
            // the next pass.
            if (Diving)
            {
                yield return new WaitForSeconds(Random.Range(10f, 20f));
                upSharkCount =
                    GameManager.EntityManager.AllSharks.Count((s) => s.Diving == false);
                if(upSharkCount > EntityGenerator.ActiveSharkCount())
                    continue;

                Vector3 pos;
                if (GetRandomShowUpPosition(out pos))
                {
                    // Moves to the new x and z while still underwater; MoveVertically then lifts
                    // it to the node's height.
                    this.transform.position = new Vector3(pos.x, this.transform.position.y, pos.z);
                    yield return MoveVertically(transform.position, pos);
                    Diving = false;
                }
                continue;
            }

            // Unlike the seagull, only None counts as free here.
            if (EntityState != EntityStateType.None)
                continue;
            if(CheckAttackLandDirect())
                continue;
            if(CheckAttackPirate())
                continue;
            yield return StartCoroutine(IdleRoutine());
        }
    }


    /// <summary>
    /// A land tile stays valid while it is undisposed and not held by another shark. It serves as
    /// the flight's keep-going test and is rechecked on arrival.
    /// </summary>
    bool CheckTargetValid(Location target)
    {
        if(target.Disposed)
            return false;
        foreach (var shark in GameManager.EntityManager.AllSharks)
        {
            if(shark != this && shark.Bitting == target)
                return false;
        }

        return true;
    }

    IEnumerator IdleRoutine()
    {
        // Failed picks do not yield, so up to 11 tries run in a single frame before the shark
        // dives.
        var tryCount = 0;
        while (true)
        {
            Bounds bounds = GameManager.Map.Graph.Bounds;
            var targetPos = new Vector3(Random.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x),
                GameManager.Map.Graph.InitialPos.y,
                Random.Range(bounds.center.z - bounds.extents.z, bounds.center.z + bounds.extents.z));

            // A point counts only if it lies in the graph, is deep water and has a path over
            // water.
            if (GameManager.Map.Graph.IsInGraph(targetPos))
            {
                if (GameManager.Map.HasTag(targetPos.ToNode(), Tag.DeepWater))
                {
                    var path = GameManager.Map.GetPath(transform.position, targetPos, Tag.DeepWater | Tag.Water);
                    if (path.Count > 0)
                    {
                        yield return BeginFollowPath(path);
                        yield return new WaitForSeconds(1f);
                        break;
                    }
                }
            }

            tryCount++;
            if(tryCount > 10)
            {
                yield return Dive();
                break;
            }
        }

    }

    IEnumerator AttackPirateRoutine(Pirate pirate, List<Vector3> path)
    {
        MoveSpeed = 4;
        RotateSpeed = 25;
        yield return BeginFollowPath(path);
        // The pirate may have died or left the Drown state during the swim.
        if(pirate.Die|| pirate.EntityState != EntityStateType.Drown)
            yield break;

        this.transform.LookAt(pirate.transform.position);

        float beginAttack = Time.time;
        GetComponentInChildren<Animator>().SetBool("IsBiting", true);
        // Damage stops after SharkAttackTime seconds, at pirate Hp 0, or when the shark is
        // Defeated or the pirate dies or stops drowning.
        while (pirate.Hp > 0 && (Time.time < beginAttack + SharkAttackTime))
        {
            yield return null;
            pirate.Hp -= Time.deltaTime * SharkAttack;

            if (Defeated || pirate.Die || pirate.EntityState != EntityStateType.Drown)
                break;
        }

        GetComponentInChildren<Animator>().SetBool("IsBiting", false);

        // Pirates fighting this shark end their state when the attack ends.
        foreach (var p in GameManager.EntityManager.AllPirates.Where(p => p.Attacking == this))
        {
            p.StopCurrentState();
        }

        if (Defeated)
        {
            OnDefeated();
        }
    }

    IEnumerator AttackLandRoutine(Location land, List<Vector3> path)
    {
        MoveSpeed = 3;
        RotateSpeed = 20;

        var target = land.transform.position;
        yield return BeginFollowPath(path, () => CheckTargetValid(land));
        if (!CheckTargetValid(land))
            yield break;

        this.transform.LookAt(target);

        float beginAttack = Time.time;
        // Claims the tile so that other sharks' CheckTargetValid rejects it.
        Bitting = land;
        GetComponentInChildren<Animator>().SetBool("IsBiting", true);
        while (land.Hp > 0 && (Time.time < beginAttack + SharkAttackTime))
        {
            yield return null;
            if(Defeated)
                break;
            if (land.Disposed)
                break;
            land.Hp -= Time.deltaTime * SharkAttack;
        }
        GetComponentInChildren<Animator>().SetBool("IsBiting", false);

        Bitting = null;
        foreach (var p in GameManager.EntityManager.AllPirates.Where(p => p.Attacking == this))
        {
            p.StopCurrentState();
        }

        // The tile is disposed only when its Hp went below zero.
        if (land.Hp < 0)
        {
            land.Dispose();
        }
        if (Defeated)
        {
            OnDefeated();
        }
    }

    /// <summary>
    /// Each call turns the shark 180 degrees about y, snaps it to from, and lerps it to to over
    /// SharkAppearTime. The final snap covers a zero or negative duration, where the loop never
    /// runs.
    /// </summary>
    IEnumerator MoveVertically(Vector3 from, Vector3 to)
    {
        transform.Rotate(new Vector3(0, 180, 0));
        transform.position = from;

        float time = 0;
        var originPos = transform.position;
        while (time < SharkAppearTime)
        {
            time += Time.deltaTime;
            transform.position = Vector3.Lerp(originPos, to, time / SharkAppearTime);
            yield return null;
        }

        transform.position = to;
    }

    /// <summary>
    /// Sinks to y -2.5, then sets Diving so that Think switches to its resurfacing branch.
    /// </summary>
    IEnumerator Dive()
    {
        yield return  MoveVertically(transform.position, new Vector3(transform.position.x, -2.5f, transform.position.z));
        Diving = true;
    }

    /// <summary>
    /// Picks a uniformly random deep-water node from the whole graph; returns false, with pos at
    /// zero, when there is none.
    /// </summary>
    bool GetRandomShowUpPosition(out Vector3 pos)
    {
        pos = Vector3.zero;
        List<Node> deepWaterNodes = GameManager.Map.Graph.GetNodes(n => GameManager.Map.HasTag(n, Tag.DeepWater)).ToList();
        if (deepWaterNodes.Count == 0)
            return false;
        pos = deepWaterNodes[Random.Range(0, deepWaterNodes.Count)].ToVector3();
        return true;
    }

    void OnDefeated()
    {
        // Each defeat costs 20 Hp. A surviving shark has Defeated cleared after 20 to 40 seconds,
        // while one at 0 or below dies.
        Hp -= 20;
        if (Hp > 0)
        {
            this.StartCoroutine(Utils.DelayDo(() => { Defeated = false; }, Random.Range(20f, 40f)));
        }
        else
        {
            Die = true;
            // Stopping coroutines first ends Think and the state routine; the delayed removal is
            // started afterwards so the stop does not cancel it.
            StopAllCoroutines();
            GameManager.EntityManager.Remove(this);

            // After 0.1 seconds, places location 16 on the nearest reachable empty land if there
            // is a path, then destroys the shark either way.
            StartCoroutine(Utils.DelayDo(() =>
            {
                Node dest;
                var path = GameManager.Map.GetPathToEmptyLand(transform.position, Tag.Land, out dest, true);
                if (path.Count > 0)
                {
                    Location location = Location.Load(LocationConfig.SharkBody);
                    location.transform.position = dest.ToVector3();
                    location.transform.eulerAngles = new Vector3(0, this.transform.eulerAngles.y, 0);
                    GameManager.Map.AddLocation(dest, location);
                }

                GameObject.DestroyImmediate(this.gameObject);
            }, 0.1f));
        }
    }
}
