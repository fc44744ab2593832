using System.Collections.Generic;

namespace Assets.Script
{
    /// <summary>
    /// A table of configs of one kind, keyed by id (one table per config class).
    /// </summary>
    public class ConfigBase<T> : IConfig where T : ConfigBase<T>
    {
        private static readonly SortedDictionary<int, T> configs = new SortedDictionary<int, T>();

        public int Id { get; set; }

        /// <summary>
        /// Every config of the table, in id order.
        /// </summary>
        public static IEnumerable<T> Configs
        {
            get { return configs.Values; }
        }

        public static void Add(T config)
        {
            configs.Add(config.Id, config);
        }

        public static T Get(int id)
        {
            return configs[id];
        }

        /// <summary>
        /// An item id with a count, as the tables write costs and yields.
        /// </summary>
        public static KeyValuePair<int, int> pair(int item, int count)
        {
            return new KeyValuePair<int, int>(item, count);
        }
    }
}
