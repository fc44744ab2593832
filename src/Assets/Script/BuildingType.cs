/*
 * Enumerates the four building categories: resource, craft, structure and furniture.
 */
namespace Assets.Script
{
    public enum BuildingType
    {
        resource,
        craft,
        structure,
        furniture
    }
}
