namespace Assets.Script
{
    /// <summary>
    /// An item that piles, storages and settlers carry. Eating or drinking one unit lowers a
    /// settler's needs by HungerDec, ThirstyDec and SleepyDec.
    /// </summary>
    public class ItemConfig : ConfigBase<ItemConfig>
    {
        public const int Wood = 0;
        public const int Rope = 2;
        public const int Water = 5;

        public string Name;
        public bool CanStore;
        public float HungerDec;
        public float ThirstyDec;
        public float SleepyDec;

        public static void Init()
        {
            // from trees
            Add(new ItemConfig { Id = Wood, Name = "Wood", CanStore = true });
            // from flax
            Add(new ItemConfig { Id = 1, Name = "Flax", CanStore = true });
            // workbench: flax
            Add(new ItemConfig { Id = Rope, Name = "Rope", CanStore = true });
            // from the fishing rod
            Add(new ItemConfig { Id = 3, Name = "Fish", CanStore = true, HungerDec = 10 });
            // camp fire: fish and wood
            Add(new ItemConfig { Id = 4, Name = "Cooked Fish", CanStore = true, HungerDec = 30 });
            // camp fire: wood (boiled sea water)
            Add(new ItemConfig { Id = Water, Name = "Water", CanStore = true, ThirstyDec = 30 });
            // meat rack: fish
            Add(new ItemConfig { Id = 6, Name = "Dried Fish", CanStore = true, HungerDec = 20 });
            // from shark and seagull bodies
            Add(new ItemConfig { Id = 7, Name = "Meat", CanStore = true, HungerDec = 15 });
            // workbench: fish
            Add(new ItemConfig { Id = 8, Name = "Sushi", CanStore = true, HungerDec = 30 });
            // workbench: flax; the hammock needs one
            Add(new ItemConfig { Id = 9, Name = "Cloth", CanStore = true });
        }
    }
}
