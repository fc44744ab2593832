/*
 * Enumerates entity states; None is the zero default, and the rest cover movement, needs, work,
 * combat and pile handling.
 */
namespace Assets.Script
{
    public enum EntityStateType
    {
        None,
        ForceMoveTo,
        Idle,
        Eat,
        Drink,
        Sleep,
        Build,
        Interact,
        Attack,
        Help,
        Carry,
        Drown,
        FallDown,
        Repair,
        Demolish,
        MergePile,
        Feed,
        Fetch,
        Fuck,
        AttackLand,
        AttackEntity,
        EatPile,
    }
}
