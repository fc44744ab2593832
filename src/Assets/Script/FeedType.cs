/*
 * Lists feeding sources: none, carried items, or piles on land or in storage.
 */
using Newtonsoft.Json;

namespace Assets.Script
{
    public enum FeedType
    {
        None,
        UseCarry,
        PickUpPileFromLand,
        PickUpPileFromStorage,
    }
}
