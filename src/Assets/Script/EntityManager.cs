/*
 * EntityManager tracks the scene's pirates, sharks and seagulls in one dictionary per registered
 * type, each keyed by id. Awake registers the three types and publishes itself as
 * GameManager.EntityManager. Ids come from one counter shared by every type, so they are unique
 * across types. Using a type that was never registered throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Script
{
    /// <summary>
    /// 在场景中管理所有的实体
    /// </summary>
    public class EntityManager : MonoBehaviour
    {
        private int lastId;

        public IEnumerable<Pirate> AllPirates { get { return All<Pirate>(); } }
        public IEnumerable<Shark> AllSharks { get { return All<Shark>(); } }
        public IEnumerable<Seagull> AllSeagulls { get { return All<Seagull>(); } }

        readonly Dictionary<Type, Dictionary<int, Entity>> allEntities = new Dictionary<Type, Dictionary<int, Entity>>();

        public int BabyCount;

        void Awake()
        {
            Register<Pirate>();
            Register<Shark>();
            Register<Seagull>();
            GameManager.EntityManager = this;
        }

        IEnumerable<T> All<T>() where T : Entity { return GetDict<T>().Values.Select(e => e as T); }
        public int Count<T>() where T : Entity { return GetDict<T>().Count; }

        /// <summary>
        /// 注册某一实体管理类型
        /// </summary>
        void Register<T>() where T : Entity
        {
            allEntities[typeof(T)] = new Dictionary<int, Entity>();
        }

        /// <summary>
        /// The lookup uses the static type argument, so Add or Remove called with a base type such
        /// as Entity finds no registered dictionary.
        /// </summary>
        Dictionary<int, Entity> GetDict<T>() where T : Entity { return allEntities[typeof(T)]; }

        /// <summary>
        /// 添加一个实体，id自动增长，并写回对应实体的id字段
        /// </summary>
        public void Add<T>(T e) where T : Entity
        {
            // Pre-increment makes the first id 1. Ids are never reused after Remove.
            int id = ++lastId;
            GetDict<T>()[id] = e;
            e.Id = id;
        }

        /// <summary>
        /// 移除一个实体，不负责删除gameobject
        /// </summary>
        public void Remove<T>(T e) where T : Entity
        {
            // Removing an id that is not present does nothing.
            GetDict<T>().Remove(e.Id);
        }
    }
}
