/*
 * Drives one pirate's needs, health and player-issued actions. Each frame, Update raises hunger,
 * thirst and sleepiness unless the matching state is active, then either regenerates Hp or applies
 * CheckHarm, and calls OnDie when Hp reaches zero. Decisions run in a PirateAI coroutine started
 * in Start; the Force methods, Drown and FallDown hand that AI's routines to StartState with an
 * exit delegate that resets animator flags and links such as Attacking or Helping. Carried piles,
 * the InteractingLocation link and storage withdrawals are kept consistent through PickUp, Drop,
 * the InteractingLocation setter and FetchResource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Script
{
	public class Pirate : Entity
	{
		[Header("[Configuration]")]
		public PirateAttr PirateAttr;
		public bool IsBaby = false;
		
		[Space(20), Header("Component")]
		public Transform hpBar;
		public Transform CarryPoint;
		/// <summary>
		/// Animator layer looked up in Awake; Update sets its weight to 1 while carrying and 0
		/// otherwise.
		/// </summary>
		public int HoldItemLayerIndex;
		
		[Space(10), Header("State")]
		public PirateStatus PirateStatus;
		/// <summary>
		/// Backing field for InteractingLocation; assign through the property so the location's
		/// InteractingPirate back-link stays in step.
		/// </summary>
		public Location interactingLocation;
		public Pile Carrying;
		public Pirate Helping;
		public Location Feeding; // what a Feed state takes its load to
		
		private PirateAI ai;

		/// <summary>
		/// True only when the pirate is alive, carrying nothing and in none of the listed committed
		/// states; gates ForceAttack, ForceHelp, ForceFuck and CanAttack.
		/// </summary>
		public bool CanBeUnderControl
		{
			get
			{
				return this.Carrying == null && this.EntityState != EntityStateType.Eat && this.EntityState != EntityStateType.Drink && this.EntityState != EntityStateType.Attack && this.EntityState != EntityStateType.Drown && this.EntityState != EntityStateType.FallDown && this.EntityState != EntityStateType.Help && this.EntityState != EntityStateType.Fuck && !this.Die;
			}
		}

		/// <summary>
		/// All three needs strictly below their thresholds; a need exactly at its threshold counts
		/// as neither satisfied nor pressing, since IsHungry and its siblings use &gt;.
		/// </summary>
		public bool IsSatisfied
		{
			get
			{
				return this.PirateStatus.Thirsty < this.PirateAttr.ThirstyThreshold && this.PirateStatus.Hunger < this.PirateAttr.HungerThreshold && this.PirateStatus.Sleepy < this.PirateAttr.SleepyThreshold;
			}
		}

		public bool CanSleep
		{
			get
			{
				return this.Carrying == null;
			}
		}

		public Location InteractingLocation
		{
			get
			{
				return this.interactingLocation;
			}
			set
			{
				if (value == this.interactingLocation)
				{
					return;
				}
				// Release the old location only if it still points back at this pirate, so a
				// location claimed by another pirate keeps its claim; a blueprint caught in
				// Interacting falls back to WaitForPirate.
				if (this.interactingLocation != null && this.interactingLocation.InteractingPirate == this)
				{
					this.interactingLocation.InteractingPirate = null;
					if (this.interactingLocation.State == LocationState.Interacting && this.interactingLocation.IsBlueprint)
					{
						this.interactingLocation.State = LocationState.WaitForPirate;
					}
				}
				this.interactingLocation = value;
				if (this.interactingLocation != null)
				{
					this.interactingLocation.InteractingPirate = this;
				}
			}
		}

		/// <summary>
		/// Runs before Start, so ai and the animator are ready when Start launches Think.
		/// </summary>
		private void Awake()
		{
			MoveSpeed = 2f;
			RotateSpeed = 20f;
			Hp = GameManager.RuntimeConfig.HpMax;
			Animator = base.gameObject.GetComponentInChildren<Animator>();
			HoldItemLayerIndex = Animator.GetLayerIndex("HoldItem");
			
			ai = new PirateAI(this);
		}

		protected override void Start()
		{
			base.Start();
			StartCoroutine(ai.Think());
			// Both coroutines end when OnDie calls StopAllCoroutines.
			StartCoroutine(EveryHalfSecond());
		}

		/// <summary>
		/// The current state and all coroutines, the AI included, stop before Die is set and the
		/// pirate leaves EntityManager; any carried pile is dropped where the pirate stands.
		/// </summary>
		private void OnDie()
		{
			this.StopCurrentState();
			base.StopAllCoroutines();
			base.gameObject.GetComponentInChildren<Animator>().SetTrigger("IsDead");
			if (this.InteractingLocation != null)
			{
				this.InteractingLocation.InteractStop();
			}
			this.Die = true;
			GameManager.EntityManager.Remove<Pirate>(this);
			if (this.Carrying != null)
			{
				this.Drop(base.transform.position);
			}
			// Started after StopAllCoroutines, so this delayed cleanup runs alone; two seconds
			// later a body is placed on an empty land node if one is reached, then the pirate, its
			// HP bar and HUD are destroyed.
			base.StartCoroutine(Utils.DelayDo(delegate()
			{
				Node node;
				List<Vector3> pathToEmptyLand = GameManager.Map.GetPathToEmptyLand(base.transform.position, Tag.Land, out node, true);
				// With no path no body is placed, but the objects are still destroyed.
				if (pathToEmptyLand.Count > 0)
				{
					Location location = Location.Load(LocationConfig.PirateBody);
					location.transform.position = Utils.ToVector3(node);
					location.transform.eulerAngles = new Vector3(0f, base.transform.eulerAngles.y, 0f);
					GameManager.Map.AddLocation(node, location);
				}
				UnityEngine.Object.Destroy(base.gameObject);
				UnityEngine.Object.Destroy(HUDView.hpBar.gameObject);
				UnityEngine.Object.Destroy(HUDView.gameObject);
				GameManager.Main.DieCount++;
			}, 2f));
		}

		/// <summary>
		/// Counts needs past their harm thresholds (0 to 3) and drains HpDropSpeed per need per
		/// second. Eating, drinking or sleeping with exactly one harmful need, whichever it is,
		/// costs nothing; with two harmful needs while eating the loss is 2 × HpDropSpeed ×
		/// deltaTime.
		/// </summary>
		private void CheckHarm()
		{
			int harmfulNeeds = 0;
			if (this.PirateStatus.Hunger > this.PirateAttr.HungerHarmThreshold)
			{
				harmfulNeeds++;
			}
			if (this.PirateStatus.Thirsty > this.PirateAttr.ThirstyHarmThreshold)
			{
				harmfulNeeds++;
			}
			if (this.PirateStatus.Sleepy > this.PirateAttr.SleepyHarmThreshold)
			{
				harmfulNeeds++;
			}
			if ((this.EntityState == EntityStateType.Eat || this.EntityState == EntityStateType.Drink || this.EntityState == EntityStateType.Sleep) && harmfulNeeds == 1)
			{
				return;
			}
			this.Hp -= GameManager.RuntimeConfig.HpDropSpeed * harmfulNeeds * Time.deltaTime;
		}
		
		/// <summary>
		/// Compares the show flag for the pirate's level before and after each wait and toggles the
		/// model only on a change, whether the level's visibility or the pirate's level changed.
		/// </summary>
		private IEnumerator EveryHalfSecond()
		{
			while (true)
			{
				bool oldShow = GameManager.Map.IsShow(this.GetNode().Level);
				yield return new WaitForSeconds(0.5f);
				bool newShow = GameManager.Map.IsShow(this.GetNode().Level);
				if (newShow != oldShow)
				{
					GameManager.Map.SetModelActive(base.gameObject, newShow);
				}
			}
		}

		private void Update()
		{
			if (this.Carrying != null)
			{
				this.Animator.SetLayerWeight(this.HoldItemLayerIndex, 1f);
			}
			else
			{
				this.Animator.SetLayerWeight(this.HoldItemLayerIndex, 0f);
			}
			if (this.Die)
			{
				return;
			}
			// Each need rises only while its matching state is inactive; sleepiness rises twice as
			// fast at night, e.g. SleepyIncSpeed 1 over a 0.5 s frame at night adds 1.
			if (this.EntityState != EntityStateType.Eat)
			{
				this.PirateStatus.Hunger += this.PirateAttr.HungerIncSpeed * Time.deltaTime;
			}
			if (this.EntityState != EntityStateType.Drink)
			{
				this.PirateStatus.Thirsty += this.PirateAttr.ThirstyIncSpeed * Time.deltaTime;
			}
			if (this.EntityState != EntityStateType.Sleep)
			{
				this.PirateStatus.Sleepy += this.PirateAttr.SleepyIncSpeed * Time.deltaTime * (GameManager.Main.IsNight ? 2 : 1);
			}
			// pressingNeeds counts needs above their normal thresholds; Hp regenerates only with
			// none pressing and Hp below max, otherwise CheckHarm judges damage by the harm
			// thresholds.
			int pressingNeeds = 0;
			if (this.IsHungry())
			{
				pressingNeeds++;
			}
			if (this.IsThirsty())
			{
				pressingNeeds++;
			}
			if (this.IsSleepy())
			{
				pressingNeeds++;
			}
			if (pressingNeeds == 0 && this.Hp < GameManager.RuntimeConfig.HpMax)
			{
				this.Hp += GameManager.RuntimeConfig.HpIncSpeed * Time.deltaTime;
			}
			else
			{
				this.CheckHarm();
			}
			// Clamped to zero before dying; the Die flag set by OnDie makes later Updates stop
			// after the carry-layer weight.
			if (this.Hp < 0f)
			{
				this.Hp = 0f;
			}
			if (this.Hp <= 0f)
			{
				this.OnDie();
				return;
			}
			// Bar width is the Hp fraction, e.g. 40 of 100 gives x scale 0.4.
			this.hpBar.localScale = new Vector3(this.Hp / GameManager.RuntimeConfig.HpMax, 1f, 1f);
		}

		private void LateUpdate()
		{
			// Objects whose name contains "baby" leave DebugGoal untouched.
			if (!gameObject.name.Contains("baby"))
			{
				DebugGoal.SetPosition(0, base.transform.position);
			}
		}

		/// <summary>
		/// Searches land for any node other than the one under the pirate and forces a move there;
		/// if none is reachable nothing happens.
		/// </summary>
		public void LeaveCurrentLand()
		{
			Node currentNode = GameManager.Map.Graph.Vector3ToNode(base.transform.position);
			Node targetNode;
			List<Vector3> path = GameManager.Map.GetPath(base.transform.position, (Node node) => !node.Equals(currentNode), Tag.Land, out targetNode, true);
			if (path.Count > 0)
			{
				this.StartState(EntityStateType.ForceMoveTo, ai.ForceMoveToRoutine(path), null, null);
			}
		}
		
		/// <summary>
		/// Parents the pile to CarryPoint at zero offset so it moves with the pirate; FetchResource
		/// calls it only when Carrying is null.
		/// </summary>
		public void PickUp(Pile pile)
		{
			this.Carrying = pile;
			pile.transform.SetParent(this.CarryPoint);
			pile.transform.localPosition = Vector3.zero;
		}
		
		/// <summary>
		/// Expects a carried pile; it is disposed rather than dropped on the map.
		/// </summary>
		public void Throw()
		{
			this.StopCurrentState();
			Pile pile = this.Carrying;
			this.Carrying = null;
			pile.Dispose();
		}
		
		/// <summary>
		/// Releases any location before drowning so it is not left claimed; the exit delegate
		/// clears IsDrowning.
		/// </summary>
		public void Drown(Vector3 pos)
		{
			if (this.InteractingLocation != null)
			{
				this.InteractingLocation.InteractStop();
			}
			this.StartState(EntityStateType.Drown, ai.DrownRoutine(pos), delegate()
			{
				Animator.SetBool("IsDrowning", false);
			}, null);
		}
		
		/// <summary>
		/// Same pattern as Drown, resetting the same IsDrowning flag on exit.
		/// </summary>
		public void FallDown()
		{
			if (this.InteractingLocation != null)
			{
				this.InteractingLocation.InteractStop();
			}
			this.StartState(EntityStateType.FallDown, ai.FallDownRoutine(), delegate()
			{
				this.Animator.SetBool("IsDrowning", false);
			}, null);
		}
		
		/// <summary>
		/// False when any pirate, this one included, is already attacking target.
		/// </summary>
		public bool CanAttack(Entity target)
		{
			return this.CanBeUnderControl && GameManager.EntityManager.AllPirates.All((Pirate p) => p.Attacking != target);
		}
		
		public void ForceAttack(Entity entity, Location land)
		{
			if (!this.CanBeUnderControl || land == null)
			{
				return;
			}
			// Set before StartState and cleared by the exit delegate along with both fighting
			// flags.
			this.Attacking = entity;
			this.StartState(EntityStateType.Attack, ai.AttackRoutine(entity, land), delegate()
			{
				this.Animator.SetBool("IsFightingBareHand", false);
				this.Animator.SetBool("IsFightingBareHand_SameFloor", false);
				this.Attacking = null;
			}, null);
		}

		/// <summary>
		/// Needs a land path to near the target; without one, Helping stays unset and no state
		/// starts.
		/// </summary>
		public void ForceHelp(Pirate pirate)
		{
			if (!this.CanBeUnderControl || pirate.Die)
			{
				return;
			}
			List<Vector3> pathToNear = GameManager.Map.GetPathToNear(base.transform.position, pirate.transform.position, Tag.Land);
			if (pathToNear.Count > 0)
			{
				this.Helping = pirate;
				StartState(EntityStateType.Help, ai.HelpRoutine(pirate, pathToNear), delegate()
				{
					this.Animator.SetBool("IsHelping", false);
					this.Helping = null;
				}, null);
			}
		}
		
		public void ForceFuck(Pirate fuckee)
		{
			if (!this.CanBeUnderControl || !fuckee.CanBeUnderControl)
			{
				return;
			}
			List<Vector3> pathToFuck = null;
			Node targetNode;
			// The predicate accepts a node this pirate can reach only if the partner also has a
			// land path to it, storing that path in pathToFuck; both pirates then start matched
			// routines, this one with true and the partner with false.
			List<Vector3> pathToFucker = GameManager.Map.GetPath(base.transform.position, delegate(Node node)
			{
				List<Vector3> path = GameManager.Map.GetPath(fuckee.transform.position, Utils.ToVector3(node), Tag.Land);
				if (path.Count > 0)
				{
					pathToFuck = path;
					return true;
				}
				return false;
			}, Tag.Land, out targetNode, true);
			if (pathToFucker.Count > 0 && pathToFuck != null)
			{
				this.StartState(EntityStateType.Fuck, this.ai.FuckRoutine(pathToFucker, true, fuckee), delegate()
				{
					this.Animator.SetBool("IsFuckingMale", false);
				}, null);
				fuckee.StartState(EntityStateType.Fuck, fuckee.ai.FuckRoutine(pathToFuck, false, this), delegate()
				{
					fuckee.Animator.SetBool("IsFuckingFemale", false);
				}, null);
			}
		}
		
		/// <summary>
		/// The location is saved before OnWorkStop clears InteractingLocation, so its storage can
		/// still be emptied into the pirate's hands.
		/// </summary>
		public void ForceStopInteract()
		{
			if (this.InteractingLocation == null)
			{
				return;
			}
			Location loc = this.InteractingLocation;
			this.OnWorkStop();
			StopCurrentState();
			if (loc.Storage != null)
			{
				this.FetchResourceFromStorage(loc.Storage);
			}
		}
		
		/// <summary>
		/// A zero count is ignored. A matching carried type absorbs the count, e.g. carrying 3 of
		/// type A and fetching 2 of A gives 5; a different type becomes a new pile, picked up if
		/// hands are empty or else dropped at the pirate's position.
		/// </summary>
		private void FetchResource(int type, int count)
		{
			if (count == 0)
			{
				return;
			}
			if (this.Carrying != null && this.Carrying.ResourceEntry.Type == type)
			{
				this.Carrying.ResourceEntry.Count += count;
				return;
			}
			Pile pile = Pile.Add(type, count);
			if (this.Carrying == null)
			{
				this.PickUp(pile);
				return;
			}
			GameManager.Map.DropPile(pile, base.transform.position);
		}
		
		/// <summary>
		/// Takes only the first resource entry and passes on the count the storage reports removed;
		/// an empty store does nothing.
		/// </summary>
		private void FetchResourceFromStorage(Storage storage)
		{
			ResourceEntry resourceEntry = storage.Store.Resources.FirstOrDefault<ResourceEntry>();
			if (resourceEntry == null)
			{
				return;
			}
			int removedCount = storage.Remove(resourceEntry.Type, resourceEntry.Count);
			this.FetchResource(resourceEntry.Type, removedCount);
			GameManager.ItemManager.Refresh();
		}
		
		/// <summary>
		/// The cutoff is rolled between 0 and 30% of the threshold on each call, e.g. threshold 100
		/// and roll 0.2 ends eating once Hunger drops below 20.
		/// </summary>
		public bool IsEatFull()
		{
			return this.PirateStatus.Hunger < this.PirateAttr.HungerThreshold * UnityEngine.Random.Range(0f, 0.3f);
		}

		public bool IsDrinkFull()
		{
			return this.PirateStatus.Thirsty < this.PirateAttr.ThirstyThreshold * UnityEngine.Random.Range(0f, 0.3f);
		}

		public bool IsRestFull()
		{
			return this.PirateStatus.Sleepy < this.PirateAttr.SleepyThreshold * UnityEngine.Random.Range(0f, 0.3f);
		}

		public bool IsHungry()
		{
			return this.PirateStatus.Hunger > this.PirateAttr.HungerThreshold;
		}

		public bool IsThirsty()
		{
			return this.PirateStatus.Thirsty > this.PirateAttr.ThirstyThreshold;
		}

		public bool IsSleepy()
		{
			return this.PirateStatus.Sleepy > this.PirateAttr.SleepyThreshold;
		}
		
		/// <summary>
		/// Expects a carried pile; the map takes it at pos and Carrying is cleared.
		/// </summary>
		public void Drop(Vector3 pos)
		{
			GameManager.Map.DropPile(this.Carrying, pos);
			this.Carrying = null;
		}

		/// <summary>
		/// Clears every work animation flag and, through the InteractingLocation setter, releases
		/// the location.
		/// </summary>
		public void OnWorkStop()
		{
			Animator.SetBool("IsIntereacting", false);
			Animator.SetBool("IsFishing", false);
			Animator.SetBool("IsTableing", false);
			Animator.SetBool("IsTreeing", false);
			this.InteractingLocation = null;
		}

		/// <summary>
		/// Storage is emptied first; a Resource location counts collections and disposes itself
		/// when the count equals its configured CollectCount, e.g. on the third completion for
		/// CollectCount 3.
		/// </summary>
		public void CompleteInteract(Location loc)
		{
			if (loc.Storage != null)
			{
				this.FetchResourceFromStorage(loc.Storage);
			}
			if (loc.LocationType == LocationType.Resource)
			{
				loc.CollectCount++;
				if (loc.CollectCount == loc.Config.CollectCount)
				{
					loc.Dispose();
				}
			}
		}
	}
}
