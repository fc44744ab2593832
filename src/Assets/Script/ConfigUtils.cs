namespace Assets.Script
{
    public static class ConfigUtils
    {
        private static bool inited;

        /// <summary>
        /// Fills the config tables and the runtime config on the first call; later calls do nothing.
        /// </summary>
        public static void Init()
        {
            if (inited)
            {
                return;
            }
            inited = true;

            ItemConfig.Init();
            BillConfig.Init();
            LocationConfig.Init();
            GameManager.RuntimeConfig = new RuntimeConfig();
        }
    }
}
