/*
 * Drives one pirate's autonomous behaviour. The Think coroutine wakes every 0.3 to 0.7 seconds
 * and, while the pirate is free or idle, runs an ordered list of check methods until one of them
 * starts a state. Each check searches the map for a target such as water, food, a bed, a
 * blueprint, a pile or a building. It claims that target through Occupy, InteractingLocation,
 * Feeding or the location's State, then passes a routine coroutine to pirate.StartState along with
 * callbacks that release the claim. Routines walk a path with BeginFollowPath, act on the target
 * over time and adjust pirate status or map resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Script
{
    class PirateAI
    {
        /// <summary>
        /// The controlled entity; every routine reads and writes its transform, Animator, status
        /// values, claims and carried pile.
        /// </summary>
        private readonly Pirate pirate;
        /// <summary>
        /// Checks tried in this order by ThinkOnce, and the first one to return true ends the pass.
        /// Earlier entries therefore take priority: thirst before hunger before sleep, putting down
        /// carried goods before any work, and wandering only when nothing else applies.
        /// </summary>
        private readonly Func<bool>[] thinkRoot;

        public PirateAI(Pirate pirate)
        {
            this.pirate = pirate;
            thinkRoot = new Func<bool>[]
            {
                CheckDrink,
                CheckEat,
                CheckSleep,
                CheckCarry,
                CheckBuildBuilding,
                CheckBuildLand,
                CheckInteract,
                CheckRepairLand,
                CheckDemolishLand,
                CheckDemolishBuilding,
                CheckDemolishWall,
                CheckMergePile,
                CheckFeed,
                CheckCleanPile,
                CheckIdle
            };
        }
        
        /// <summary>
        /// Pass-through to the pirate's carried pile. Null means empty hands, which most work
        /// checks require.
        /// </summary>
        public Pile Carrying { get { return pirate.Carrying; } set { pirate.Carrying = value; } }
        public Vector3 Position { get { return pirate.transform.position; } }

        /// <summary>
        /// Hungry with edible food in hand: walk to empty land, or failing that any land, and eat
        /// it there. Hungry with empty hands: first fetch 3 units from a reachable food pile, else
        /// 1 unit from a storage building holding food. Carrying something inedible returns false
        /// so later checks can deal with the load.
        /// </summary>
        public bool CheckEat()
        {
            if (!pirate.IsHungry()) return false;

            if (Carrying != null)
            {
                if (Utils.CanBeEat(Carrying.ResourceEntry.Type, pirate))
                {
                    Node node;
                    var path = GameManager.Map.GetPathToEmptyLand(Position, Tag.Land, out node);
                    if (path.Count > 0)
                    {
                        pirate.StartState(EntityStateType.Eat, EatRoutine(path));
                        return true;
                    }

                    // Fallback when no empty land is reachable: any node that has land is
                    // accepted, occupied or not.
                    path = GameManager.Map.GetPath(Position, (n) => GameManager.Map.GetLand(n) != null, Tag.Land, out node);
                    if (path.Count > 0)
                    {
                        pirate.StartState(EntityStateType.Eat, EatRoutine(path));
                        return true;
                    }
                }

                return false;
            }
            else
            {
                Pile pile;
                var pathToPile = GameManager.Map.GetPathToFoodPile(pirate, Tag.Land, out pile);
                if (pathToPile.Count > 0 && pile != null)
                {
                    // The pile is claimed before the state starts, and the callback passed to
                    // StartState clears the claim again.
                    pirate.Occupy = pile;
                    // The fetch only picks the food up. Eating happens on a later tick, when this
                    // method sees edible food in Carrying.
                    pirate.StartState(EntityStateType.Fetch, FetchRoutine(pile, pathToPile, 3), () => { pirate.Occupy = null; });
                    return true;
                }

                Node node;
                var path = GameManager.Map.GetPathToFoodStorage(pirate, Tag.Land, out node);
                // The out node is whatever the storage search reported, so both the building and
                // its Storage are checked before use.
                var building = GameManager.Map.GetBuilding(node);
                if (path.Count > 0 && building != null && building.Storage != null)
                {
                    pirate.InteractingLocation = building;
                    pirate.StartState(EntityStateType.Fetch, FetchFoodRoutine(building.Storage, path, 1), () => { pirate.InteractingLocation = null; });
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Thirst counterpart of CheckEat, with a different fallback order. With empty hands,
        /// drinking straight from a storage that holds water comes before fetching a drink pile. A
        /// carried drink is consumed only on empty land, with no any-land fallback. The callbacks
        /// lower the IsDrinking flag that the routines raise.
        /// </summary>
        public bool CheckDrink()
        {
            if (!pirate.IsThirsty()) return false;

            if (Carrying != null)
            {
                if (Utils.CanBeDrink(Carrying.ResourceEntry.Type, pirate))
                {
                    Node node;
                    List<Vector3> pathToLand = GameManager.Map.GetPathToEmptyLand(Position, Tag.Land, out node);
                    if (pathToLand.Count > 0)
                    {
                        pirate.StartState(EntityStateType.Drink, DrinkRoutine(pathToLand), () =>
                        {
                            pirate.Animator.SetBool("IsDrinking", false);
                        });
                        return true;
                    }
                }
                return false;
            }
            else
            {
                Node node;
                // The predicate accepts only storages that hold the Water item type.
                var pathToStorage = GameManager.Map.GetPathToStorage(pirate.transform.position, (t) => t == ItemConfig.Water, Tag.Land, out node);
                var building = GameManager.Map.GetBuilding(node);
                if (pathToStorage.Count > 0 && building != null && building.Storage != null)
                {
                    pirate.InteractingLocation = building;
                    pirate.StartState(EntityStateType.Drink, DrinkStorageWaterRoutine(pathToStorage, building.Storage), () => 
                    {
                        pirate.InteractingLocation = null;
                        pirate.Animator.SetBool("IsDrinking", false);
                    });
                    return true;
                }

                Pile pile;
                var pathToPile = GameManager.Map.GetPathToDrinkPile(pirate, Tag.Land, out pile);
                if (pathToPile.Count > 0 && pile != null)
                {
                    pirate.Occupy = pile;
                    // Runs under the Drink state but only picks the pile up. The sip loop runs on
                    // a later tick through the carried-drink branch above.
                    pirate.StartState(EntityStateType.Drink, FetchRoutine(pile, pathToPile, 3), () => { pirate.Occupy = null; });
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Needs the pirate to be sleepy and allowed to sleep. The scan of all buildings exits
        /// early when no bed exists at all, before any path search. The target is the nearest bed
        /// with no InteractingPirate, and the callback undoes what SleepRoutine changes: the
        /// animator flag, the animator's parent and the box collider.
        /// </summary>
        public bool CheckSleep()
        {
            if (!pirate.IsSleepy()) return false;
            if (!pirate.CanSleep) return false;
            if (GameManager.Map.AllBuildings.All(l => l.Config.Type != LocationType.Bed)) return false;
            Node bedNode;
            var path = GameManager.Map.GetPath(Position, (node) => 
            {
                Location location = GameManager.Map.GetBuilding(node);
                if (location == null || location.Config.Type != LocationType.Bed) return false;
                if (location.InteractingPirate != null) return false;
                return true;
            }, Tag.Land, out bedNode);
            var bed = GameManager.Map.GetBuilding(bedNode);
            if (path.Count > 0 && bed != null)
            {
                pirate.InteractingLocation = bed;
                pirate.StartState(EntityStateType.Sleep, SleepRoutine(bed, path), () => 
                {
                    pirate.OnWorkStop();
                    pirate.Animator.SetBool("IsSleeping", false);
                    pirate.Animator.transform.SetParent(pirate.transform);
                    pirate.gameObject.GetComponent<BoxCollider>().enabled = true;
                });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Clears piles that are in the way. A node qualifies if it holds a pile and also a
        /// building or blueprint, or if it holds more than one pile. Only the first pile on the
        /// found node is fetched, and the carried load is then placed elsewhere by CheckCarry on a
        /// later tick.
        /// </summary>
        public bool CheckCleanPile()
        {
            if (Carrying != null) return false;
            Node pileNode;
            var path = GameManager.Map.GetPath(Position, (node) => 
            {
                if (!GameManager.Map.HasPile(node)) return false;
                Location location = GameManager.Map.GetBuilding(node);
                if (location == null)
                    location = GameManager.Map.GetBlueprint(node);
                if (location != null) return true;
                if (GameManager.Map.GetPilesCount(node) > 1) return true;
                
                return false;
            }, Tag.Land, out pileNode);
            var pile = GameManager.Map.GetPiles(pileNode).FirstOrDefault();
            if (path.Count > 0 && pile != null)
            {
                pirate.Occupy = pile;
                pirate.StartState(EntityStateType.Fetch, FetchRoutine(pile, path, 0), () => { pirate.Occupy = null; });
                return true;
            }
            return false;
        }

        public bool CheckMergePile()
        {
            if (Carrying != null) return false;
            
            // Groups unclaimed, non-full piles by resource type and takes the first type with at
            // least two of them. Example: two unoccupied wood piles that are not full form a group
            // of 2, so a merge is attempted for wood.
            var toMerge = GameManager.Map.GetAllPiles().Where(p => p.Occupier == null && !p.IsFull)
                .GroupBy(p => p.ResourceEntry.Type)
                .FirstOrDefault(g => g.Count() > 1);
            if (toMerge == null) return false;

            Pile pile;
            // Walks to the nearest non-full pile of the chosen type. MergePileRoutine then looks
            // for the second one from there.
            var pathToPile = GameManager.Map.GetPathToPile(Position, Tag.Land, out pile, p => p.ResourceEntry.Type == toMerge.Key && !p.IsFull);
            if (pathToPile.Count > 0 && pile != null)
            {
                var land = GameManager.Map.GetLand(pile.GetNode());
                if (land != null)
                {
                    Log.Debug("MergePile pirate={0} land={1}", pirate.Id, land.gameObject.name);
                    pirate.Occupy = pile;
                    pirate.StartState(EntityStateType.MergePile, MergePileRoutine(pile, pathToPile), () => { pirate.Occupy = null; });
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// With something in hand, finds the nearest node where CanDrop accepts that resource type
        /// and starts CarryRoutine to put the load down there. Because this comes after the need
        /// checks, carried food or water is consumed first when the pirate needs it.
        /// </summary>
        public bool CheckCarry()
        {
            if (Carrying == null) return false;

            Node landNode;
            var path = GameManager.Map.GetPath(Position, (node) => GameManager.Map.CanDrop(node, Carrying.ResourceEntry.Type), Tag.Land, out landNode);
            var land = GameManager.Map.GetLand(landNode);
            if (path.Count > 0 && land != null)
            {
                Log.Debug("CheckCarry pirate={0} land={1}", pirate.Id, land.gameObject.name);
                pirate.StartState(EntityStateType.Carry, CarryRoutine(land, path));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Targets the nearest blueprint that stands on land, waits for a pirate and has no one
        /// interacting. Setting PirateClaimed keeps other pirates' searches from picking it. The
        /// last callback puts it back to WaitForPirate so it can be claimed again.
        /// </summary>
        public bool CheckBuildBuilding()
        {
            if (Carrying != null) return false;
            Node blueprintNode;
            var path = GameManager.Map.GetPath(Position, (node) => 
            {
                Location l = GameManager.Map.GetLand(node);
                if (l == null) return false;
                Location blueprint = GameManager.Map.GetBlueprint(node);
                if (blueprint == null) return false;
                if (blueprint.InteractingPirate != null) return false;
                if (blueprint.State == LocationState.WaitForPirate)
                    return true;
                return false;
            }, Tag.Land, out blueprintNode);
            if (path.Count > 0)
            {
                Location blueprint = GameManager.Map.GetBlueprint(blueprintNode);
                if (blueprint != null)
                {
                    Log.Debug("CheckBuildBuilding pirate={0} location={1}", pirate.Id, blueprint.gameObject.name);
                    blueprint.State = LocationState.PirateClaimed;
                    pirate.InteractingLocation = blueprint;
                    pirate.StartState(EntityStateType.Build, BuildRoutine(blueprint, path),
                                      () => { pirate.OnWorkStop(); },
                                      () => { blueprint.State = LocationState.WaitForPirate; });
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Land blueprints are tried in enumeration order rather than by distance, and the first
        /// reachable one is claimed. The path ends next to the blueprint, and the blueprint's own
        /// position is appended as the final waypoint.
        /// </summary>
        public bool CheckBuildLand()
        {
            if (Carrying != null) return false;
            var locations = GameManager.Map.AllBlueprints
                .Where(l => l.LocationType == LocationType.Land && l.State == LocationState.WaitForPirate && l.InteractingPirate == null);
            foreach(Location location in locations)
            {
                List<Vector3> path = GameManager.Map.GetPathToNear(Position, location.transform.position, Tag.Land);
                if (path.Count == 0) continue;
                path.Add(location.transform.position);
                Log.Debug("CheckBuildLand pirate={0} location={1}", pirate.Id, location.gameObject.name);
                location.State = LocationState.PirateClaimed;
                // Captured by the reset callback so that callback refers to this claimed
                // blueprint.
                Location targetLocation = location;
                pirate.InteractingLocation = location;
                pirate.StartState(EntityStateType.Build, BuildRoutine(location, path), 
                                  () => { pirate.OnWorkStop(); }, 
                                  () => { targetLocation.State = LocationState.WaitForPirate; });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the pirate to the work building that GetPathToWorkBuilding reports, claims it and
        /// runs InteractRoutine. The callback clears the building's interact state, and no reset
        /// callback is passed.
        /// </summary>
        public bool CheckInteract()
        {
            if (Carrying != null) return false;
            Node node;
            var pathToTarget = GameManager.Map.GetPathToWorkBuilding(Position, Tag.Land, out node);
            if (pathToTarget.Count > 0)
            {
                Location building = GameManager.Map.GetBuilding(node);
                Log.Debug("CheckInteract pirate={0} location={1}", pirate.Id, building.gameObject.name);
                pirate.InteractingLocation = building;
                building.State = LocationState.PirateClaimed;
                pirate.StartState(EntityStateType.Interact, 
                                  InteractRoutine(building, pathToTarget),
                                  () => { pirate.OnWorkStop(); building.ClearInteractState(); },
                                  null);
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Yields land blueprints that wait for materials on the four neighbouring Blueprint-tagged
        /// nodes of node. CheckFeed uses it so a land blueprint can be fed by a pirate standing
        /// beside it.
        /// </summary>
        IEnumerable<Location> GetNearToFeedLandBlueprint(Node node)
        {
            var nears = GameManager.Map.Graph.GetNearNodes4(node.NodeId, node.Level, (int)Tag.Blueprint);
            for (int i = 0; i < nears.Length; ++i)
            {
                Location l = GameManager.Map.GetBlueprint(nears[i].ToNode());
                if (l != null && l.LocationType == LocationType.Land && l.State == LocationState.WaitForFeed)
                {
                    yield return l;
                }
            }
        }

        /// <summary>
        /// Delivers materials to locations in WaitForFeed, exiting early when none wait. The
        /// path-search predicate does the real work. For each visited node it gathers the
        /// blueprint, building and land there plus adjacent waiting land blueprints, and asks
        /// TryFeedLocation whether the pirate can supply one: from its hands, a land pile or a
        /// storage.
        /// </summary>
        public bool CheckFeed()
        {
            if (GameManager.Map.AllLocations.All(l => l.State != LocationState.WaitForFeed)) return false;
            Pile feedPile = null;     
            Location feedTo = null;
            Location feedStorage = null;
            List<Vector3> pathToFeedSource = null;
            FeedType feedType = FeedType.None;
            Node feedNode;
            // The predicate has side effects. Every call overwrites feedType, and a successful
            // call also sets feedTo and the source fields. The check after the search relies on
            // the values left by the last call.
            var path = GameManager.Map.GetPath(Position, (node) => 
            {
                List<Location> locations = new List<Location>();
                Location l = GameManager.Map.GetBlueprint(node);
                if (l != null)
                {
                    locations.Add(l);
                }
                l = GameManager.Map.GetBuilding(node);
                if (l != null)
                {
                    locations.Add(l);
                }
                l = GameManager.Map.GetLand(node);
                if (l != null)
                {
                    locations.Add(l);
                }

                locations.AddRange(GetNearToFeedLandBlueprint(node));
                
                Location targetLocation = null;
                FeedType type = FeedType.None;
                Pile sourcePile = null;
                List<Vector3> sourcePath = null;
                Location sourceStorage = null;
                // Candidates are tried in order. One that does not wait, or waits but cannot be
                // fed, falls back to scanning the adjacent waiting land blueprints, and the first
                // feedable target ends the loop.
                foreach (Location candidate in locations)
                {
                    if (candidate.State == LocationState.WaitForFeed)
                    {
                        type = GameManager.Map.TryFeedLocation(pirate, candidate, out sourcePile, out sourcePath, out sourceStorage);
                        if (type != FeedType.None)
                        {
                            targetLocation = candidate;
                            break;
                        }
                    }

                    if (candidate.State != LocationState.WaitForFeed || type == FeedType.None)
                    {
                        foreach (Location nearBlueprint in GetNearToFeedLandBlueprint(node))
                        {
                            type = GameManager.Map.TryFeedLocation(pirate, nearBlueprint, out sourcePile, out sourcePath, out sourceStorage);
                            if (type != FeedType.None)
                            {
                                targetLocation = nearBlueprint;
                                break;
                            }
                        }
                        if (targetLocation != null) break;
                    }
                }

                // Keeps only the fields for the chosen source. UseCarry leaves pathToFeedSource as
                // it was because the goods are already in hand.
                switch (type)
                {
                    case FeedType.UseCarry:
                        feedTo = targetLocation;
                        feedStorage = null;
                        feedPile = null;
                        break;
                    case FeedType.PickUpPileFromLand:
                        feedTo = targetLocation;
                        feedPile = sourcePile;
                        feedStorage = null;
                        pathToFeedSource = sourcePath;
                        break;
                    case FeedType.PickUpPileFromStorage:
                        feedTo = targetLocation;
                        feedStorage = sourceStorage;
                        feedPile = null;
                        pathToFeedSource = sourcePath;
                        break;
                }
                feedType = type;
                return type != FeedType.None;
            }, Tag.Land, out feedNode);
            // Either the search found nothing, or the last evaluated node had no feedable target.
            if (path.Count == 0 || feedType == FeedType.None) return false;
            
            pirate.Feeding = feedTo;
            switch (feedType)
            {
                case FeedType.UseCarry:
                    pirate.StartState(EntityStateType.Feed,
                                      FeedRoutine(feedTo));
                    break;
                case FeedType.PickUpPileFromLand:
                    pirate.Occupy = feedPile;
                    pirate.StartState(EntityStateType.Feed,
                                      FeedRoutine(feedTo, feedPile, pathToFeedSource),
                                      () => { pirate.Occupy = null; });
                    break;
                case FeedType.PickUpPileFromStorage:
                    // Refuses to feed a storage from itself or from a location without a Storage.
                    // It also refuses to move goods between two finished storages, while a storage
                    // that is still a blueprint may be fed from another storage.
                    if (feedTo == feedStorage) return false;
                    if (feedStorage.Storage == null) return false;
                    if (feedTo.LocationType == LocationType.Storage && feedStorage.LocationType == LocationType.Storage && !feedTo.IsBlueprint) return false;
                    pirate.InteractingLocation = feedStorage;
                    pirate.StartState(EntityStateType.Feed,
                                      FeedRoutine(feedTo, feedStorage.Storage, pathToFeedSource),
                                      () => { pirate.InteractingLocation.ClearInteractState(); pirate.OnWorkStop(); });
                    break;
            }
            return true;
        }

        /// <summary>
        /// Targets the nearest land that is flagged Repairing, waits for a pirate and has no one
        /// interacting. The callback also clears Repairing and the interact state.
        /// </summary>
        public bool CheckRepairLand()
        {
            if (Carrying != null) return false;
            Node landNode;
            var path = GameManager.Map.GetPath(Position, (node) =>
            {
                Location l = GameManager.Map.GetLand(node);
                if (l == null) return false;
                if (l.InteractingPirate != null) return false;
                if (l.Repairing && l.State == LocationState.WaitForPirate)
                    return true;
                return false;
            }, Tag.Land, out landNode);
            var targetLand = GameManager.Map.GetLand(landNode);
            if (path.Count > 0 && targetLand != null)
            {
                Log.Debug("CheckRepairLand pirate={0} location={1}", pirate.Id, targetLand.gameObject.name);
                targetLand.State = LocationState.PirateClaimed;
                pirate.InteractingLocation = targetLand;
                pirate.StartState(EntityStateType.Repair, RepairRoutine(targetLand, path),
                                  () => { pirate.OnWorkStop(); targetLand.ClearInteractState(); targetLand.Repairing = false; });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same approach as CheckBuildLand, for lands marked Demolishing: enumeration order, the
        /// path ends beside the land, and the land's own position is appended.
        /// </summary>
        public bool CheckDemolishLand()
        {
            if (Carrying != null) return false;
            var locations = GameManager.Map.AllLands
                .Where(l => l.LocationType == LocationType.Land && l.State == LocationState.WaitForPirate && l.InteractingPirate == null && l.Demolishing);
            foreach (Location location in locations)
            {
                List<Vector3> path = GameManager.Map.GetPathToNear(Position, location.transform.position, Tag.Land);
                if (path.Count == 0) continue;
                path.Add(location.transform.position);
                Log.Debug("CheckDemolishLand pirate={0} location={1}", pirate.Id, location.gameObject.name);
                Location targetLand = location;
                targetLand.State = LocationState.PirateClaimed;
                pirate.InteractingLocation = location;
                pirate.StartState(EntityStateType.Demolish, DemolishRoutine(targetLand, path),
                                () => { pirate.OnWorkStop(); targetLand.ClearInteractState(); targetLand.Demolishing = false; });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Targets the nearest building marked Demolishing that waits for a pirate and has no one
        /// interacting. The callback clears Demolishing and the interact state.
        /// </summary>
        public bool CheckDemolishBuilding()
        {
            if (Carrying != null) return false;
            Node buildingNode;
            var path = GameManager.Map.GetPath(Position, (node) =>
            {
                Location l = GameManager.Map.GetBuilding(node);
                if (l == null) return false;
                if (l.InteractingPirate != null) return false;
                if (l.State == LocationState.WaitForPirate && l.Demolishing)
                    return true;
                return false;
            }, Tag.Land, out buildingNode);
            var building = GameManager.Map.GetBuilding(buildingNode);
            if (path.Count > 0 && building != null)
            {
                Log.Debug("CheckDemolishBuilding pirate={0} location={1}", pirate.Id, building.gameObject.name);
                building.State = LocationState.PirateClaimed;
                pirate.InteractingLocation = building;
                pirate.StartState(EntityStateType.Demolish, DemolishRoutine(building, path),
                    () => { pirate.OnWorkStop(); building.ClearInteractState(); building.Demolishing = false; });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walls are tried in enumeration order. A direct path to the wall's position is used when
        /// one exists; otherwise the path goes to the node Utils.GetWallNearNode picks for that
        /// wall, and the wall is skipped if that fails too.
        /// </summary>
        public bool CheckDemolishWall()
        {
            if (Carrying != null) return false;
            var locations = GameManager.Map.AllWalls
                .Where(l => l.State == LocationState.WaitForPirate && l.InteractingPirate == null && l.Demolishing);
            foreach (Location location in locations)
            {
                List<Vector3> path = GameManager.Map.GetPath(Position, location.transform.position, Tag.Land);
                if (path.Count == 0)
                {
                    Node node = Utils.GetWallNearNode(location);
                    path = GameManager.Map.GetPath(Position, node.ToVector3(), Tag.Land);
                    if (path.Count == 0) continue;
                }
                Location targetWall = location;
                targetWall.State = LocationState.PirateClaimed;
                pirate.InteractingLocation = location;
                pirate.StartState(EntityStateType.Demolish, DemolishRoutine(targetWall, path),
                                () => { pirate.OnWorkStop(); targetWall.ClearInteractState(); targetWall.Demolishing = false; });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Last resort: wander only when no state runs and the hands are empty. A pirate that is
        /// already Idle is left to finish its current wander instead of restarting it.
        /// </summary>
        bool CheckIdle()
        {
            if (pirate.EntityState != EntityStateType.None) return false;
            if (pirate.Carrying != null) return false;
            pirate.StartState(EntityStateType.Idle, IdleRoutine());
            return true;
        }

        /// <summary>
        /// Endless decision loop that stops only when Die is set, which is checked after each
        /// randomized wait. The random delay keeps pirates created together from all deciding on
        /// the same frame.
        /// </summary>
        public IEnumerator Think()
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.7f));
                if (pirate.Die) yield break;
                ThinkOnce();
            }
        }

        /// <summary>
        /// Only a pirate with no state or an Idle state is re-evaluated, so needs and work can
        /// replace wandering but never interrupt other work. Babies only wander. Adults run the
        /// check list until the first success.
        /// </summary>
        void ThinkOnce()
        {
            if (pirate.EntityState != EntityStateType.None && 
                pirate.EntityState != EntityStateType.Idle) return;

            if (pirate.IsBaby)
            {
                if (pirate.EntityState != EntityStateType.Idle)
                {
                    pirate.StartState(EntityStateType.Idle, IdleRoutine());
                }

                return;
            }

            foreach(var check in thinkRoot)
            {
                if (check()) return;
            }
        }

        /// <summary>
        /// Walks to the chosen land, then consumes the carried drink one unit per 2-second sip,
        /// applying the item's thirst, hunger and sleepy decrements on each sip. The loop stops
        /// when the stack runs out, dropping the emptied pile where the pirate stands, or when
        /// IsDrinkFull reports enough. Example: with 3 units and two sips needed, 1 unit stays in
        /// hand.
        /// </summary>
        public IEnumerator DrinkRoutine(List<Vector3> pathToEmptyLand)
        {
            yield return pirate.BeginFollowPath(pathToEmptyLand);
            // A zero-count stack in hand is logged and nothing is consumed.
            if (Carrying.ResourceEntry.Count == 0)
            {
                Log.Error("EatRoutine carry no food type={0}", Carrying.ResourceEntry.Type);
                yield break;
            }
            while (true)
            {
                // The new count is taken before the wait but written after it, so the stack
                // shrinks only once that sip's status changes are applied.
                int newCount = Carrying.ResourceEntry.Count - 1;
                pirate.Animator.SetBool("IsDrinking", true);
                yield return new WaitForSeconds(2f);
                pirate.Animator.SetBool("IsDrinking", false);
                PirateStatus.Dec(ref pirate.PirateStatus.Thirsty, Carrying.Config.ThirstyDec);
                PirateStatus.Dec(ref pirate.PirateStatus.Hunger, Carrying.Config.HungerDec);
                PirateStatus.Dec(ref pirate.PirateStatus.Sleepy, Carrying.Config.SleepyDec);
                Carrying.ResourceEntry.Count = newCount;
                GameManager.ItemManager.Refresh();
                if (newCount == 0)
                {
                    pirate.Drop(Position);
                    yield break;
                }

                if (pirate.IsDrinkFull())
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// At the storage, takes one water unit per 3-second drink directly from storage and lowers
        /// only Thirsty, by the water config's ThirstyDec. It ends when the storage is disposed,
        /// Remove returns 0, or the pirate is full.
        /// </summary>
        public IEnumerator DrinkStorageWaterRoutine(List<Vector3> pathToStorage, Storage storage)
        {
            yield return pirate.BeginFollowPath(pathToStorage);
            while (true)
            {
                if (storage.Disposed) yield break;
                int removeCount = storage.Remove(ItemConfig.Water, 1);
                if (removeCount == 0) yield break;
                // Turns the pirate to the storage's y rotation and keeps its x and z rotation.
                pirate.transform.eulerAngles = new Vector3(pirate.transform.eulerAngles.x, storage.transform.eulerAngles.y, pirate.transform.eulerAngles.z);
                pirate.Animator.SetBool("IsDrinking", true);
                yield return new WaitForSeconds(3f);
                pirate.Animator.SetBool("IsDrinking", false);
                PirateStatus.Dec(ref pirate.PirateStatus.Thirsty, ConfigBase<ItemConfig>.Get(ItemConfig.Water).ThirstyDec);
                if (pirate.IsDrinkFull())
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Same loop as DrinkRoutine, with 3-second bites, the IsEating animation and IsEatFull as
        /// the stop condition.
        /// </summary>
        public IEnumerator EatRoutine(List<Vector3> pathToEmptyLand)
        {
            yield return pirate.BeginFollowPath(pathToEmptyLand);
            if (Carrying.ResourceEntry.Count == 0)
            {
                Log.Error("EatRoutine carry no food type={0}", Carrying.ResourceEntry.Type);
                yield break;
            }
            while (true)
            {
                int newCount = Carrying.ResourceEntry.Count - 1;
                pirate.Animator.SetBool("IsEating", true);
                yield return new WaitForSeconds(3f);
                pirate.Animator.SetBool("IsEating", false);
                PirateStatus.Dec(ref pirate.PirateStatus.Thirsty, Carrying.Config.ThirstyDec);
                PirateStatus.Dec(ref pirate.PirateStatus.Hunger, Carrying.Config.HungerDec);
                PirateStatus.Dec(ref pirate.PirateStatus.Sleepy, Carrying.Config.SleepyDec);
                Carrying.ResourceEntry.Count = newCount;
                GameManager.ItemManager.Refresh();
                if (newCount == 0)
                {
                    pirate.Drop(Position);
                    yield break;
                }

                if (pirate.IsEatFull())
                {
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// After walking, the bed must still exist and the pirate must stand on the bed's node;
        /// otherwise the routine stops without sleeping.
        /// </summary>
        public IEnumerator SleepRoutine(Location bed, List<Vector3> pathToBed)
        {
            yield return pirate.BeginFollowPath(pathToBed);
            if (bed.Disposed) yield break;

            Location loc = GameManager.Map.GetBuilding(pirate.transform.position.GetNode());
            if (loc != bed) yield break;

            pirate.transform.eulerAngles = new Vector3(pirate.transform.eulerAngles.x, bed.transform.eulerAngles.y, pirate.transform.eulerAngles.z);
            pirate.Animator.SetBool("IsSleeping", true);
            pirate.gameObject.GetComponent<BoxCollider>().enabled = false;

            // The sleeping model is parented to this child path of the bed so it lies in the slot,
            // with its local rotation zeroed.
            Transform sleepPosTransform = bed.transform.Find("Model").Find("Spring").Find("Slot");
            pirate.Animator.transform.SetParent(sleepPosTransform);
            pirate.Animator.transform.localEulerAngles = Vector3.zero;
            // Sleepy falls by SleepDecSpeed × 0.5 every 0.5 seconds, which is SleepDecSpeed per
            // second. Example: SleepDecSpeed 4 lowers Sleepy by 2 per tick, so a drop of 20 takes
            // five seconds. Once IsRestFull holds, Sleepy is forced to 0.
            while (!pirate.IsRestFull())
            {
                yield return new WaitForSeconds(0.5f);
                PirateStatus.Dec(ref pirate.PirateStatus.Sleepy, bed.Config.SleepDecSpeed * 0.5f);
            }
            pirate.PirateStatus.Sleepy = 0;

            pirate.Animator.transform.SetParent(GameManager.Map.Pirates);
            pirate.gameObject.GetComponent<BoxCollider>().enabled = true;
            pirate.Animator.SetBool("IsSleeping", false);
        }

        /// <summary>
        /// Picks random points inside the graph's horizontal bounds and between ground height and
        /// the top level's height. It walks to the first point that lies on a Land node with a
        /// path, then waits 3 seconds. Failed picks count up, and after the eleventh failure the
        /// routine ends without moving.
        /// </summary>
        public IEnumerator IdleRoutine()
        {
            int tryCount = 0;
            while (true)
            {
                var bounds = GameManager.Map.Graph.Bounds;
                var targetPos = new Vector3( 
                    UnityEngine.Random.Range(bounds.center.x - bounds.extents.x, bounds.center.x + bounds.extents.x),
                    UnityEngine.Random.Range(GameManager.Map.Graph.InitialPos.y, GameManager.Map.Graph.GetPosYByLevel(GameManager.Map.Graph.MaxLevel)),
                    UnityEngine.Random.Range(bounds.center.z - bounds.extents.z, bounds.center.z + bounds.extents.z));
                if (GameManager.Map.Graph.IsInGraph(targetPos))
                {
                    Node node = targetPos.GetNode();
                    // Snaps the height to the picked node's level so the target sits on the tile
                    // surface.
                    Vector3 posNormalize = new Vector3(targetPos.x, node.ToVector3().y, targetPos.z);
                    if (GameManager.Map.Graph.HasTag(node.NodeId, node.Level, (int)Tag.Land))
                    {
                        var pathToLand = GameManager.Map.GetPath(Position, posNormalize, Tag.Land);
                        if (pathToLand.Count != 0)
                        {
                            // The predicate passed along keeps checking that the destination node
                            // is still tagged Land.
                            yield return pirate.BeginFollowPath(pathToLand, () => 
                            {
                                Node n = posNormalize.GetNode();
                                return GameManager.Map.Graph.HasTag(n.NodeId, n.Level, (int)Tag.Land); 
                            });
                            yield return new WaitForSeconds(3f);
                            break;
                        }
                    }
                }

                tryCount++;
                if (tryCount > 10) break;
            }
        }
        
        /// <summary>
        /// Restores Hp using materials from the location's own Storage. Each round goes over the
        /// entries from Utils.Base(BuildRes), and every entry that Remove takes anything from adds
        /// HpMax × Utils.RatioOf(entry, BuildRes) after a 1-second wait. The loop ends when Hp
        /// reaches HpMax or a round removes nothing, after which Hp is set to HpMax and Repairing
        /// is cleared.
        /// </summary>
        public IEnumerator RepairRoutine(Location location, List<Vector3> pathToRepair)
        {
            yield return pirate.BeginFollowPath(pathToRepair);
            if (location.Disposed) yield break;

            pirate.Animator.SetBool("IsIntereacting", true);
            pirate.transform.LookAt(new Vector3(location.transform.position.x, pirate.transform.position.y, location.transform.position.z));
            location.State = LocationState.Interacting;
            while (location.Hp < location.HpMax)
            {
                KeyValuePair<int, int>[] consume = Utils.Base(location.Config.BuildRes);
                bool none = true;
                foreach (KeyValuePair<int, int> need in consume)
                {
                    if (location.Storage.Remove(need.Key, need.Value) > 0)
                    {
                        none = false;
                        float heal = location.HpMax * Utils.RatioOf(need, location.Config.BuildRes);
                        yield return new WaitForSeconds(1f);
                        // If the location is disposed mid-repair, the animation flag is lowered
                        // and the routine ends without touching Hp.
                        if (location.Disposed)
                        {
                            pirate.Animator.SetBool("IsIntereacting", false);
                            yield break;
                        }
                        location.Hp += heal;
                    }
                }
                if (none) break;
            }
            location.Repairing = false;
            location.Hp = location.HpMax;
            pirate.Animator.SetBool("IsIntereacting", false);
            Log.Debug("{0} build done {1}", pirate.Id, location.gameObject.name);
        }

        /// <summary>
        /// Works for BuildTime seconds, then refunds build resources scaled by remaining health and
        /// calls Breakdown.
        /// </summary>
        public IEnumerator DemolishRoutine(Location location, List<Vector3> pathToDemolish)
        {
            yield return pirate.BeginFollowPath(pathToDemolish);
            if (location.Disposed) yield break;

            pirate.Animator.SetBool("IsIntereacting", true);
            location.State = LocationState.Interacting;
            pirate.gameObject.transform.LookAt(new Vector3(location.transform.position.x, pirate.gameObject.transform.position.y, location.transform.position.z));
            yield return new WaitForSeconds(location.BuildTime);
            pirate.Animator.SetBool("IsIntereacting", false);
            yield return new WaitForSeconds(0.1f);
            // Example: BuildRes wood 10 at Hp 35 of 50 gives factor 0.7, so floor(7.0) = 7 wood.
            // Entries that floor to 0 are not refunded.
            float factor = location.Hp / location.HpMax;
            var refund = location.Config.BuildRes.Select(
                e => new ResourceEntry() 
                { 
                    Type = e.Key, 
                    Count = (int)Math.Floor(e.Value * factor) 
                }).Where(e => e.Count > 0);
            foreach (ResourceEntry entry in refund)
            {
                // Non-land locations drop each refund at their own position. A land location
                // searches outward for the nearest other node that is empty land without a pile.
                if (location.LocationType != LocationType.Land)
                {
                    GameManager.Map.DropPile(entry, location.transform.position);
                    continue;
                }
                Node dropNode;
                GameManager.Map.GetPath(location.transform.position, (node) => 
                {
                    if (node.Equals(location.GetNode()))
                    {
                        return false;
                    }
                    if (!GameManager.Map.IsEmptyLand(node))
                    {
                        return false;
                    }
                    if (GameManager.Map.HasPile(node))
                    {
                        return false;
                    }
                    return true;
                }, Tag.Land, out dropNode);
                // A refund is dropped only when the search ended on a node other than the
                // location's own; otherwise that entry produces no pile.
                if (!dropNode.Equals(location.GetNode()))
                {
                    GameManager.Map.DropPile(entry, GameManager.Map.Graph.GetNodePos(dropNode));
                }
            }
            location.Breakdown();
        }

        /// <summary>
        /// The blueprint position is captured before walking and used for the land lookup
        /// afterwards. A non-land blueprint needs land under it; without land the claimed location
        /// is set Idle and nothing is built. Otherwise the steps run StartBuild, a BuildTime wait,
        /// then BuildComplete.
        /// </summary>
        public IEnumerator BuildRoutine(Location location, List<Vector3> pathToBlueprint)
        {
            Vector3 pos = location.transform.position;
            yield return pirate.BeginFollowPath(pathToBlueprint);
            Location land = GameManager.Map.GetLand(GameManager.Map.Graph.Vector3ToNode(pos));
            if (location.LocationType != LocationType.Land && land == null)
            {
                pirate.InteractingLocation.State = LocationState.Idle;
                yield break;
            }
            
            pirate.Animator.SetBool("IsIntereacting", true);
            location.StartBuild(pirate);
            pirate.gameObject.transform.LookAt(new Vector3(location.transform.position.x, pirate.gameObject.transform.position.y, location.transform.position.z));
            yield return new WaitForSeconds(location.BuildTime);
            pirate.Animator.SetBool("IsIntereacting", false);
            location.BuildComplete();
        }

        public IEnumerator ForceMoveToRoutine(List<Vector3> path)
        {
            yield return pirate.BeginFollowPath(path);
        }

        /// <summary>
        /// Runs work cycles at the building. Each cycle needs enough input, consumes it, snaps the
        /// pirate onto the building and plays the configured animation for InteractingTime, then
        /// calls ProduceResource. Another cycle follows after 0.5 seconds only if production
        /// succeeded, the building is not of the Resource type and the pirate is not hungry.
        /// Otherwise CompleteInteract ends the work.
        /// </summary>
        public IEnumerator InteractRoutine(Location location, List<Vector3> path)
        {
            yield return pirate.BeginFollowPath(path);
            if (location.Disposed) yield break;
            bool done = false;
            while (!done)
            {
                if (!location.IsInteractResourceEnough())
                {
                    break;
                }

                location.ConsumeInteractResource();

                pirate.transform.position = location.transform.position;
                pirate.Animator.SetBool(location.Config.PirateInteractAnimation, true);
                location.OnInteractStart();
                yield return new WaitForSeconds(location.InteractingTime);
                bool produced = location.ProduceResource();
                if (produced && location.LocationType != LocationType.Resource && !pirate.IsHungry())
                {
                    yield return new WaitForSeconds(0.5f);
                }
                else
                {
                    done = true;
                }
            }
            Debug.Log("Pirate interact done");
            pirate.CompleteInteract(location);
        }

        /// <summary>
        /// Walks to the given land when a path exists, then fights for 3 seconds and marks the
        /// entity Defeated. A shark is faced with one animation; for a seagull the rotation is
        /// reset and the same-floor animation is used. Both flags are lowered afterwards, whichever
        /// was raised.
        /// </summary>
        public IEnumerator AttackRoutine(Entity entity, Location land)
        {
            var path = GameManager.Map.GetPath(Position, land.transform.position, Tag.Land);
            if (path.Count > 0) 
                yield return pirate.BeginFollowPath(path);
            if (entity is Shark)
            {
                pirate.transform.LookAt(entity.transform);
                pirate.Animator.SetBool("IsFightingBareHand", true);
            }
            else if (entity is Seagull)
            {
                pirate.transform.eulerAngles = Vector3.zero;
                pirate.Animator.SetBool("IsFightingBareHand_SameFloor", true);
            }
            yield return new WaitForSeconds(3f);
            pirate.Animator.SetBool("IsFightingBareHand", false);
            pirate.Animator.SetBool("IsFightingBareHand_SameFloor", false);
            entity.Defeated = true;
        }

        /// <summary>
        /// At the land, plays the help animation until the drowning pirate dies or a little over 3
        /// seconds pass. It then moves that pirate to the helper's position and stops its current
        /// state.
        /// </summary>
        public IEnumerator HelpRoutine(Pirate drowning, List<Vector3> pathToLand)
        {
            yield return pirate.BeginFollowPath(pathToLand);
            pirate.Animator.SetBool("IsHelping", true);
            float helpTime = 0;
            while (!drowning.Die)
            {
                yield return null;
                if (helpTime > 3) break;
                helpTime += Time.deltaTime;
            }
            pirate.Animator.SetBool("IsHelping", false);
            drowning.transform.position = Position;
            drowning.StopCurrentState();
        }

        /// <summary>
        /// Places the pirate at pos and drains Hp by HpDropSpeedWhenDrown per second; only Hp
        /// reaching 0 ends the loop.
        /// </summary>
        public IEnumerator DrownRoutine(Vector3 pos)
        {
            pirate.transform.position = pos;
            pirate.Animator.SetBool("IsDrowning", true);
            while (pirate.Hp > 0)
            {
                yield return null;
                pirate.Hp -= Time.deltaTime * pirate.PirateAttr.HpDropSpeedWhenDrown;
            }
        }
        
        /// <summary>
        /// While walking, the predicate keeps checking that the target tile still accepts the
        /// carried type. The drop happens at the target position once following ends.
        /// </summary>
        public IEnumerator CarryRoutine(Location target, List<Vector3> path)
        {
            yield return pirate.BeginFollowPath(path, () => 
            {
               return GameManager.Map.CanDrop(target.transform.position.GetNode(), Carrying.ResourceEntry.Type);
            });
            pirate.Drop(target.transform.position);
        }

        /// <summary>
        /// Standing at the first pile, looks for another non-full pile of the same type. If one
        /// exists, the pirate picks up from the current pile, releases the claim, carries the load
        /// over and drops it there. With no second pile the routine does nothing more.
        /// </summary>
        public IEnumerator MergePileRoutine(Pile pile, List<Vector3> pathToPile)
        {
            yield return pirate.BeginFollowPath(pathToPile);
            Pile anotherPile;
            var pathToAnotherPile = GameManager.Map.GetPathToPile(Position, Tag.Land, out anotherPile, 
                p => p != pile && p.ResourceEntry.Type == pile.ResourceEntry.Type && !p.IsFull);
            if (pathToAnotherPile.Count > 0 && anotherPile != null)
            {
                GameManager.Map.PiratePickUpPile(pirate, pile.ResourceEntry.Type, 0);
                pirate.Occupy = null;
                if (Carrying == null) yield break;
                yield return pirate.BeginFollowPath(pathToAnotherPile);
                pirate.Drop(Position);
            }
        }

        /// <summary>
        /// Variant for goods already in hand: walks to the target and, if it still waits for feed
        /// and the pirate still carries something, hands the load to Feed. Whatever Feed returns
        /// becomes the carried pile.
        /// </summary>
        public IEnumerator FeedRoutine(Location feedTo)
        {
            List<Vector3> pathToLocation = GetPathToFeedTo(feedTo);
            if (pathToLocation.Count > 0)
            {
                yield return pirate.BeginFollowPath(pathToLocation);
                if (feedTo.Disposed || feedTo.State != LocationState.WaitForFeed) yield break;
                if (Carrying == null) yield break;
                if (feedTo.Disposed) yield break;
                Carrying = feedTo.Feed(Carrying);
            }
        }

        /// <summary>
        /// Variant for storage-sourced goods. From the storage, picks the first needed resource for
        /// which TryRemove returns a positive amount and takes need.Count of it. It then walks a
        /// path computed before the pickup, while standing at the storage, and feeds the target.
        /// </summary>
        public IEnumerator FeedRoutine(Location feedTo, Storage feedSource, List<Vector3> pathToStorage)
        {
            yield return pirate.BeginFollowPath(pathToStorage);
            if (feedTo.Disposed) yield break;
            List<Vector3> pathToLocation = GetPathToFeedTo(feedTo);
            if (pathToLocation.Count > 0)
            {
                ResourceEntry need = feedTo.GetNeedResource().FirstOrDefault(r => feedSource.TryRemove(r.Type) > 0);
                if (need == null) yield break;
                if (feedSource.Disposed || feedTo.Disposed) yield break;
                GameManager.Map.PiratePickUpPileFromStorage(pirate, feedSource, need.Type, need.Count);
                if (Carrying == null) yield break;
                yield return pirate.BeginFollowPath(pathToLocation);
                if (feedTo.Disposed || feedTo.State != LocationState.WaitForFeed) yield break;
                Carrying = feedTo.Feed(Carrying);
            }
        }

        /// <summary>
        /// Variant for pile-sourced goods. The path to the target is computed at the pile, the
        /// claim is dropped before the pickup, and the carried pile becomes the new claim. Only a
        /// need matching the pile's type is taken.
        /// </summary>
        public IEnumerator FeedRoutine(Location feedTo, Pile feedFrom, List<Vector3> pathToPile)
        {
            yield return pirate.BeginFollowPath(pathToPile);
            if (feedTo.Disposed) yield break;
            List<Vector3> pathToLocation = GetPathToFeedTo(feedTo);
            if (pathToLocation.Count > 0)
            {
                pirate.Occupy = null;
                ResourceEntry need = feedTo.GetNeedResource().FirstOrDefault(r => r.Type == feedFrom.ResourceEntry.Type);
                if (need == null) yield break;
                GameManager.Map.PiratePickUpPile(pirate, need.Type, need.Count);
                pirate.Occupy = Carrying;
                if (Carrying == null) yield break;
                yield return pirate.BeginFollowPath(pathToLocation);
                if (feedTo.Disposed || feedTo.State != LocationState.WaitForFeed) yield break;
                Carrying = feedTo.Feed(Carrying);
            }
        }

        /// <summary>
        /// Moves the pirate down toward ground height over PirateFallDownTime, checking each frame
        /// for land under it. Landing snaps it onto the land and costs 30 Hp per unit of height
        /// fallen. Example: falling from y 6 to land at y 2 costs 120 Hp. If no land is met, the
        /// pirate drowns at the ground-level point.
        /// </summary>
        public IEnumerator FallDownRoutine()
        {
            Vector3 originPos = pirate.transform.position;
            var to = new Vector3(originPos.x, GameManager.Map.Graph.InitialPos.y, originPos.z);

            float time = 0;
            bool onLand = false;
            pirate.Animator.SetBool("IsDrowning", true);
            while (time < GameManager.RuntimeConfig.PirateFallDownTime)
            {
                time += Time.deltaTime;
                pirate.transform.position = Vector3.Lerp(originPos, to, time / GameManager.RuntimeConfig.PirateFallDownTime);
                Node node = GameManager.Map.Graph.Vector3ToNode(pirate.transform.position);
                Location land = GameManager.Map.GetLand(node);
                
                if (land != null)
                {
                    to = land.transform.position;
                    onLand = true;
                    break;
                }

                yield return null;
            }

            pirate.transform.position = to;
            if (onLand)
            {
                pirate.Hp -= 30 * Mathf.Abs(pirate.transform.position.y - originPos.y);
            }
            else
            {
                pirate.Drown(to);
            }
        }

        /// <summary>
        /// Pile type and position are captured up front. While walking, the predicate checks that a
        /// pile of that type is still on that node; afterwards the pirate picks up count units of
        /// the type.
        /// </summary>
        public IEnumerator FetchRoutine(Pile pile, List<Vector3> pathToPile, int count = 0)
        {
            Vector3 pilePos = pile.transform.position;
            yield return pirate.BeginFollowPath(pathToPile, () => 
            {
                return GameManager.Map.HasPileByPred(pilePos.GetNode(), p => p.ResourceEntry.Type == pile.ResourceEntry.Type);
            });
            GameManager.Map.PiratePickUpPile(pirate, pile.ResourceEntry.Type, count);
        }

        /// <summary>
        /// Takes the first edible resource with a positive count from the storage. A count of 0
        /// takes the whole stack; any other value takes exactly that many, and CheckEat passes 1.
        /// </summary>
        public IEnumerator FetchFoodRoutine(Storage storage, List<Vector3> pathToStorage, int count = 0)
        {
            yield return pirate.BeginFollowPath(pathToStorage);
            if (storage.Disposed) yield break;
            var want = storage.Store.Resources.FirstOrDefault(e => Utils.CanBeEat(e.Type, pirate) && e.Count > 0);
            if (want == null) yield break;
            GameManager.Map.PiratePickUpPileFromStorage(pirate, storage, want.Type, count == 0 ? want.Count : count);
        }

        /// <summary>
        /// After walking, waits up to 10 seconds for the partner to stand on the same node, ending
        /// at once if the partner dies. If they never meet, the partner's state is stopped when it
        /// is in the same state type. Once together, the pirate faces forward and plays its role's
        /// animation for 10 seconds. Only the side with isFucker false creates a baby, at its own
        /// position.
        /// </summary>
        public IEnumerator FuckRoutine(List<Vector3> path, bool isFucker, Pirate partner)
        {
            yield return pirate.BeginFollowPath(path);
            float waitTime = 10f;
            float begin = Time.time;
            bool beginFuck = false;
            while (begin + waitTime > Time.time)
            {
                yield return null;
                if (partner.Die) yield break;
                if (partner.GetNode().Equals(pirate.GetNode()))
                {
                    pirate.transform.eulerAngles = Vector3.zero;
                    pirate.Animator.SetBool(isFucker ? "IsFuckingMale" : "IsFuckingFemale", true);

                    beginFuck = true;
                    break;
                }
            }

            if (!beginFuck)
            {
                if (partner.EntityState == EntityStateType.Fuck)
                {
                    partner.StopCurrentState();
                }
                yield break;
            }

            yield return new WaitForSeconds(10);

            if (!isFucker)
            {
                EntityGenerator.GenerateBaby(pirate.transform.position);
            }
        }

        /// <summary>
        /// A land blueprint is approached through an adjacent node, with its own position appended
        /// as in CheckBuildLand. Any other target gets a direct land path, and an unreachable
        /// target gives an empty list.
        /// </summary>
        private List<Vector3> GetPathToFeedTo(Location feedTo)
        {
            List<Vector3> pathToLocation = null;
            if (feedTo.LocationType == LocationType.Land && feedTo.IsBlueprint)
            {
                pathToLocation = GameManager.Map.GetPathToNear(Position, feedTo.transform.position, Tag.Land);
                if (pathToLocation.Count > 0) pathToLocation.Add(feedTo.transform.position);
            }
            else
            {
                pathToLocation = GameManager.Map.GetPath(Position, feedTo.transform.position, Tag.Land);
            }
            return pathToLocation;
        }
    }
}
