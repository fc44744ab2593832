/*
 * Holds the recipe table that ConfigUtils.Init fills right after the item table. Each recipe is a
 * pair of item/count arrays keyed by item ids from ItemConfig, so Cooked Fish takes Fish (3) and
 * Wood (0) and gives Cooked Fish (4). Ids go into ConfigBase's sorted table, so Configs lists
 * recipes in id order.
 */
using System.Collections.Generic;

namespace Assets.Script
{
    /// <summary>
    /// A recipe a facility works: it takes Consume from its storage and puts Produce in.
    /// Named after its product, whose icon it shows.
    /// </summary>
    public class BillConfig : ConfigBase<BillConfig>
    {
        public string Name;
        /// <summary>
        /// Both arrays start empty rather than null, so a recipe that sets only one of them can
        /// still be looped over.
        /// </summary>
        public KeyValuePair<int, int>[] Consume = new KeyValuePair<int, int>[] { };
        public KeyValuePair<int, int>[] Produce = new KeyValuePair<int, int>[] { };

        /// <summary>
        /// Each Add puts a recipe into a SortedDictionary, which throws on a repeated id. A second
        /// call outside ConfigUtils's guard would therefore fail on id 0.
        /// </summary>
        public static void Init()
        {
            // camp fire
            Add(new BillConfig
            {
                Id = 0,
                Name = "Cooked Fish",
                Consume = new KeyValuePair<int, int>[] { pair(3, 1), pair(ItemConfig.Wood, 1) },
                Produce = new KeyValuePair<int, int>[] { pair(4, 1) },
            });

            // workbench
            Add(new BillConfig
            {
                Id = 1,
                Name = "Rope",
                Consume = new KeyValuePair<int, int>[] { pair(1, 2) },
                Produce = new KeyValuePair<int, int>[] { pair(ItemConfig.Rope, 1) },
            });

            // meat rack
            Add(new BillConfig
            {
                Id = 2,
                Name = "Dried Fish",
                Consume = new KeyValuePair<int, int>[] { pair(3, 2) },
                Produce = new KeyValuePair<int, int>[] { pair(6, 2) },
            });

            // camp fire
            Add(new BillConfig
            {
                Id = 3,
                Name = "Water",
                Consume = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 1) },
                Produce = new KeyValuePair<int, int>[] { pair(ItemConfig.Water, 2) },
            });

            // workbench
            Add(new BillConfig
            {
                Id = 4,
                Name = "Cloth",
                Consume = new KeyValuePair<int, int>[] { pair(1, 3) },
                Produce = new KeyValuePair<int, int>[] { pair(9, 1) },
            });

            // workbench
            Add(new BillConfig
            {
                Id = 5,
                Name = "Sushi",
                Consume = new KeyValuePair<int, int>[] { pair(3, 2) },
                Produce = new KeyValuePair<int, int>[] { pair(8, 1) },
            });
        }
    }
}
