/*
 * Bit-flag terrain tags that can be combined with |. Obstacle is zero, so it stands for no flag
 * set.
 */
using System;

namespace Assets.Script
{
    [Flags]
    public enum Tag
    {
        Obstacle = 0,
        Land = 1,
        Water = 2,
        Building = 4,
        Blueprint = 8,
        DeepWater = 16,
        UpStairs = 32,
        DownStairs = 64,
        Pillar = 128
    }
}
