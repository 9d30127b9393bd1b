/*
 * Holds the human player's colony state: resource counts and caps, workers, houses, sight orbs,
 * pending commands, seed inventory, unlock flags and population-goal history, with the
 * ProtoMember-tagged fields written to save data. MyFixedUpdate is the per-physics-step driver: it
 * prunes finished commands, stamps population goals, advances a migration timer whose length
 * depends on population against a high-water mark, spawns immigrants and hint notifications, runs
 * the starvation rescue, clears dead workers and finally increments physics_frame_count. That
 * frame counter is the shared clock for the calendar, goal ages and the high-water mark. Start
 * caches the soil grid used by WorldToGridCoord, gives the wagon's stockpiles this player as owner
 * and registers the wagon and its orb as buildings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PicaVoxel;
using System;
using System.Text;
using System.Runtime.CompilerServices;

namespace LANDAREL {
    /// <summary>
    /// SkipConstructor tells protobuf-net not to run the constructor when it creates an instance
    /// itself, so only the tagged members come from the save data on that path.
    /// </summary>
    [ProtoBuf.ProtoContract(SkipConstructor=true)]
    public class Player : MonoBehaviour, SaveableMonoBehaviour {
        /// <summary>
        /// A named population threshold; pop_goals lists them in ascending order.
        /// </summary>
        public struct PopulationGoal {
            public string name;
            public int population;
        }

        public int component_key { get { return -1; } }
        /// <summary>
        /// protobuf-net checks a boolean property named after a member plus "Specified" to decide
        /// whether to write that member; returning true means these lists are always written.
        /// </summary>
        public bool inventory_entriesSpecified { get { return true; } }
        public bool planted_seed_countsSpecified { get { return true; } }
        [HideInInspector] public GameObject wagon;

        /// <summary>
        /// The game clock in physics steps, incremented once at the end of each MyFixedUpdate;
        /// GameCalendar, pop_goal_last_active, the age descriptions and IsAlive all read it.
        /// </summary>
        [ProtoBuf.ProtoMember(10)]
        public int physics_frame_count;

        [ProtoBuf.ProtoMember(11)]
        public uint rng_seed;

        /// <summary>
        /// Indexed by Stockpile.Resource cast to int; the food, wood, magic and crystal properties
        /// and their _cap versions are views onto these two arrays.
        /// </summary>
        [HideInInspector] public int[] resource_counts = new int[(int)Stockpile.Resource.NUM_RESOURCES];
        [HideInInspector] public int[] resource_caps = new int[(int)Stockpile.Resource.NUM_RESOURCES];
        public int start_population = 3;
        public int immigration_min_food = 3;
        /// <summary>
        /// The slow and fast intervals are the ends of the Lerp in MyFixedUpdate; the fast one
        /// applies when population is far below FastMigrationCap.
        /// </summary>
        public float seconds_between_migration_slow = 500.0f;
        public float seconds_between_migration_fast = 190.0f;
        /// <summary>
        /// These ranges go to the integer UnityEngine.Random.Range, whose upper bound is exclusive,
        /// so 2 and 4 yield 2 or 3 and 4 and 8 yield 4 to 7.
        /// </summary>
        public int immigration_min = 2;
        public int immigration_max = 4;
        public int fast_immigration_min = 4;
        public int fast_immigration_max = 8;

        /// <summary>
        /// Deaths since the last migration, subtracted from the next immigration batch and reset by
        /// MigrateIn and StartTeaParty.
        /// </summary>
        private int population_lost_this_wave = 0;
        // Constant.
        private const int NUM_POPULATION_GOALS = 8;

        /// <summary>
        /// Seconds accumulated in fixed steps toward the next migration; reset to 0 whenever
        /// faeries migrate in or a tea party is held.
        /// </summary>
        [ProtoBuf.ProtoMember(20)]
        private float migration_timer = 0.0f;

        // Expensive, cache a copy.
        private SoilGrid soil_grid;

        /// <summary>
        /// World units per grid cell in WorldToGridCoord.
        /// </summary>
        private float visibility_cell_size = 0.5f;

        /// <summary>
        /// OverwriteList makes protobuf-net replace the list on load instead of appending to the
        /// one created by the field initializer.
        /// </summary>
        [ProtoBuf.ProtoMember(25, OverwriteList=true)]
        public List<InventoryEntry> inventory_entries = new List<InventoryEntry>();

        [ProtoBuf.ProtoMember(26, OverwriteList=true)]
        [HideInInspector]
        public List<InventoryEntry> planted_seed_counts = new List<InventoryEntry>();

        [ProtoBuf.ProtoMember(27, OverwriteList=true)]
        [HideInInspector]
        public Dictionary<string, int> deck_states = new Dictionary<string, int>();

        /// <summary>
        /// Read by the autumn and winter hints at the end of MyFixedUpdate.
        /// </summary>
        [ProtoBuf.ProtoMember(28)]
        public int num_fireworks_fired = 0;

        /// <summary>
        /// population is this list's Count; ClearDeadWorkers removes destroyed and dead entries.
        /// </summary>
        public List<Worker> workers = new List<Worker>(200);
        [HideInInspector]public List<SightOrb> orbs = new List<SightOrb>(100);
        /// <summary>
        /// Holds only buildings with a positive pop_cap_bonus; PopulationCap counts entries, so
        /// each such building adds one regardless of its bonus size.
        /// </summary>
        [HideInInspector]public List<Building> houses = new List<Building>(100);
        /// <summary>
        /// Keyed by SavePrefab.prefab_key and kept at zero or above by ChangePrefabInstanceCount.
        /// </summary>
        public Dictionary<string, int> prefab_instance_counts = new Dictionary<string, int>();
        /// <summary>
        /// Pending player commands, pruned each step by UpdateCommands.
        /// </summary>
        List<PlayerCommand> orders = new List<PlayerCommand>(200);
        /// <summary>
        /// Added to the min and max corners of VisibleBounds before it is clipped to the soil grid.
        /// </summary>
        public AABB2 drag_region_padding;

        /// <summary>
        /// Name and colour of the most recent worker to die, kept so DoLastDepartedReturn can bring
        /// that faerie back.
        /// </summary>
        [ProtoBuf.ProtoMember(51)]
        private string last_departed_name;

        [ProtoBuf.ProtoMember(52)]
        private ColorRemappingSet last_departed_color;

        /// <summary>
        /// A missing key reads as locked in IsUnlocked.
        /// </summary>
        [ProtoBuf.ProtoMember(40, OverwriteList=true)]
        public Dictionary<string, bool> unlocks = new Dictionary<string, bool>();
        [HideInInspector] public bool limit_picking_range = true;
        /// <summary>
        /// The array size is a constant, so the initializer must list exactly NUM_RESOURCES values;
        /// adding a resource means extending this list.
        /// </summary>
        [HideInInspector] public bool[] can_gather_resource = new bool[(int)Stockpile.Resource.NUM_RESOURCES] {
            true, true, true, true
        };

        /// <summary>
        /// One rich-text colour tag for each AlertLevel value before NUM_LEVELS.
        /// </summary>
        public static readonly string[] ALERT_COLORS = new string[] {
            "<color=#FFE248FF>", "<color=#FFFFFFFF>", "<color=#FFE248FF>", "<color=#FFAA72FF>" };
        /// <summary>
        /// LastPopulationGoalIdx scans from the top and relies on these thresholds ascending; the
        /// length must match NUM_POPULATION_GOALS.
        /// </summary>
        public PopulationGoal[] pop_goals = new PopulationGoal[8] {
            new PopulationGoal(){name="Outpost", population=3},
            new PopulationGoal(){name="Neighbourhood", population=10},
            new PopulationGoal(){name="Hamlet", population=20},

            new PopulationGoal(){name="Village", population=30},
            new PopulationGoal(){name="Town", population=35},
            new PopulationGoal(){name="City", population=40},
            new PopulationGoal(){name="Metropolis", population=45},
            new PopulationGoal(){name="Capital", population=50}
        };
        // Same length as pop_goal arrays. This tells us when the
        // last time we were at at least that population.
        [ProtoBuf.ProtoMember(50, OverwriteList=true)]
        public int[] pop_goal_last_active = new int[NUM_POPULATION_GOALS];

        /// <summary>
        /// Frames per step along age_goals; CurrentPopGoalAgeGoal divides elapsed frames by this.
        /// </summary>
        private readonly int AGE_GOAL_INCREMENT = 18000;
        private string[] age_goals = new string[] {
            "New", "Fledgling", "Young", "Established", "Enduring", "Storied", "Famed"};

        /// <summary>
        /// Index 0 means no palace; a palace with n upgrades uses index n + 1.
        /// </summary>
        private readonly int[] migration_bonus_by_upgrade = new int[] {
            -3, 5, 10, 18, 26, 35
        };

        /// <summary>
        /// Starts as an empty delegate so SendVisibleBoundsChanged can invoke it with no null
        /// check.
        /// </summary>
        public Action<AABB2> OnVisibleBoundsChanged = (a)=>{};

        public static Player FindHumanPlayer() {
            // Looks up the child named "player" under the save root and returns its Player
            // component.
            return SaveRoot.Instance.Tform.FindChild("player").GetComponent<Player>();
        }

        public int population { get { return workers.Count; } }

        public int PopulationCap { get { return houses.Count; } }

        public int food {
            get { return this.resource_counts[(int)Stockpile.Resource.FOOD]; }
            set { this.resource_counts[(int)Stockpile.Resource.FOOD] = value; }
        }

        public int wood {
            get { return this.resource_counts[(int)Stockpile.Resource.WOOD]; }
            set { this.resource_counts[(int)Stockpile.Resource.WOOD] = value; }
        }

        public int magic {
            get { return this.resource_counts[(int)Stockpile.Resource.MAGIC]; }
            set { this.resource_counts[(int)Stockpile.Resource.MAGIC] = value; }
        }

        public int crystal {
            get { return this.resource_counts[(int)Stockpile.Resource.CRYSTAL]; }
            set { this.resource_counts[(int)Stockpile.Resource.CRYSTAL] = value; }
        }

        public int food_cap {
            get { return this.resource_caps[(int)Stockpile.Resource.FOOD]; }
            set { this.resource_caps[(int)Stockpile.Resource.FOOD] = value; }
        }

        public int wood_cap {
            get { return this.resource_caps[(int)Stockpile.Resource.WOOD]; }
            set { this.resource_caps[(int)Stockpile.Resource.WOOD] = value; }
        }

        public int magic_cap {
            get { return this.resource_caps[(int)Stockpile.Resource.MAGIC]; }
            set { this.resource_caps[(int)Stockpile.Resource.MAGIC] = value; }
        }

        public int crystal_cap {
            get { return this.resource_caps[(int)Stockpile.Resource.CRYSTAL]; }
            set { this.resource_caps[(int)Stockpile.Resource.CRYSTAL] = value; }
        }

        /// <summary>
        /// Linear scan that counts items passing the filter, without allocating a new list.
        /// </summary>
        private static int CountAll<T>(List<T> items, Predicate<T> filter) {
            int count = 0;
            for (int ii = 0; ii < items.Count; ii++) {
                if (filter(items[ii])) {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Workers whose task_category is neither "work" nor "need" count toward none of these
        /// three totals.
        /// </summary>
        public int num_idle { get { return CountAll<Worker>(workers, (ww)=>ww.current == null); } }
        public int num_busy { get { return CountAll<Worker>(workers, (ww) => ww.current != null && ww.current.task_category == "work"); } }
        public int num_filling_needs { get { return CountAll<Worker>(workers, (ww) => ww.current != null && ww.current.task_category == "need"); } }

        public GameObject Wagon
        {
            get
            {
                // Unity's overloaded equality treats a destroyed object as null, so the wagon is
                // searched for by name again after it is gone.
                if (wagon == null)
                {
                    wagon = GameObject.Find("Wagon");
                }
                return wagon;
            }
        }

        /// <summary>
        /// Highest goal index whose threshold the population has reached; with the table above, 25
        /// workers gives index 2 (Hamlet, 20), and fewer than 3 workers also gives 0.
        /// </summary>
        private int LastPopulationGoalIdx {
            get {
                for(int ii = NUM_POPULATION_GOALS - 1; ii >= 0; ii--) {
                    PopulationGoal goal = pop_goals[ii];
                    if (population >= goal.population) { return ii;  }
                }
                return 0;
            }
        }

        private PopulationGoal LastPopulationGoal {
            get {
                return pop_goals[LastPopulationGoalIdx];
            }
        }

        /// <summary>
        /// Null when the current goal is the last one, index 7.
        /// </summary>
        private PopulationGoal? NextPopulationGoal {
            get {
                int next = LastPopulationGoalIdx + 1;
                if (next < pop_goals.Length) { return pop_goals[next]; }
                return null;
            }
        }

        /// <summary>
        /// Ages the current goal by frames since its stamp in pop_goal_last_active; stamp 10000 at
        /// frame 50000 gives 40000 / 18000 = 2, "Young", and the result is clamped to the last
        /// entry, "Famed".
        /// </summary>
        private int CurrentPopGoalAgeGoal {
            get {
                int no_more_population_at = pop_goal_last_active[LastPopulationGoalIdx];
                int frames_since_goal_was_active = physics_frame_count - no_more_population_at;
                int ages_since_active = frames_since_goal_was_active / AGE_GOAL_INCREMENT;
                return Mathf.Clamp(ages_since_active, 0, age_goals.Length - 1);
            }
        }

        // Population high is the highest since we last had less than that by 1 hour.
        private int PopHighWaterMark {
            // Scans from the highest goal down and returns the first whose stamp is more than 3600
            // frames old; at frame 10000 a goal stamped at 5000 qualifies. Falls back to the first
            // goal's threshold when none does.
            get {
                for(int ii = NUM_POPULATION_GOALS - 1; ii >= 0; ii--) {
                    int no_more_population_at = physics_frame_count - pop_goal_last_active[ii];
                    // One hour of game time (60 seconds * 60fps)
                    if (no_more_population_at > 3600) {
                        return pop_goals[ii].population;
                    }
                }
                return pop_goals[0].population;
            }
        }

        private string CurrentSettlementDesc {
            get {
                // Joins the age word and goal name, such as "Young Hamlet".
                return string.Format("{0} {1}", age_goals[CurrentPopGoalAgeGoal], LastPopulationGoal.name);
            }
        }

        public string VillageTooltipText {
            get {
                GameCalendar date = WeatherManager.Instance.Now;
                // Even days of the year are labelled "Early" and odd days "Late"; the year is
                // shown counting from 1.
                string season_text = date.DayOfYear % 2 == 0 ? "Early" : "Late";
                season_text += " " + date.CurrentSeason.ToString();

                return string.Format(
                    "{0}\n{1}, Year {2}\n\n{3}\n - {4} {5}, {6} {7}.",
                    SaveManager.Instance.village_name,
                    season_text, date.YearNo + 1,
                    CurrentSettlementDesc,
                    population, population == 1 ? "faerie" : "faeries",
                    PopulationCap, PopulationCap == 1 ? "house" : "houses"
                );
            }
        }

        // Use this for initialization
        public void Start() {
            // Cached here for WorldToGridCoord.
            soil_grid = SoilGrid.Instance;
            this.limit_picking_range = true;
            Stockpile[] pp = this.Wagon.GetComponents<Stockpile>();
            // Each stockpile component on the wagon takes this player as its owner.
            for(int ii = 0; ii < pp.Length; ii++) { pp[ii].Owner = this; }
            // DontRequireReceiver keeps Unity from reporting an error when no component on the
            // wagon or its children has a SetPlayer method.
            this.Wagon.BroadcastMessage("SetPlayer", this, SendMessageOptions.DontRequireReceiver);
            // RegisterBuilding only keeps buildings with a positive pop_cap_bonus, so these two
            // calls add to houses only where that holds.
            this.RegisterBuilding(this.Wagon.GetComponent<Building>());
            this.RegisterBuilding(this.Wagon.transform.Find("orb").GetComponent<Building>());
        }

        ////////////////////////////////////////////////////////////
        /// SAVING AND LOAD
        ////////////////////////////////////////////////////////////
        private void BeforeLevelGeneration(uint rng_seed)
        {
            this.rng_seed = rng_seed;
        }

        private void AfterLevelGeneration() {
            // The starting workers spawn at x = 0, two units above the soil surface there.
            this.MakeWorkers(this.start_population,
                             new Vector2(0, SoilGrid.Instance.SurfaceAt(0f) + 2));

            // Initialize with a shrub seed
            PlantSpecies def = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
            // Two shrub seeds are given to start with.
            AddInventory(def, 2);
        }

        public void EnterGame() {
        }

        public void OnStockpileConstruct(Stockpile ss) {
        }

        public void OnStockpileDestroy(Stockpile ss) {
        }

        /// <summary>
        /// Objects without a SavePrefab are ignored; counts never go below zero, so a count of 1
        /// with delta -2 becomes 0.
        /// </summary>
        public void ChangePrefabInstanceCount(GameObject obj, int delta) {
            var regp = obj.GetComponent<SavePrefab>();
            if (regp != null) {
                string prefab_key = regp.prefab_key;
                int val;
                if (!prefab_instance_counts.TryGetValue(prefab_key, out val)) { val = 0; }
                val = val + delta;
                if (val < 0) { val = 0; }
                prefab_instance_counts[prefab_key] = val;
            }
        }

        /// <summary>
        /// TryGetValue leaves res at 0 for an unknown key.
        /// </summary>
        public int GetInstanceCountFor(string prefab_key) {
            int res = 0;
            prefab_instance_counts.TryGetValue(prefab_key, out res);
            return res;
        }

        public int GetInstanceCountFor(GameObject obj) {
            // The object is expected to carry a SavePrefab component.
            string prefab_key = obj.GetComponent<SavePrefab>().prefab_key;
            return GetInstanceCountFor(prefab_key);
        }

        /// <summary>
        /// DeregisterBuilding tests the same condition, so pop_cap_bonus should not change between
        /// the two calls or the building stays listed.
        /// </summary>
        public void RegisterBuilding(Building bb) {
            if (bb.pop_cap_bonus > 0) { houses.Add(bb); }
        }

        public void DeregisterBuilding(Building bb) {
            if (bb.pop_cap_bonus > 0) { houses.Remove(bb); }
        }

        public void RegisterOrb(SightOrb oo) {
            // Passing the new orb lets SendVisibleBoundsChanged also consider placing an
            // underground door below it.
            orbs.Add(oo);
            SendVisibleBoundsChanged(oo);
        }

        public void DeregisterOrb(SightOrb oo) {
            orbs.Remove(oo);
            // With null, only the bounds change is broadcast and no door is placed.
            SendVisibleBoundsChanged(null);
        }

        /// <summary>
        /// Grows AABB2.ZERO to cover each orb's bounds, adds the padding corners, then clips to the
        /// soil grid bounds when a grid exists.
        /// </summary>
        public AABB2 VisibleBounds {
            get {
                AABB2 result = AABB2.ZERO;
                for (int ii = 0; ii < orbs.Count; ii++) {
                    result.ExpandTo(orbs[ii].Bounds);
                }
                result.max += drag_region_padding.max;
                result.min += drag_region_padding.min;
                if(SoilGrid.Instance) {
                    result = SoilGrid.Instance.bounds.Intersection(result).Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Broadcasts the new bounds, then for a new orb takes the grid cell at LightCenter with
        /// radius subtracted from y and decides whether to place an underground door there.
        /// </summary>
        public void SendVisibleBoundsChanged(SightOrb new_orb) {
            AABB2 bounds = this.VisibleBounds;
            OnVisibleBoundsChanged(bounds);
            if(new_orb != null) {
                Vector2 top_left = new_orb.LightCenter;
                top_left.y -= new_orb.radius;
                SoilGrid sg = SoilGrid.Instance;
                var place_at = sg.WorldToGrid(top_left);
                // The threshold drops by a third of the horizontal distance from the grid centre,
                // capped at 80; with width 100 and x = 130 the distance is 80, so door_y is
                // place_at.y - 26.
                int distance_from_center = Mathf.Abs(place_at.x - SoilGrid.Instance.width / 2);
                int door_y = place_at.y - Mathf.Clamp(distance_from_center / 3, 0, 80);

                if(door_y < sg.door_altitude) {
                    // The door goes at place_at itself; door_y only decides whether one is placed.
                    sg.PlaceUndergroundDoor(place_at);
                }
            }
        }

        public GameObject Palace {
            get {
                // Found by tag on every access, with no caching.
                return GameObject.FindGameObjectWithTag("landarel_palace");
            }
        }

        /// Creates worker prefabs.
        public void MakeWorkers(int num) {
            SoilGrid grid = SoilGrid.Instance;
            // Spawns at x = 0 along the top edge of the soil grid's bounds.
            MakeWorkers(num, new Vector2(0, grid.bounds.TopLeft.y));
        }

        public void MakeWorkers(int num, Vector2 location) {
            for (int ii = 0; ii < num; ii++) {
                GameObject prefab = PrefabRegistry.Instance.Get<GameObject>("faerie.prefab");
                GameObject thing = Instantiate(prefab, location, Quaternion.identity) as GameObject;
                // Each new worker is registered with the save root under a unique name.
                SaveRoot.Instance.AddUniqueNamedSaveable(thing);
                Worker person = thing.GetComponent<Worker>();
                person.Owner = this;
                // Generate receives the worker's index before it is appended, so the first worker
                // gets 0.
                person.Generate(workers.Count);
                workers.Add(person);
            }
        }

        // Tea party always spawns three workers, plus a random number more (up to eight
        // in total).
        public string StartTeaParty() {
            // Costs 10 food, spent through SpendGlobal; on failure the error message is returned
            // and no one spawns.
            string err = SpendGlobal(new ResourceCost(Stockpile.Resource.FOOD, 10));
            if (err != null) { return err ; }
            int faeries_added = 3;
            int add_one_more;
            // Random.Range(0, 2) returns 0 or 1, so each pass is a coin flip that adds one faerie;
            // flips 1, 1, 0 give 5, and the loop stops at 8.
            do {
                add_one_more = UnityEngine.Random.Range(0, 2);
                faeries_added += add_one_more;
            } while(add_one_more > 0 && faeries_added < 8);
            MakeWorkers(faeries_added);
            // Resetting losses and the timer makes the next regular migration wait a full
            // interval.
            population_lost_this_wave = 0;
            migration_timer = 0;
            return string.Format("{0} extra faeries were attracted by the party", faeries_added);
        }

        public void RegisterCommand(PlayerCommand cmd) {
            orders.Add(cmd);
		}

        /// <summary>
        /// Returns the first non-cancelled command with the given task_class at a location equal to
        /// loc, or null.
        /// </summary>
        public PlayerCommand GetCommandOn(LocationRef loc, string task_class) {
            for(int ii = 0; ii < orders.Count; ii++) {
                PlayerCommand cmd = orders[ii];
                if(cmd.task_class == task_class && cmd.location.Equals(loc)
                    && !cmd.cancelled) {
                    return cmd;
                }
            }
            return null;
        }

        /// <summary>
        /// Among joinable commands of the class, returns the one nearest pos, comparing
        /// straight-line distances that must be strictly below max_distance; null if none.
        /// </summary>
        public PlayerCommand FindNearestCommandSeat(Vector2 pos, string task_class, float max_distance) {
            PlayerCommand closest = null;
            float sqd = max_distance;
            for(int ii = 0; ii < orders.Count; ii++) {
                PlayerCommand cmd = orders[ii];
                if(cmd.task_class != task_class || !cmd.CanJoin) { continue; }
                float dd = Vector2.Distance(cmd.GetPosition(), pos);
                if(dd < sqd) {
                    closest = cmd;
                    sqd = dd;
                }
            }
            return closest;
        }

        public Building GetClosestHouse(Vector3 pos, float max_dist) {
            Building result = null;
            // Squared distances are compared against max_dist squared, avoiding a square root per
            // house.
            float sqd = max_dist * max_dist;
            for(int ii = 0; ii < houses.Count; ii++) {
                // Only houses with no occupants that CreaturePath reports as accessible are
                // candidates.
                if(houses[ii].occupants == 0 && CreaturePath.IsAccessible(houses[ii])) {
                    float candidate = (houses[ii].transform.position - pos).sqrMagnitude;
                    if(candidate < sqd) {
                        sqd = candidate;
                        result = houses[ii];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks workers forward, removing destroyed entries and those with a cause of death; after
        /// each RemoveAt the index steps back one so the element that shifted into place is not
        /// skipped.
        /// </summary>
        public void ClearDeadWorkers(InGame game, float delta_time) {
            for(int ii = 0; ii < workers.Count; ii++) {
                Worker ww = workers[ii];

                if(ww == null) {
                    workers.RemoveAt(ii);
                    ii = ii - 1;
                    continue;
                }
                // Needs are advanced by delta_time before the death check, so a worker can die in
                // the same step its needs run out.
                ww.UpdateNeeds(delta_time);

                string cause_of_death = ww.GetCauseOfDeath;
                if(cause_of_death != null) {
                    game.FlashInfo(cause_of_death);
                    // Name and colour are stored before the object is destroyed so
                    // DoLastDepartedReturn can reuse them.
                    last_departed_name = workers[ii].name;
                    last_departed_color = workers[ii].ColorSet;
                    workers[ii].OnDeath();
                    GameObject.Destroy(workers[ii].gameObject);
                    workers.RemoveAt(ii);
                    ii = ii - 1;
                    // Each death lowers the next immigration batch via population_lost_this_wave.
                    population_lost_this_wave++;
                }
            }
        }

        public void UpdateCommands() {
            for(int ii = 0; ii < orders.Count; ii++) {
                // Cancelled or finished commands get CleanUp before removal, with the same index
                // step-back as ClearDeadWorkers.
                if (orders[ii].cancelled || orders[ii].IsComplete()) {
                    orders[ii].CleanUp();
                    orders.RemoveAt(ii);
                    ii = ii - 1;
				}
            }
		}

        public bool IsAlive() {
            // Counts as alive while physics_frame_count is below 2, even with no workers.
            return this.population > 0 || physics_frame_count < 2;
        }

        ////////////////////////////////////////////////////////////
        /// Player state
        ////////////////////////////////////////////////////////////
        public enum AlertLevel {
            FULL,
            OK,
            WARNING,
            DANGER,
            NUM_LEVELS
        }

        /// <summary>
        /// Integer division: 10 workers and 2 houses give 10 / 3 = 3 &gt; 2, DANGER; with 5 houses
        /// (10 + 1) / 2 = 5 &gt;= 5, WARNING; with 6 houses OK.
        /// </summary>
        public AlertLevel HousingAlertLevel {
            get {
                if(this.population / 3 > this.PopulationCap) { return AlertLevel.DANGER; }
                if((this.population + 1) / 2 >= this.PopulationCap) { return AlertLevel.WARNING; }
                return AlertLevel.OK;
            }
        }

        public AlertLevel FoodAlertLevel {
            get {
                // A full store reports FULL before any per-worker check; otherwise food per worker
                // at or below 1 is DANGER, so 4 food for 5 workers gives 0.8.
                if(this.food == this.food_cap) { return AlertLevel.FULL; }
                float num_days = (float)food / (float)population;
                if(num_days <= 1) { return AlertLevel.DANGER; }
                return AlertLevel.OK;
            }
        }

        public AlertLevel FoodCapAlertLevel {
            get {
                if(WeatherManager.Instance == null) { return AlertLevel.OK; }
				// Compares how many seasons the food cap lasts, at one unit per worker, against
				// the current season's enum value plus one; cap 20 with 8 workers is 2.5, so
				// WARNING if that value is 3.
				int remaining_seasons = (int)WeatherManager.Instance.Now.CurrentSeason + 1;
                float num_seasons = (float)food_cap / (float)population;
                if (num_seasons <= 1) { return AlertLevel.DANGER; }
                if (num_seasons < remaining_seasons) { return AlertLevel.WARNING; }
                return AlertLevel.OK;
            }
        }


        public AlertLevel WoodAlertLevel {
            get {
                // A full wood store warns; otherwise fewer than 6 wood is DANGER.
                if(wood == wood_cap) { return AlertLevel.WARNING; }
                return wood < 6 ? AlertLevel.DANGER : AlertLevel.OK;
            }
        }

        public AlertLevel MagicAlertLevel {
            get {
                // Both low magic (under 15) and a full store give WARNING; this property never
                // returns DANGER or FULL.
                if(magic < 15) { return AlertLevel.WARNING; }
                return magic == magic_cap ? AlertLevel.WARNING : AlertLevel.OK;
            }
        }

        private int MigrationBonus {
            get {
                // 0 is no palace. 6 is the max upgrades in the list.
                int upgrade_count = 0;
                GameObject palace = Palace;
                if(palace != null) {
                    // A palace with 2 upgrades gives index 3, a bonus of 18.
                    upgrade_count = palace.GetComponent<Building>().upgrades.Count + 1;
                }
                return migration_bonus_by_upgrade[upgrade_count];
            }
        }

        private int FastMigrationCap {
            get {
                // High-water mark plus palace bonus, at least 1; with a mark of 10 and no palace,
                // 10 - 3 = 7. The floor keeps the division in MyFixedUpdate away from zero.
                return Mathf.Clamp(PopHighWaterMark + MigrationBonus, 1, int.MaxValue);
            }
        }

        private void MigrateIn(int count) {
            // A count of zero or less spawns nobody but still resets losses and the timer.
            population_lost_this_wave = 0;
            if(count > 0) {
                this.MakeWorkers(count);
            }
            migration_timer = 0;
        }

        /// <summary>
        /// Below the high-water mark the larger fast range is used; fast 4 to 8 with 2 losses gives
        /// 2 to 5. The result can be zero or negative, and MigrateIn then spawns nobody.
        /// </summary>
        private int Immigration() {
            int num;
            if (this.population < this.PopHighWaterMark) {
                num = UnityEngine.Random.Range(this.fast_immigration_min, this.fast_immigration_max)
                    - population_lost_this_wave;
            } else {
                int popcap_bonus = 0;
                num = UnityEngine.Random.Range(this.immigration_min, this.immigration_max)
                    - population_lost_this_wave + popcap_bonus;
            }
            this.MigrateIn(num);
            return num;
        }

        private Worker DoLastDepartedReturn() {
            MigrateIn(1);
            // MakeWorkers appends, so the newcomer is the last element.
            Worker e = workers[workers.Count - 1];
            // The stored name and colour are applied once and then cleared, so later returns keep
            // their generated identity.
            if (!string.IsNullOrEmpty(last_departed_name)) {
                e.name = last_departed_name;
                e.ColorSet = last_departed_color;
                last_departed_name = null;
                last_departed_color = null;
            }
            return e;
        }

        private Stockpile GetWagonStockpile(Stockpile.Resource res) {
            // Returns the first stockpile on the wagon holding the resource, or null.
            Stockpile[] piles = Wagon.GetComponents<Stockpile>();
            for(int ii = 0; ii < piles.Length; ii++) {
                if(piles[ii].resource_type == res) { return piles[ii]; }
            }
            return null;
        }

        public void AddWagonResource(Stockpile.Resource res, int num_items) {
            Stockpile pile = GetWagonStockpile(res);
            // Capacity is raised by the same amount before adding, so the gift fits even in a full
            // pile.
            pile.AddCapacity(num_items);
            pile.Add(num_items);
        }

        ////////////////////////////////////////////////////////////
        //// Global economy
        ////////////////////////////////////////////////////////////
        public string CanAfford(ResourceCost cost) {
            // Checks the global total in resource_counts; null means affordable, otherwise a
            // message naming the resource.
            int at_hand = resource_counts[(int)cost.res_type];
            if(at_hand < cost.count) {
                return "Not enough " + cost.Resource.plural;
            }
            return null;
        }

        public string SpendGlobal(ResourceCost cost) {
            string err = CanAfford(cost);
            if(err == null) {
                List<Stockpile> output = new List<Stockpile>(50);
                // Player stores come first, then source stores, and only piles with
                // uncommitted_count above zero remain.
                StockpileDB.CopyByTypeInto(output, Stockpile.PileType.PLAYER_STORE, cost.res_type);
                StockpileDB.CopyByTypeInto(output, Stockpile.PileType.SOURCE_STORE, cost.res_type);
                StockpileDB.FilterStockpiles(output, (pile)=>pile.uncommitted_count > 0);
                // Drains piles in order until the cost is covered; a cost of 10 against piles of 6
                // and 8 takes 6, then 4.
                for(int ii = 0; ii < output.Count && cost.count > 0; ii++) {
                    int subtracted = Mathf.Min(output[ii].count, cost.count);
                    output[ii].Add(-subtracted);
                    cost.count -= subtracted;
                }
                return null;
            }
            return err;
        }

        /// <summary>
        /// True only during the fixed step in which migration_timer crosses sec, so each hint fires
        /// at most once per timer pass.
        /// </summary>
        private bool AtSecond(float sec) {
            return this.migration_timer < sec && this.migration_timer + Time.fixedDeltaTime >= sec;
        }

        public void MyFixedUpdate(InGame game) {
            UpdateCommands();
            // Goals are stamped before this step's migration and deaths change the population.
            UpdatePopulationGoals(InGame.Instance);

            var date = new GameCalendar(physics_frame_count);
            // During the first spring progress is forced to 1, which selects the slow interval.
            bool is_start_of_game = date.YearNo == 0 && date.CurrentSeason == GameCalendar.Season.Spring;
            float migration_progress =
                Mathf.Clamp01((float)this.population / (float)this.FastMigrationCap);

            if(is_start_of_game) {
                migration_progress = 1;
            }
            // Progress picks between fast and slow; 5 workers against a cap of 10 gives 0.5, so
            // (190 + 500) / 2 = 345 seconds.
            float seconds_per_migration = Mathf.Lerp(
                this.seconds_between_migration_fast, this.seconds_between_migration_slow,
                migration_progress);

            // While waiting, the timer advances and at most one hint per step fires, checked at
            // 20, 80 and 330 seconds in that order.
            if(this.migration_timer < seconds_per_migration) {
                this.migration_timer += Time.fixedDeltaTime;
                if(AtSecond(20) && (PopulationCap < (population /3))) {
                    // Not enough housing! note something.
                    if (PopulationCap == 0) {
                        game.AddNotification("general", string.Format(
                            "Welcome to {0}! The faeries need houses to sleep in. You can build them in the treetops.",
                            SaveManager.Instance.village_name));
                    } else {
                        game.AddNotification("general", string.Format("You need more houses."));
                    }
                } else if(AtSecond(80) && orbs.Count == 1 && magic >= 5) {
                    game.AddNotification("general_once", string.Format(
                        "Try building a {0}Sight Orb{1} so you can see farther from the wagon.",
                        NoteColor.YELLOW, NoteColor.END));
                } else if(AtSecond(330) && planted_seed_counts.Count == 0) {
                    game.AddNotification("general_once", string.Format(
                        "Try planting a thimbleberry bush to grow more {0}food{1} for winter. The more sunlight it gets, the more fruit it'll grow!",
                        NoteColor.FOOD, NoteColor.END));
                }
            } else {
                // Interval reached: first a crystal gift for a colony with no prism and low
                // crystal and magic, otherwise food-based immigration outside autumn and winter.
                // If neither applies the timer is not reset, so this check repeats every step
                // until one does.
                bool has_crystal_prism = this.GetInstanceCountFor("crystal.prefab") > 0;
                if(!has_crystal_prism && this.crystal < 3 && this.magic < 10) {
                    this.AddWagonResource(Stockpile.Resource.CRYSTAL, 3);
                    this.MigrateIn(1);
                    game.AddNotification("migration",
                                         string.Format("An extra faerie has arrived! She brought a gift of {0}crystal{1} too!",
                                                       NoteColor.CRYSTAL, NoteColor.END));
                } else if (this.food > 3 && date.CurrentSeason != GameCalendar.Season.Winter &&
                           date.CurrentSeason != GameCalendar.Season.Autumn) {
                    // Trigger 2: More food, and generic immigration. Not in autumn or winter, because starvation.
                    int num = this.Immigration();
                    // A result of zero or less produces no notification.
                    if (num == 1) {
                        game.AddNotification("migration", string.Format("An extra faerie has arrived!"));
                    } else if (num > 0) {
                        game.AddNotification("migration", string.Format("{0} extra faeries have arrived!", num));
                    }
                }
            }

            // Starvation rescue and seasonal hints run only when no message is queued; each hint
            // is tied to a season, a quarter of the day and some resource conditions.
            if(game.IsMessageQueueEmpty()) {
                this.CheckForStarvationLoss(game);
                if(date.CurrentSeason == GameCalendar.Season.Autumn && date.QuarterOfDay == 1 &&
                    GetInstanceCountFor("crystal.prefab") == 0 && magic < 8 && crystal >= 3) {
                    game.AddNotification("general_once",
                        "Build a prism in a beam of sunlight to make more sparkles. If it gets overgrown, you can dismantle it and get the ingredients back.");
                } else if(date.CurrentSeason == GameCalendar.Season.Autumn && date.QuarterOfDay == 1
                    && num_fireworks_fired == 0 && crystal < 5 && magic >= 8) {
                    game.AddNotification("general_once",
                        "You can mine crystal by blasting holes in the ground with fireworks.");
                } else if(date.CurrentSeason == GameCalendar.Season.Winter && date.QuarterOfDay == 1
                    && GetInstanceCountFor("torch.prefab") == 0 && wood >= 4 && num_fireworks_fired > 0) {
                    game.AddNotification("general_once",
                        "You can see underground by building torches.");
                } else if(date.CurrentSeason == GameCalendar.Season.Winter && date.QuarterOfDay == 1
                    && magic == magic_cap && GetInstanceCountFor("sparkle_hut.prefab") == 0 && crystal >= 3) {
                    game.AddNotification("general_once",
                        "You can store more sparkles by building a sparkle hut.");
                } else if(date.CurrentSeason == GameCalendar.Season.Winter && date.QuarterOfDay == 2
                    && wood == wood_cap && GetInstanceCountFor("woodshed.prefab") == 0 && num_idle > 0) {
                    game.AddNotification("general_once",
                        "You can build a woodshed to store wood so it doesn't rot on the ground.");
                }
            }

            // Dead workers are removed last, and the frame counter increments after everything
            // else, so all checks in this step see the same frame.
            ClearDeadWorkers(game, Time.fixedDeltaTime);
            physics_frame_count++;
        }

        public bool IsUnlocked(string uid) {
            bool result = false;
            // TryGetValue leaves result false for a missing uid.
            unlocks.TryGetValue(uid, out result);
            return result;
        }

        public void Unlock(string uid) {
            unlocks[uid] = true;
        }

        public void CheckForStarvationLoss(InGame game) {
            // Triggers only with exactly one worker under 12 seconds from starving: a faerie
            // returns with 4 food, plus a shrub seed if no crop seed is held.
            if(population == 1 && workers[0].SecondsTillStarve < 12) {
                var new_faerie = DoLastDepartedReturn();
                AddWagonResource(Stockpile.Resource.FOOD, 4);
                if(!HasFoodSeed()) {
                    PlantSpecies def = PrefabRegistry.Instance.Get<PlantSpecies>("shrub.asset");
                    AddInventory(def, 1);
                    game.AddNotification("migration",
                        string.Format("{0} came back! She brought gifts too: {1}food{2} and a seed!",
                                      new_faerie.name, NoteColor.FOOD, NoteColor.END));
                } else {
                    game.AddNotification("migration",
                        string.Format("{0} came back! She brought {1}food{2} too!",
                                      new_faerie.name, NoteColor.FOOD, NoteColor.END));
                }
            }

        }

        /// <summary>
        /// For each locked goal 1 to 7, stamps the current frame while population is below it; once
        /// reached, notifies once and unlocks "popgoal.N", which also stops further stamping.
        /// Reaching 20 unlocks goal 2, Hamlet, and names 30 as the next target.
        /// </summary>
        private void UpdatePopulationGoals(InGame game) {
            // First goal is always unlocked - target #2, ... #8.
            for (int goal_idx = 1; goal_idx < NUM_POPULATION_GOALS; goal_idx++) {
                string uid = string.Format("popgoal.{0}", goal_idx);
                if (!IsUnlocked(uid)) {
                    if (population < pop_goals[goal_idx].population) {
                        pop_goal_last_active[goal_idx] = physics_frame_count;
                    } else {
                        string msg = string.Empty;
                        if (goal_idx < NUM_POPULATION_GOALS - 1) {
                            msg = string.Format("\nSee if you can get {0} faeries.",
                                pop_goals[goal_idx + 1].population);
                        } else {
                            msg = "\nIt's the biggest city in the faerie realm!";
                        }
                        game.AddNotification(
                            "award",
                            string.Format(
                                "{0} has grown into a {1}. Look at all these new friends! {2}",
                                SaveManager.Instance.village_name, pop_goals[goal_idx].name, msg),
                            null, 7.0f);
                        Unlock(uid);
                    }
                }
            }
        }

        public void WelcomeBack() {
            // The unlock key makes this message appear only once per save.
            if (!IsUnlocked("welcomed_back")) {
                Unlock("welcomed_back");
                InGame.Instance.AddNotification("general",
                    "You made it! Is it over? Check around for damage. Does everything still work right?");
            }
        }

        /// <summary>
        /// Offsets from the soil grid's transform position and divides by the cell size, truncating
        /// toward zero; an offset of (3.2, 1.7) becomes (6.4, 3.4), giving cell (6, 3).
        /// </summary>
        private GridCoord WorldToGridCoord(Vector2 vec) {
            Vector2 top_left = (Vector2)soil_grid.transform.position;
            vec -= top_left;
            vec /= visibility_cell_size;
            return new GridCoord((int)vec.x, (int)vec.y);
        }

        /// <summary>
        /// With limit_picking_range off everything is visible; otherwise a point is visible when
        /// inside any orb's radius.
        /// </summary>
        public bool IsVisible(Vector3 pt) {
            if(!this.limit_picking_range) { return true; }
            for(int ii = 0; ii < orbs.Count; ii++) {
                SightOrb orb = orbs[ii];
                if(orb.InRadius(pt)) {
                    return true;
                }
            }
            return false;
        }

        public bool IsVisible(GameObject obj) {
            return IsVisible(obj.transform.position);
        }

        public bool IsVisible(Stockpile pile) {
            // Piles not limited by visibility are always visible.
            if(!pile.limited_by_visibility) { return true; }
            return IsVisible(pile.transform.position);
        }

        ////////////////////////////////////////////////////////////////////////////////
        /// Inventory management
        ////////////////////////////////////////////////////////////////////////////////
        private void LogInventory() {
            // Builds a single string of every held and planted entry and writes it in one
            // Debug.Log call.
            StringBuilder sb = new StringBuilder();
            foreach (InventoryEntry ent in this.inventory_entries) {
                sb.AppendFormat("Inventory:\t{0}\t{1}", ent.definition.name, ent.count);
            }
            foreach (InventoryEntry ent in this.planted_seed_counts) {
                sb.AppendFormat("Planted:\t{0}\t{1}", ent.definition.name, ent.count);
            }
            Debug.Log(sb.ToString());
        }

        public void AddInventory(ScriptableObject def, int delta = 1) {
            // Entries are matched by definition, so each definition has at most one entry; a
            // negative delta lowers the count but, unlike RemoveInventory, never removes the
            // entry.
            var entry = inventory_entries.Find((sc) => sc.definition == def);
            if (entry == null) {
                entry = new InventoryEntry();
                entry.definition = def;
                inventory_entries.Add(entry);
            }
            entry.count += delta;
        }

        /// <summary>
        /// Grants one seed each of eleven species.
        /// </summary>
        public void AllSeeds() {
            PrefabRegistry reg = PrefabRegistry.Instance;
            this.AddInventory(reg.Get<PlantSpecies>("beech.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("cedar.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("curlfern.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("dripple.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("fig.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("hexagon_tree.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("lankfruit.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("jellyvine.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("oak.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("pine.asset"), 1);
            this.AddInventory(reg.Get<PlantSpecies>("snakey.asset"), 1);
        }

        /// <summary>
        /// Removes one seed; the entry is deleted once its count reaches zero, and false is
        /// returned only when no entry exists.
        /// </summary>
        public bool RemoveInventory(ScriptableObject def) {
            var entry = inventory_entries.Find((sc) => sc.definition == def);
            if (entry == null) { return false; }
            entry.count -= 1;
            if (entry.count <= 0) {
                inventory_entries.RemoveAll((sc) => sc.definition == def);
            }
            return true;
        }

        public void FilterInventoryByType<T>(List<InventoryEntry> output) {
            // The output is cleared first, then holds the entries whose definition is a T.
            output.Clear();
            for(int ii = 0; ii < inventory_entries.Count; ii++) {
                if(inventory_entries[ii].definition is T) {
                    output.Add(inventory_entries[ii]);
                }
            }
        }

        /// <summary>
        /// True if any held seed is a PlantSpecies flagged is_crop.
        /// </summary>
        private bool HasFoodSeed() {
            for(int ii = 0; ii < this.inventory_entries.Count; ii++) {
                if(this.inventory_entries[ii].definition is PlantSpecies) {
                    PlantSpecies cast = this.inventory_entries[ii].definition as PlantSpecies;
                    if(cast.is_crop) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves one seed from inventory to planted_seed_counts; returns null on success or a
        /// message when none is held.
        /// </summary>
        public string PlantSeed(PlantSpecies species) {
            bool removed = RemoveInventory(species);
            if (!removed) { return "No " + species.name + " seeds left!"; }
            var entry = planted_seed_counts.Find((sc) => sc.definition == species);
            if (entry == null) {
                entry = new InventoryEntry();
                entry.definition = species;
                planted_seed_counts.Add(entry);
            }
            entry.count += 1;
            return null;
        }

        /// <summary>
        /// Reverses PlantSeed: the inventory is always credited, while the planted count is lowered
        /// only if an entry exists and is removed at zero.
        /// </summary>
        public void UndoPlantSeed(PlantSpecies species) {
            AddInventory(species);
            var entry = planted_seed_counts.Find((sc) => sc.definition == species);
            if (entry != null) {
                entry.count -= 1;
                if (entry.count <= 0) {
                    planted_seed_counts.RemoveAll((sc) => sc.definition == species);
                }
            }
        }
    }
}
