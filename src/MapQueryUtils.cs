using System.Collections.Generic;
using System.Linq;
using Assets.Script;

public static class MapQueryUtils
{
    /// <summary>
    /// The living settlers standing on the location's node.
    /// </summary>
    public static List<Pirate> GetAbovePirates(Location location)
    {
        var node = location.GetNode();
        return GameManager.EntityManager.AllPirates.Where(p => !p.Die && p.GetNode().Equals(node)).ToList();
    }
}
