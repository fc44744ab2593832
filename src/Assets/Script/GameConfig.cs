/*
 * Declares an empty class with no members.
 */
using UnityEngine;

namespace Assets.Script
{
    class GameConfig
    {
        
    }
}
