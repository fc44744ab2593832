/*
 * Checks the coroutine contract of StartState through a shared log. Work logs around a nested Step
 * that waits one game second, and the exit and cancel callbacks add their own entries, so the
 * log's order shows when each part ran. Forever never ends and serves as the replacing state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

// Entity.StartState on a settler of the game scene, driven frame by frame.
public class EntityStateTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with an empty log.
    /// </summary>
    readonly List<string> log = new List<string>();

    IEnumerator Work()
    {
        log.Add("begin");
        yield return Step();
        log.Add("end");
    }

    IEnumerator Step()
    {
        log.Add("step");
        yield return new WaitForSeconds(1);
        log.Add("stepped");
    }

    static IEnumerator Forever()
    {
        while (true)
        {
            yield return null;
        }
    }

    [Fact]
    public void AStateRunsAtOnceToItsFirstYieldAndExitsWhenItsRoutineEnds()
    {
        Game.Start();
        var pirate = GameManager.EntityManager.AllPirates.First();
        pirate.StartState(EntityStateType.Carry, Work(), () => log.Add("exit"), () => log.Add("cancel"));
        Assert.Equal(new[] { "begin", "step" }, log);
        Assert.Equal(EntityStateType.Carry, pirate.EntityState);

        // Half a second falls inside Step's one-second wait, so nothing new is logged yet.
        Runner.Wait(0.5f);
        Assert.Equal(2, log.Count);
        // At 1.5 seconds in all, the routine has finished and exit follows end.
        Runner.Wait(1);
        Assert.Equal(new[] { "begin", "step", "stepped", "end", "exit" }, log);
    }

    [Fact]
    public void ANewStateStopsTheRunningOneWithItsNestedRoutine()
    {
        Game.Start();
        var pirate = GameManager.EntityManager.AllPirates.First();
        pirate.StartState(EntityStateType.Carry, Work(), () => log.Add("exit"), () => log.Add("cancel"));
        Runner.Frame();
        pirate.StartState(EntityStateType.Fetch, Forever());
        // Starting Fetch runs the Carry state's exit and then its cancel at once. Because stepped
        // and end never appear, the nested Step was stopped as well.
        Assert.Equal(new[] { "begin", "step", "exit", "cancel" }, log);

        Runner.Wait(2);
        Assert.Equal(4, log.Count);
        Assert.Equal(EntityStateType.Fetch, pirate.EntityState);
    }
}
