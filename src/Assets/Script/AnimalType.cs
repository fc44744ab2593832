/*
 * Lists the animal kinds, Shark and Seagull, as enum values.
 */
using Newtonsoft.Json;

namespace Assets.Script
{
    public enum AnimalType
    {
        Shark,
        Seagull,
    }
}
