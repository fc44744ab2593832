using System;
using System.Collections.Generic;

/// <summary>
/// 建造需要的资源 可生产的资源
/// </summary>
[Serializable]
public class Resource
{
    public List<ResourceEntry> Resources = new List<ResourceEntry>();
}

/// <summary>
/// 资源实体
/// </summary>
[Serializable]
public class ResourceEntry
{
    public int Type;
    public int Count;
}
