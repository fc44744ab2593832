/// <summary>
/// Enumerates location kinds such as bed, resource, land, storage, facility and wall.
/// </summary>
public enum LocationType
{
    Building,
    Bed,
    Resource,
    Land,
    Storage,
    Pillar,
    Stair,
    Facility,
    Wall,
}
