/*
 * Lists the level display modes: all, current, lower, higher, and All.
 */
using Newtonsoft.Json;

namespace Assets.Script
{
    public enum ShowLevelType
    {
        ShowAll,
        ShowCurrent,
        ShowLower,
        ShowHigher,
        All
    }
}
