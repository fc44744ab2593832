/*
 * Combines Tag flags into navigation masks: land for pirates, water kinds for sharks, deep water
 * when idle.
 */
using UnityEngine;

namespace Assets.Script
{
	public class NavTag
	{
		public const Tag PirateNavTag = Tag.Land;
		public const Tag All = Tag.Land | Tag.Water | Tag.Building | Tag.Blueprint | Tag.DeepWater;
		public const Tag SharkNavTag = Tag.Water | Tag.DeepWater;
		public const Tag SharkIdleNavTag = Tag.DeepWater;
	}
}
