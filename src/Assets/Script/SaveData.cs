/*
 * These plain data classes hold a saved world. Positions are stored as SerializableVector3 values
 * of three floats. SaveData gathers assets, piles, pirates, animals and babies in lists that start
 * empty, so none of them is null after construction. SaveHead keeps a save's file name and last
 * change time. ToPileInfo turns a live Pile into its saved form.
 */
using System;
using System.Collections.Generic;

namespace Assets.Script
{
    public class SerializableVector3
    {
        public float X;
        public float Y;
        public float Z;
    }

    public class GrowInfo
    {
        public int CurrentStage;
    }

    public class AssetInfo
    {
        /// <summary>
        /// The field name is used as spelled.
        /// </summary>
        public int TempalteId;
        public SerializableVector3 Position;
        public float Facing;
        public BuildingState BuildingState;

        public GrowInfo GrowInfo;

        /// <summary>
        /// Unlike SaveData's lists, these dictionaries start as null.
        /// </summary>
        public Dictionary<int,int> Store;
        public Dictionary<int,int> StoreLimit;

    }
    public class AnimalInfo
    {
        public AnimalType Type;
        public SerializableVector3 Position;
        public float Facing;
        public float Hp;

    }
    public class PileInfo
    {
        public ResourceEntry Resourece;
        public SerializableVector3 Position;
    }
    public class PirateInfo
    {
        public List<int> AppearanceData;
        public CharacterRender.sex Gender;
        public float Hp;
        public SerializableVector3 Position;
        /// <summary>
        /// Each new PirateInfo gets a fresh status and a freshly generated attribute set unless
        /// they are overwritten.
        /// </summary>
        public PirateStatus Status = new PirateStatus();
        public PirateAttr Attr = PirateAttr.Generate();
        public string Name;

        public ResourceEntry Carrying;
    }

    public class BabyInfo
    {
        public SerializableVector3 Position;
        public float Age;
    }

    public class SaveData
    {
        public bool IsNight;
        public float DayTimer;
        public int World;
        

        public int DayCount;
        public List<AssetInfo> Assets = new List<AssetInfo>();
        public List<PileInfo> Piles = new List<PileInfo>();
        public List<PirateInfo> Pirates = new List<PirateInfo>();
        public List<AnimalInfo> Animals = new List<AnimalInfo>();

        public List<BabyInfo> Babies = new List<BabyInfo>();
    }
    /// <summary>
    /// 存档的简要信息
    /// </summary>
    public class SaveHead
    {
        /// <summary>
        /// 文件名，决定存档分配到哪个槽位
        /// </summary>
        public string FileName;

        public DateTime LastChangedTime;
    }

    public static class DataTypeUtils
    {
        /// <summary>
        /// This extension copies the pile's resource entry and its world position, converted
        /// through Serialize.
        /// </summary>
        public static PileInfo ToPileInfo(this Pile pile)
        {
            return new PileInfo
            {
                Resourece = pile.ResourceEntry,
                Position = pile.transform.position.Serialize()
            };
        }
    }

}
