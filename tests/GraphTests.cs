using System.Linq;
using Assets.Script;
using UnityEngine;
using Xunit;

// Path finding as the settlers ask the map for it (Tag.Land is a settler's nav mask).
public class GraphTests
{
    [Fact]
    public void SettlersWalkRoundAWall()
    {
        Game.Start();
        Game.Build(14, -1, 0, facing: 90); // a wall between (-1, 0) and (0, 0)
        var path = GameManager.Map.GetPath(Game.At(-1, 0), Game.At(0, 0), Tag.Land);
        Assert.Equal(Game.At(0, 0), path.LastOrDefault());
        Assert.True(path.Count > 2, "the path steps straight through the wall");
    }

    [Fact]
    public void SettlersFindNoPathAcrossWater()
    {
        Game.Start();
        Game.Build(2, 3, 0); // a raft tile with one tile of sea between it and the raft
        Assert.Empty(GameManager.Map.GetPath(Game.At(1, 0), Game.At(3, 0), Tag.Land));
        Assert.NotEmpty(GameManager.Map.GetPath(Game.At(1, 0), Game.At(3, 0), Tag.Land | Tag.Water));
    }

    [Fact]
    public void AStairLeadsToTheFloorAbove()
    {
        Game.Start();
        Game.Build(2, -1, -2, level: 1);
        var from = Game.At(-1, 1);
        var to = Game.At(-1, -2, 1);
        Assert.Empty(GameManager.Map.GetPath(from, to, Tag.Land));

        Game.Build(5, -1, -1); // a stair beside the floor
        var path = GameManager.Map.GetPath(from, to, Tag.Land);
        int up = path.FindIndex(p => p.y > 5);
        Assert.True(up > 0, "no path up");
        Assert.Equal(Game.At(-1, -1), path[up - 1]);
        Assert.Equal(Game.At(-1, -1, 1), path[up]);

        GameManager.Map.GetBuilding(Game.At(-1, -1).GetNode()).Dispose(); // the stair taken down
        Assert.Empty(GameManager.Map.GetPath(from, Game.At(-1, -1, 1), Tag.Land));
    }

    // A 5 x 5 graph at the origin, every node with the tag.
    static Graph Grid(Tag tag)
    {
        var graph = new Graph(5, 5, Vector3.zero);
        for (int id = 0; id < 25; id++)
        {
            graph.AddNodeTag(id, (int)tag);
        }
        return graph;
    }

    [Fact]
    public void PathsAreTheShortest()
    {
        var graph = Grid(Tag.Land);
        Node found;
        graph.GetPath(new Vector3(0, 0, 4), (id, level) => id == 24 || id == 8, (int)Tag.Land, out found);
        Assert.Equal(24, found.NodeId); // from (0, 4): (4, 4), 4 steps straight, is nearer than (3, 1), 3 steps across

        for (int z = 1; z <= 3; z++)
        {
            graph.RemoveNodeTag(z * 5 + 2, (int)Tag.Land); // a block at x 2, z 1..3
        }
        var path = graph.GetPath(new Vector3(0, 0, 3), new Vector3(4, 0, 3), (int)Tag.Land);
        Assert.Equal(2 + 2 * Mathf.Sqrt(2), path.TotalWeight, 3); // round above, not below

        graph = Grid(Tag.Land);
        graph.RemoveNodeTag(21, (int)Tag.Land); // a block at (1, 4)
        path = graph.GetPath(new Vector3(4, 0, 3), new Vector3(0, 0, 4), (int)Tag.Land);
        Assert.Equal(5, path.TotalWeight, 3); // along z 3 and up, not up first and round the block
    }

    [Fact]
    public void ARayStopsAtTheEdgeOfTheGrid()
    {
        int to;
        Assert.Single(Grid(Tag.Water).GetRaycastPath(new Vector3(0, 0, 2), 270, (int)Tag.Water, out to)); // west from the left edge
        Assert.Equal(-1, to);
    }
}
