/*
 * Starts a game, sets settlers' need values or health directly against their thresholds, advances
 * the world frame by frame or by waits through Runner, and checks states, health, storage and the
 * map. Settlers() rereads the live settler list on each call, so an index refers to whoever is
 * alive at that moment.
 */
using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

// Needs: settlers act on a need once it passes its threshold, unmet needs cost health, met
// ones restore it, and a settler at zero health dies and leaves a body.
public class NeedsTests
{
    /// <summary>
    /// Builds a new array on each call, so after a death the array is one shorter, as the last test
    /// checks.
    /// </summary>
    static Pirate[] Settlers()
    {
        return GameManager.EntityManager.AllPirates.ToArray();
    }

    [Fact]
    public void ASleepySettlerSleepsInTheHammockAndAThirstyOneDrinksFromTheWaterTank()
    {
        Game.Start();
        GameManager.Main.SetAutoSave(false); // no save when the day turns
        var hammock = Game.Build(7, -1, -1, facing: 90);
        var tank = Game.Build(12, -1, -2);
        tank.Storage.Add(ItemConfig.Water, 10);
        // Single throws unless the new game holds exactly one water pile. With that pile gone, any
        // drop in the tank's water can only come from drinking.
        var pile = GameManager.Map.GetAllPiles().Single(p => p.ResourceEntry.Type == ItemConfig.Water);
        GameManager.Map.RemovePile(pile); // the tank is the only water
        pile.Dispose();
        var sleeper = Settlers()[0].PirateStatus;
        var drinker = Settlers()[1].PirateStatus;
        var sleeperAttr = Settlers()[0].PirateAttr;
        var drinkerAttr = Settlers()[1].PirateAttr;
        // One below threshold, so each need has to rise before the settler may act. The value
        // recorded when the state starts shows whether the settler waited.
        sleeper.Sleepy = sleeperAttr.SleepyThreshold - 1;
        drinker.Thirsty = drinkerAttr.ThirstyThreshold - 1;
        // -1 marks a state not yet seen. The loop stops once each need has dropped below the value
        // recorded when its state began, or after 600 frames.
        float fellAsleepAt = -1, beganDrinkingAt = -1;
        for (int frame = 0; frame < 20 * 30 && !(sleeper.Sleepy < fellAsleepAt && drinker.Thirsty < beganDrinkingAt); frame++)
        {
            Runner.Frame();
            if (fellAsleepAt < 0 && Settlers()[0].EntityState == EntityStateType.Sleep)
            {
                fellAsleepAt = sleeper.Sleepy;
            }
            if (beganDrinkingAt < 0 && Settlers()[1].EntityState == EntityStateType.Drink)
            {
                beganDrinkingAt = drinker.Thirsty;
            }
        }
        // Neither acts before its need passes its threshold.
        Assert.True(fellAsleepAt > sleeperAttr.SleepyThreshold, "fell asleep at " + fellAsleepAt);
        Assert.True(beganDrinkingAt > drinkerAttr.ThirstyThreshold, "began drinking at " + beganDrinkingAt);
        // The sleeper's animator sits under the hammock's spring slot, so it sleeps in that
        // hammock.
        Assert.Equal(hammock.transform.Find("Model/Spring/Slot"), Settlers()[0].Animator.transform.parent);
        Assert.True(sleeper.Sleepy < fellAsleepAt);
        // TryRemove reports the stored count here without taking it, as the storage test shows.
        // Fewer than the 10 added means water left the tank.
        Assert.True(tank.Storage.TryRemove(ItemConfig.Water) < 10, "nobody drank from the tank");
        Assert.True(drinker.Thirsty < beganDrinkingAt);
        Assert.Empty(Runner.Errors);
    }

    [Fact]
    public void SleepinessRisesTwiceAsFastAtNight()
    {
        Game.Start();
        var status = Settlers()[0].PirateStatus;
        float[] rise = new float[2];
        for (int night = 0; night < 2; night++)
        {
            // Zeroing dayTimer gives both measurements the same starting timer value while IsNight
            // is forced.
            GameManager.Main.IsNight = night == 1;
            GameManager.Main.dayTimer = 0;
            float before = status.Sleepy;
            Runner.Wait(2);
            rise[night] = status.Sleepy - before;
        }
        // Compared to three decimals, so a rise of 0.2 by day must be 0.4 by night.
        Assert.Equal(2 * rise[0], rise[1], 3);
    }

    [Fact]
    public void NeedsPastTheirHarmThresholdCostHealthAndMetNeedsRestoreIt()
    {
        Game.Start();
        Pirate hurt = Settlers()[0], well = Settlers()[1];
        hurt.PirateStatus.Sleepy = hurt.PirateAttr.SleepyHarmThreshold + 1; // no hammock to sleep in
        // At half health, the other settler is expected to regain HpIncSpeed for each unit waited:
        // with a speed of 5, 50 becomes 60.
        well.Hp = 50;
        Runner.Wait(2);
        // Expected from full health: with a drop speed of 5, 100 - 2 x 5 = 90, checked to one
        // decimal.
        Assert.Equal(100 - 2 * GameManager.RuntimeConfig.HpDropSpeed, hurt.Hp, 1);
        Assert.Equal(50 + 2 * GameManager.RuntimeConfig.HpIncSpeed, well.Hp, 1);

        // A need past its threshold but not its harm threshold neither costs nor restores.
        hurt.PirateStatus.Sleepy = hurt.PirateAttr.SleepyThreshold + 1;
        // Reads health after the first phase, so the one-second wait below must leave it
        // unchanged.
        float hp = hurt.Hp;
        Runner.Wait(1);
        Assert.Equal(hp, hurt.Hp, 3);
    }

    [Fact]
    public void ASettlerDiesAtZeroHealthAndLeavesABodyOnTheRaft()
    {
        Game.Start();
        var dying = Settlers()[0];
        // Hunger and thirst are both past harm while health is 1, so one wait drives health to
        // zero.
        dying.PirateStatus.Hunger = dying.PirateAttr.HungerHarmThreshold + 1;
        dying.PirateStatus.Thirsty = dying.PirateAttr.ThirstyHarmThreshold + 1;
        dying.Hp = 1;
        Runner.Wait(1);
        Assert.True(dying.Die);
        // The dead settler leaves the live list at once, while its object still exists.
        Assert.Single(Settlers());
        Runner.Wait(2.5f);
        // Compared with ==, so a destroyed Unity object reads as null after the further 2.5
        // waited.
        Assert.True(dying == null, "the settler is still there");
        // Exactly one body building, standing on a raft tile at its node. DieCount records the one
        // death.
        var body = GameManager.Map.AllBuildings.Single(l => l.Config.Id == LocationConfig.PirateBody);
        Assert.NotNull(GameManager.Map.GetLand(body.GetNode()));
        Assert.Equal(1, GameManager.Main.DieCount);
    }
}
