/*
 * LocationConfig describes each kind of placeable location and registers one entry per id through
 * Add when Init is called. An entry sets its type, name and flags, and lists its build cost as
 * pairs of an item id and a count made by pair. Fields an entry leaves unset keep their defaults:
 * build and interact times of 3, HpMax 100, CollectCount 1, and a place in the building list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script
{
    public class LocationConfig : ConfigBase<LocationConfig>
    {
        /// <summary>
        /// These ids are also referenced by name, so changing them shifts which entry those lookups
        /// find; the body entries at 15 to 17 continue the numbered sequence.
        /// </summary>
        public const int Tree = 3;
        public const int PirateBody = 15;
        public const int SharkBody = 16;
        public const int SeagullBody = 17;

        public LocationType Type;
        public string Name;
        /// <summary>
        /// This is the default animation parameter for entries that set none; the name is used
        /// exactly as spelled.
        /// </summary>
        public string PirateInteractAnimation = "IsIntereacting"; //交互动作名称
        public float BuildTime = 3f;//空白地块建造时间
        public float InteractingTime = 3f; //采集此资源花费的时间
        public bool HideLand;
        public float HpMax = 100f;
        public float SleepDecSpeed = 1.5f;
        /// <summary>
        /// Bills is empty by default; only Camp Fire, MeatRack and Workbench fill it.
        /// </summary>
        public int[] Bills = new int[] { };

        /// <summary>
        /// Each pair's key is an item id such as ItemConfig.Wood and its value is a count, so the
        /// empty default means no build cost.
        /// </summary>
        public KeyValuePair<int,int>[] BuildRes= new KeyValuePair<int,int>[] { };

        public bool ShowInBuildingList = true;
        public int CollectCount = 1;

        public bool BetweenTwoTrees;

        public bool TakeWater;

        public bool OnlyBuildOnLevel0;

        public bool CanNotActivate;

        public bool ShowStoragePanel;

        public BuildingType BuildingType;

        public static void Init()
        {
            Add(new LocationConfig
            {
                Id = 0,
                Type = LocationType.Facility,
                Name = "Camp Fire",
                PirateInteractAnimation = "IsTableing",
                Bills = new int[]{0,3},
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 4) },
                BuildingType = BuildingType.craft,
            });

            // The fishing rod hides the land under it and can be built only on level 0.
            Add(new LocationConfig
            {
                Id = 1,
                Type = LocationType.Facility,
                Name = "Fishing Rod",
                PirateInteractAnimation = "IsFishing",
                HideLand = true,
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 4), pair(ItemConfig.Rope, 1) },
                OnlyBuildOnLevel0 = true,
                BuildingType = BuildingType.resource,
            });

            Add(new LocationConfig
            {
                Id = 2,
                Type = LocationType.Land,
                Name = "Raft",
                BuildRes = new KeyValuePair<int,int>[] { pair(ItemConfig.Wood,2) },

                CanNotActivate = true,
                BuildingType = BuildingType.structure
            });

            Add(new LocationConfig
            {
                Id = Tree,
                Type = LocationType.Resource,
                Name = "Tree",
                PirateInteractAnimation = "IsTreeing",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 1) },
                BuildingType = BuildingType.resource,
            });

            Add(new LocationConfig
            {
                Id = 4,
                Type = LocationType.Storage,
                Name = "Storage Box",
                PirateInteractAnimation= "Active",

                BuildRes = new KeyValuePair<int,int>[] { pair(ItemConfig.Wood,6) },
                CanNotActivate = true,
                ShowStoragePanel=true,
                BuildingType = BuildingType.furniture
            });

            Add(new LocationConfig
            {
                Id = 5,
                Type = LocationType.Stair,
                Name = "Stair",
                BuildRes = new KeyValuePair<int,int>[] { pair(ItemConfig.Wood,8), pair(ItemConfig.Rope,3) },

                CanNotActivate = true,
                BuildingType = BuildingType.structure
            });

            // This entry is kept out of the building list and sets no BuildingType, so it takes
            // the enum's default value.
            Add(new LocationConfig
            {
                Id = 6,
                Type = LocationType.Resource,
                Name = "Tree_Hope",
                PirateInteractAnimation = "IsTreeing",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 3) },
                ShowInBuildingList = false,
            });
            // Needs two trees to stand between. Its third cost pair uses the literal item id 9
            // rather than a named ItemConfig constant.
            Add(new LocationConfig
            {
                Id = 7,
                Type = LocationType.Bed,
                Name = "Hammock",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 4), pair(ItemConfig.Rope, 2) ,pair(9,1)},
                BetweenTwoTrees = true,
                CanNotActivate = true,
                BuildingType = BuildingType.furniture
            });
                
            Add(new LocationConfig
            {
                Id = 8,
                Type = LocationType.Pillar,
                Name = "Pillar",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 10) },
                CanNotActivate = true,
                BuildingType = BuildingType.structure
            });
            Add(new LocationConfig
            {
                Id = 9,
                Type = LocationType.Resource,
                Name = "Flax",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 2) },
                BuildingType = BuildingType.resource

            });

            // Like the hammock, the meat rack must sit between two trees, and it sets a single
            // bill.
            Add(new LocationConfig
            {
                Id = 10,
                Type = LocationType.Facility,
                Name = "MeatRack",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 8), pair(ItemConfig.Rope, 1) },
                Bills = new int[] { 2 },
                BuildingType = BuildingType.craft,
                BetweenTwoTrees = true,
            });

            Add(new LocationConfig
            {
                Id = 11,
                Type = LocationType.Building,
                Name = "RainCollector",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 6),pair(ItemConfig.Rope,1) },
                CanNotActivate = true,
                ShowStoragePanel = true,
                BuildingType = BuildingType.resource
            });

            // Only the water tank sets TakeWater; like the rain collector and storage box, it
            // shows the storage panel.
            Add(new LocationConfig
            {
                Id = 12,
                Type = LocationType.Building,
                Name = "WaterTank",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 4) },
                TakeWater=true,
                CanNotActivate = true,
                ShowStoragePanel=true,
                BuildingType = BuildingType.resource
            });


            Add(new LocationConfig
            {
                Id=13,
                Type = LocationType.Facility,
                Name = "Workbench",
                Bills = new int[] { 1,4,5},
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 4) },
                BuildingType = BuildingType.craft
            });

            Add(new LocationConfig
            {
                Id = 14,
                Type = LocationType.Wall,
                Name = "Wall",
                BuildRes = new KeyValuePair<int, int>[] { pair(ItemConfig.Wood, 3),pair(ItemConfig.Rope,1) },
                CanNotActivate = true,
                BuildingType = BuildingType.structure
            });

            #region Animal

            // The three body entries set no BuildRes, so they cost nothing and are kept out of the
            // building list.
            Add(new LocationConfig
            {
                Id = PirateBody,
                Type = LocationType.Resource,
                Name = "PirateBody",
                ShowInBuildingList = false,
            });

            Add(new LocationConfig
            {
                Id = SharkBody,
                Type = LocationType.Resource,
                Name = "SharkBody",
                ShowInBuildingList = false,
            });

            Add(new LocationConfig
            {
                Id = SeagullBody,
                Type = LocationType.Resource,
                Name = "SeagullBody",
                ShowInBuildingList = false,
            });
            #endregion
        }
    }
}
