using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Item/count maps and the Resource lists that hold them.
/// </summary>
public static class ResourceUtils
{
    /// <summary>
    /// Count per item type; count picks another count from each entry.
    /// </summary>
    public static Dictionary<int, int> ToDict(this Resource resource, Func<ResourceEntry, int> count = null)
    {
        var dict = new Dictionary<int, int>();
        foreach (var entry in resource.Resources)
        {
            int value;
            dict.TryGetValue(entry.Type, out value);
            dict[entry.Type] = value + (count == null ? entry.Count : count(entry));
        }
        return dict;
    }

    /// <summary>
    /// Count per item type; count picks another count from each pair.
    /// </summary>
    public static Dictionary<int, int> ToDict(this IEnumerable<KeyValuePair<int, int>> pairs, Func<KeyValuePair<int, int>, int> count = null)
    {
        var dict = new Dictionary<int, int>();
        foreach (var kv in pairs)
        {
            int value;
            dict.TryGetValue(kv.Key, out value);
            dict[kv.Key] = value + (count == null ? kv.Value : count(kv));
        }
        return dict;
    }

    public static Resource ToResource(this IEnumerable<KeyValuePair<int, int>> pairs)
    {
        return new Resource
        {
            Resources = pairs.Select(kv => new ResourceEntry { Type = kv.Key, Count = kv.Value }).ToList()
        };
    }

    public static int GetCount(this Resource resource, int type)
    {
        return resource.Resources.Where(e => e.Type == type).Sum(e => e.Count);
    }

    public static ResourceEntry GetEntry(this Resource resource, int type)
    {
        return resource.Resources.Find(e => e.Type == type);
    }

    /// <summary>
    /// The entry of that type, added with count 0 if there is none.
    /// </summary>
    public static ResourceEntry TryAddAndGetEntry(this Resource resource, int type)
    {
        var entry = resource.GetEntry(type);
        if (entry == null)
        {
            entry = new ResourceEntry { Type = type, Count = 0 };
            resource.Resources.Add(entry);
        }
        return entry;
    }

    public static void RemoveEntry(this Resource resource, int type)
    {
        resource.Resources.RemoveAll(e => e.Type == type);
    }
}
