/*
 * Drops two piles on a storage box's tile and checks that the box takes only the first item, up to
 * 10, leaving the rest as piles. It then traces the box's counts.
 */
using System.Linq;
using Assets.Script;
using Xunit;

public class StorageTests
{
    [Fact]
    public void AStorageBoxTakesOnlyItsFirstItemUpToItsLimit()
    {
        Game.Start();
        var box = Game.Build(4, -1, -1).Storage;
        var map = GameManager.Map;
        const int fish = 3;
        map.DropPile(new ResourceEntry { Type = fish, Count = 12 }, Game.At(-1, -1));
        map.DropPile(new ResourceEntry { Type = ItemConfig.Water, Count = 2 }, Game.At(-1, -1));
        Assert.Equal(10, box.TryRemove(fish));
        Assert.Equal(0, box.TryRemove(ItemConfig.Water));
        var left = map.GetPiles(Game.At(-1, -1).GetNode()).Select(p => p.ResourceEntry);
        Assert.Equal(new[] { (fish, 2), (ItemConfig.Water, 2) }, left.Select(e => (e.Type, e.Count)));

        // TryRemove and TryAdd only report: 10 held, 4 removed, room for 4, the last 6 removed,
        // none left.
        Assert.Equal(4, box.Remove(fish, 4));
        Assert.Equal(4, box.TryAdd(fish));
        Assert.Equal(6, box.Remove(fish, 10));
        Assert.Equal(0, box.TryRemove(fish));
    }
}
