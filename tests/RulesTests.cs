/*
 * Plays the rules through the running game: needs rising and falling as settlers eat and drink, a
 * raft tile repaired batch by batch, and the support and shelter a node's neighbours give.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Script;
using Xunit;

// The rules the game's config and utility classes carry, played through the settlers' AI and the map.
public class RulesTests
{
    [Fact]
    public void NeedsRiseWithTimeAndFallByWhatIsEatenOrDrunk()
    {
        Game.Start();
        GameManager.Main.AutoSave = false;
        var settlers = GameManager.EntityManager.AllPirates.ToArray();
        var thirsty = settlers[0].PirateStatus;
        var hungry = settlers[1].PirateStatus;
        // Each settler has one pressing need and the other need at zero. Only one need drives each
        // settler, and the zeroed one can be seen rising.
        thirsty.Thirsty = 80;
        thirsty.Hunger = 0;
        hungry.Hunger = 80;
        hungry.Thirsty = 0;
        float water = ConfigBase<ItemConfig>.Get(ItemConfig.Water).ThirstyDec;
        int meals = 0;
        for (int frame = 0; frame < 40 * 30 && (thirsty.Thirsty > 0 || meals == 0); frame++)
        {
            float thirst = thirsty.Thirsty, hunger = hungry.Hunger;
            // Read before the frame: if hunger falls during it, the carried food's HungerDec is
            // the expected drop.
            var food = settlers[1].Carrying;
            float foodDec = food == null ? 0 : food.Config.HungerDec;
            UnityEngine.Runner.Frame();
            if (thirsty.Thirsty < thirst)
            {
                // A drink never takes a need below zero. Say thirst is 12 and ThirstyDec is 30:
                // the drop is 12 and thirst ends at 0.
                Assert.Equal(Math.Min(water, thirst), thirst - thirsty.Thirsty, 3);
            }
            if (hungry.Hunger < hunger)
            {
                Assert.Equal(Math.Min(foodDec, hunger), hunger - hungry.Hunger, 3);
                meals++;
            }
        }
        Assert.Equal(0f, thirsty.Thirsty);
        Assert.True(meals > 0, "the hungry settler never ate");
        Assert.True(thirsty.Hunger > 0 && hungry.Thirsty > 0, "needs did not rise");
        Assert.Empty(UnityEngine.Runner.Errors);
    }

    [Fact]
    public void ARaftIsRepairedInBatchesEachHealingItsShareOfTheCost()
    {
        Game.Start();
        // Damages the start tile to 10 hp and feeds it the 2 wood the settlers would bring, so
        // repair has its wood at once.
        var raft = GameManager.Map.GetLand(Game.At(-2, -2).GetNode());
        raft.Hp = 10;
        raft.OnRepair();
        raft.Feed(Pile.Add(ItemConfig.Wood, 2)); // what the settlers bring: the 2 wood of a raft, times the damage, rounded up
        // Records the pair (hp, wood held) only when it changes, starting before the first frame.
        var seen = new List<(float, int)> { (raft.Hp, raft.Storage.TryRemove(ItemConfig.Wood)) };
        // Trace: 2 wood held at 10 hp. One wood is taken, giving (10, 1). It heals 50 to reach 60
        // and the last wood is taken, giving (60, 0). That batch heals to 100, not 110. The loop
        // stops when repair ends or after 900 frames.
        for (int frame = 0; frame < 30 * 30 && raft.Repairing; frame++)
        {
            UnityEngine.Runner.Frame();
            var now = (raft.Hp, raft.Storage.TryRemove(ItemConfig.Wood));
            if (!now.Equals(seen.Last()))
            {
                seen.Add(now);
            }
        }
        // The raft's cost is 2 wood, its smallest batch 1 wood, which heals half; a batch is
        // taken as soon as the last one has healed.
        Assert.Equal(new[] { (10f, 2), (10f, 1), (60f, 0), (100f, 0) }, seen);
        Assert.Empty(UnityEngine.Runner.Errors);
    }

    [Fact]
    public void AFloorStandsOnAPillarBelowOrBesideIt()
    {
        Game.Start();
        Game.Build(8, -1, -1);
        // The pillar at (-1, -1) holds the level-1 node above it and its neighbour at (-1, -2),
        // but not (-1, 1), two cells away.
        Assert.True(Game.At(-1, -1, 1).GetNode().HasSupport());
        Assert.True(Game.At(-1, -2, 1).GetNode().HasSupport());
        Assert.False(Game.At(-1, 1, 1).GetNode().HasSupport());
        Assert.True(Game.At(-1, 1).GetNode().HasSupport()); // the raft floats
    }

    [Fact]
    public void AFloorAboveShelters()
    {
        Game.Start();
        Game.Build(2, -1, -2, level: 1);
        // A level-1 floor over (-1, -2) shelters that node. Its neighbour at (-1, -1) has no floor
        // above it.
        Assert.True(Game.At(-1, -2).GetNode().HasShelter());
        Assert.False(Game.At(-1, -1).GetNode().HasShelter());
    }
}
