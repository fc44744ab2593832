using System;
using Random = UnityEngine.Random;

namespace Assets.Script
{
    /// <summary>
    /// A settler's nature: a need above its threshold makes the settler act on it, above its harm
    /// threshold it costs health; each need rises by its speed per second.
    /// </summary>
    [Serializable]
    public class PirateAttr
    {
        public float HungerThreshold = 50f;
        public float ThirstyThreshold = 50f;
        public float SleepyThreshold = 60f;

        public float HungerHarmThreshold = 85f;
        public float ThirstyHarmThreshold = 85f;
        public float SleepyHarmThreshold = 95f;

        public float HungerIncSpeed = 0.5f;
        public float ThirstyIncSpeed = 0.6f;
        public float SleepyIncSpeed = 0.4f;

        public float HpDropSpeedWhenDrown = 5f;

        /// <summary>
        /// A new settler: each value varied a little around the defaults.
        /// </summary>
        public static PirateAttr Generate()
        {
            return new PirateAttr
            {
                HungerThreshold = Random.Range(45f, 55f),
                ThirstyThreshold = Random.Range(45f, 55f),
                SleepyThreshold = Random.Range(55f, 65f),
                HungerHarmThreshold = Random.Range(80f, 90f),
                ThirstyHarmThreshold = Random.Range(80f, 90f),
                SleepyHarmThreshold = Random.Range(90f, 100f),
                HungerIncSpeed = Random.Range(0.4f, 0.6f),
                ThirstyIncSpeed = Random.Range(0.5f, 0.7f),
                SleepyIncSpeed = Random.Range(0.3f, 0.5f),
                HpDropSpeedWhenDrown = Random.Range(4f, 6f),
            };
        }
    }
}
