using System;

namespace Assets.Script
{
    /// <summary>
    /// A settler's needs: they rise with time and fall by eating, drinking and sleeping.
    /// </summary>
    [Serializable]
    public class PirateStatus
    {
        public float Hunger;
        public float Thirsty;
        public float Sleepy;

        /// <summary>
        /// Lowers a need by amount, never below zero.
        /// </summary>
        public static void Dec(ref float value, float amount)
        {
            value = Math.Max(0f, value - amount);
        }
    }
}
