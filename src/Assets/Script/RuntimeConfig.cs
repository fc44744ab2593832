namespace Assets.Script
{
    /// <summary>
    /// Health and falling numbers shared by every settler and seagull.
    /// </summary>
    public class RuntimeConfig
    {
        public float HpMax = 100f;
        /// <summary>Hp lost per second for each need past its harm threshold.</summary>
        public float HpDropSpeed = 1f;
        /// <summary>Hp regained per second while no need passes its threshold.</summary>
        public float HpIncSpeed = 1f;
        public float PirateFallDownTime = 1f;
        public float SeagullHpDropSpeed = 0.5f;
        public float SeagullFallDownTime = 2f;
    }
}
