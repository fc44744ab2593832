/*
 * Marks what lies on a quarter's border: nothing, a fence, or stairs.
 */
namespace Assets.Script
{
    public enum QuarterBorderTag
    {
        None,
        Fence,
        UpStairs,
        DownStairs
    }
}
