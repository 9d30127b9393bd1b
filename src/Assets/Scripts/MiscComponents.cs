/*
 * Runs a worker creature's two needs, hunger and wakefulness, which rise over time while it is
 * outside a building. It supplies the default tasks that the base Creature chooses among, and it
 * carries one resource type at a time in an attached Stockpile. UpdateNeeds advances the counters.
 * UpdateTask interrupts an interruptible task once an eat or sleep task becomes valid past a
 * threshold, and GetCauseOfDeath reports which counter went over its maximum. Start registers the
 * worker with its owner. Generate gives a new worker random needs, a unique name and a colour set.
 * PickUp, PutIn and Drop keep the carried sprite and flight animation in step with the inventory.
 */
using UnityEngine;
using System;
using Meteor.Voxel;
using ProtoBuf;

namespace LANDAREL
{
    [AddComponentMenu("LandaRel/Character/Worker")]
    [ProtoContract(SkipConstructor=true)]
    public class Worker : Creature, SaveableMonoBehaviour
    {
        /// <summary>
        /// Inventory capacity for each resource, indexed by the integer value of
        /// Stockpile.Resource, as are sprites_by_resource and carry_by_resource. In PickUp, a
        /// resource value of 4 or more throws IndexOutOfRangeException.
        /// </summary>
        public static readonly int[] inventory_size_by_resource = {2, 1, 5, 1};
        [HideInInspector]
        [ProtoMember(10)]
        public ByPath<Player> owner = new ByPath<Player>();
        public SpriteFlipbook idle_anim;
        public Sprite[] sprites_by_resource = new Sprite[4];
        public SpriteFlipbook[] carry_by_resource = new SpriteFlipbook[4];
        public Stockpile inventory;
        public SpriteRenderer speech_bubble;
        public Sprite sleep_speech;
        public Sprite eat_speech;
        public SpriteRenderer inventory_sprite;
        FlightMovement flight_movement;
        [ProtoMember(20)]
        public float hunger_seconds;
        /// <summary>
        /// Hunger thresholds in seconds. Above hunger_aborts_task (75) an interruptible task can
        /// give way to eating. Above hunger_max (100) GetCauseOfDeath reports starvation.
        /// </summary>
        public float hunger_max = 100;
        public float seconds_per_food = 50;
        public float eat_time = 10;
        public float hunger_aborts_task = 75;
        [ProtoMember(21)]
        public float wake_seconds;
        /// <summary>
        /// Wakefulness thresholds in seconds. Above sleepy_aborts_task (320) an interruptible task
        /// can give way to sleep. Above wake_max (360) GetCauseOfDeath reports that the worker had
        /// nowhere to sleep.
        /// </summary>
        public float wake_max = 360;
        public float sleep_time = 90;
        public float sleepy_aborts_task = 320;
        Building current_building;
        /// <summary>
        /// Used only for the first task search. Once a search has failed, TaskSearchRadius widens
        /// instead.
        /// </summary>
        protected float tight_search_radius = 5f;

        /// <summary>
        /// Ordered from worst to best mood. GetMoodStr picks an entry using 1 minus
        /// WorstNeedNormalised. Repeated entries give that mood more of the range, and the inline
        /// comments mark roughly where each band starts.
        /// </summary>
        readonly string[] mood_levels = {
            // 0%
            "Not angry, just disappointed",
            "Needs Chill Pill",
            // 20%
            "Stressed",
            // 30%
            "Concerned",
            // 40%
            "Philosophical",
            "Outwardly Cheerful",
            // 60%
            "Cautiously Optimistic",
            "Hopeful",
            // 80%
            "Cheerful",
            "Cheerful",
            // 90%
            "Happy",
            "Happy",
            "Happy",
            "Carefree",
            "Carefree",
            // 100%
            "Delighted"
        };

        ColorRemappingSet color_set;
        public ColorRemappingSets all_colors;
        public ColorRemappingSets first_colors;

        public int component_key { get { return -1; } }

        /// <summary>
        /// A null value falls back to FAERIE_DEFAULT. The set is applied at once to the renderer on
        /// the child named "charsprite", so that child must exist when this is assigned.
        /// </summary>
        [ProtoMember(30)]
        public ColorRemappingSet ColorSet
        {
            get { return color_set; }
            set
            {
                color_set = value ?? ColorRemappingSet.FAERIE_DEFAULT;
                SpriteRenderer transf = transform.FindChild("charsprite")
                                                 .GetComponent<SpriteRenderer>();
                color_set.Apply(transf);
            }
        }

        public override Player Owner
        {
            set { owner.Set(value); }
            get { return owner; }
        }

        public override string Details
        {
            get {
                return string.Format("{0}\n\n{1}\n",
                    GetMoodStr(),
                    current != null ? current.description : "No work. Relaxing"
                    );
            }
        }

        /// <summary>
        /// Time left before a need reaches its maximum at the current rate. It divides by
        /// NeedsSpeedMultiplier because UpdateNeeds multiplies by it. For example, hunger 70 of 100
        /// gives a worst need of 0.7, so the multiplier is 0.6 and the result is (100 - 70) / 0.6 =
        /// 50 seconds.
        /// </summary>
        public float SecondsTillStarve { get { return (hunger_max - hunger_seconds) / NeedsSpeedMultiplier; } }
        public float SecondsTillExhausted { get { return (wake_max - wake_seconds) / NeedsSpeedMultiplier; } }
        /// <summary>
        /// The larger of the two need fractions: 0 when fully rested and fed, 1 at a maximum. The
        /// counters are not clamped here, so the result can exceed 1.
        /// </summary>
        public float WorstNeedNormalised
        {
            get
            {
                float hunger = hunger_seconds / hunger_max;
                float sleepiness = wake_seconds / wake_max;
                return Mathf.Max(hunger, sleepiness);
            }
        }

        /// <summary>
        /// Hunger stops rising while TimeOfDay is below 0.5 on day 0 of any year after year 0.
        /// </summary>
        bool IsHungerPaused
        {
            get
            {
                var now = WeatherManager.Instance.Now;
                return (now.YearNo > 0
                        && now.DayOfYear == 0
                        && now.TimeOfDay < 0.5f);
            }
        }

        /// <summary>
        /// Once the worse need passes 0.6, needs growth and task progress are scaled by 0.6.
        /// UpdateNeeds also hands this value to the flight movement. For example, hunger 65 of 100
        /// gives 0.65, so the multiplier is 0.6.
        /// </summary>
        public float NeedsSpeedMultiplier
        {
            get { return WorstNeedNormalised > 0.6f ? 0.6f : 1f; }
        }

        public float Speed
        {
            get { return flight_movement.AverageSpeed; }
        }

        /// <summary>
        /// After any failed search, the radius becomes the distance the worker can fly before its
        /// nearest need runs out. For example, 50 seconds left at an average speed of 2 gives a
        /// radius of 100.
        /// </summary>
        protected override float TaskSearchRadius
        {
            get
            {
                if (num_failed_task_searches == 0) { return tight_search_radius; }
                float seconds_remaining = Mathf.Min(SecondsTillStarve, SecondsTillExhausted);
                return seconds_remaining * flight_movement.AverageSpeed;
            }
        }

        /// <summary>
        /// flight_movement is null unless the mover is a FlightMovement. Speed, TaskSearchRadius,
        /// UpdateNeeds, PickUp, PutIn and Drop all dereference it.
        /// </summary>
        void Awake()
        {
            flight_movement = mover as FlightMovement;
        }

        /// <summary>
        /// The last argument of each CommandTask and HaulTask is its priority factor. Each HaulTask
        /// also names a source pile type, a destination pile type, a resource and a count.
        /// UpdateTask looks up the first SleepTask and EatTask in this list, so both must stay in
        /// it.
        /// </summary>
        protected override Task[] ConstructDefaultTasks()
        {
            return new Task[] {
                new SleepTask(this),
                new EatTask(this),
                // Build priority of near build tasks == 1.6m/s walk speed (x2)
                new CommandTask(this, "BuildTask", 1.6f),
                // Harvest priority == 1.5 (x2)
                new CommandTask(this, "PlantTask", 1.5f),
                new CommandTask(this, "DemolishTask", 1.5f),
                new CommandTask(this, "PruneTask", 1.0f),
                // Fill blueprint priority ==  6m/s job switch time
                // This is a hack to make generators refuel more reliably, by making fuel
                // cheaper than another search.
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.FOOD, 1, 2.0f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.WOOD, 1, 2.0f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.CRYSTAL, 1, 1.2f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.MAGIC, 5, 1.8f),
                new HaulTask(this, Stockpile.PileType.PLAYER_STORE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.FOOD, 1, 1.0f),
                new HaulTask(this, Stockpile.PileType.PLAYER_STORE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.WOOD, 1, 1.0f),
                new HaulTask(this, Stockpile.PileType.PLAYER_STORE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.MAGIC, 5, 1.0f),
                new HaulTask(this, Stockpile.PileType.SOURCE_STORE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.MAGIC, 5, 1.0f),
                new HaulTask(this, Stockpile.PileType.PLAYER_STORE, Stockpile.PileType.WORK_SITE, Stockpile.Resource.CRYSTAL, 1, 1.0f),
                // Collect priority == 10m/s job switch time
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.FOOD, 1, 1.9f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.WOOD, 1, 1.5f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.CRYSTAL, 1, 0.7f),
                new HaulTask(this, Stockpile.PileType.SOURCE, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.MAGIC, 1, 1.7f),
                new HaulTask(this, Stockpile.PileType.SOURCE_STORE, Stockpile.PileType.PLAYER_STORE, Stockpile.Resource.MAGIC, 5, 1.0f),
                // Upgrade priority == 100m/s job switch time
                new CommandTask(this, "UpgradeTask", 0.5f),
            };
        }

        /// <summary>
        /// Finds the speech bubble and inventory renderers by child name, and hides the inventory
        /// sprite until PickUp shows it. The Contains check keeps the owner's worker list free of
        /// duplicates.
        /// </summary>
        public override void Start()
        {
            base.Start();
            inventory = GetComponent<Stockpile>();
            speech_bubble = transform.FindChild("speechbubble")
                                     .GetComponent<SpriteRenderer>();
            inventory_sprite = transform.FindChild("charsprite").FindChild("inventory_sprite")
                                        .GetComponent<SpriteRenderer>();
            inventory_sprite.enabled = false;
            mover.Init(this);

            if (!Owner.workers.Contains(this))
            {
                Owner.workers.Add(this);
            }
        }

        /// <summary>
        /// Compares GameObject names against the workers already in the owner's list.
        /// </summary>
        bool NameUnique(string name)
        {
            return Owner.workers.Find((Worker ww) => ww.name == name) == null;
        }

        /// <summary>
        /// Starting hunger is random between 0 and seconds_per_food, and wakefulness between 0 and
        /// wake_max / 3 (0 to 120 with the defaults), so new workers' needs are staggered. Names
        /// are drawn until one is not already used by a worker of the same owner. Workers 0 to 2
        /// take fixed sets from first_colors.sets, which needs at least three entries. Later
        /// workers are dealt a set from all_colors.
        /// </summary>
        public void Generate(int nth)
        {
            hunger_seconds = UnityEngine.Random.Range(0f, seconds_per_food);
            wake_seconds = UnityEngine.Random.Range(0f, wake_max/3f);
            string name;
            do
            {
                name = FaerieNames.MakeName();
            } while (!NameUnique(name));
            gameObject.name = name;
            if (nth < 3)
            {
                ColorSet = first_colors.sets[nth];
            }
            else
            {
                ColorSet = all_colors.Deal();
            }
        }

        /// <summary>
        /// protobuf-net calls this after loading. If there is no current building, it clears the
        /// speech bubble through SetSpeech(null).
        /// </summary>
        [ProtoAfterDeserialization]
        void LoadFixup()
        {
            if (current_building == null) { SetSpeech(null); }
        }

        /// <summary>
        /// Needs advance only while the worker is outside a building. For example, 1 second at a
        /// multiplier of 0.6 adds 0.6 to both counters, and hunger is skipped during the pause. The
        /// seconds are scaled by the multiplier from before this step. The flight movement receives
        /// the value recomputed after the counters change.
        /// </summary>
        public void UpdateNeeds(float seconds)
        {
            if(CurrentBuilding == null)
            {
                seconds *= NeedsSpeedMultiplier;

                if (!IsHungerPaused) { hunger_seconds += seconds; }
                wake_seconds += seconds;
                flight_movement.needs_speed_multiplier = NeedsSpeedMultiplier;
            }
        }

        /// <summary>
        /// Hunger is checked before sleepiness, and sleep is only tried when eating finds nothing
        /// valid. Each check calls FindBestUtilScore with float.MaxValue. The current task is
        /// interrupted and cleared only if that search leaves the need's task valid, so a worker
        /// with no reachable food or bed keeps working.
        /// </summary>
        protected override void UpdateTask(float seconds)
        {
            if(current.CanInterrupt)
            {
                // Check needs
                bool should_abort = false;
                if(hunger_seconds > hunger_aborts_task && !IsHungerPaused)
                {
                    var hungry = GetFirstTaskOfType<EatTask>();
                    hungry.FindBestUtilScore(float.MaxValue);
                    should_abort = hungry.IsValid;
                }
                if(!should_abort && wake_seconds > sleepy_aborts_task)
                {
                    var sleepy = GetFirstTaskOfType<SleepTask>();
                    sleepy.FindBestUtilScore(float.MaxValue);
                    should_abort = sleepy.IsValid;
                }
                if(should_abort)
                {
                    current.Interrupt();
                    current = null;
                }
                else
                {
                    base.UpdateTask(seconds * NeedsSpeedMultiplier);
                }
            }
            else
            {
                // Progress is more important than needs for drop-tasks etc
                base.UpdateTask(seconds * NeedsSpeedMultiplier);
            }
        }

        /// <summary>
        /// A reason from the base class takes precedence, and hunger is checked before wakefulness.
        /// A worker that ran out of wakefulness while housing is OK and the population cap is above
        /// zero is reported as having houses too far away.
        /// </summary>
        public override string GetCauseOfDeath
        {
            get {
                string reason = base.GetCauseOfDeath;
                if(reason != null) { return reason; }
                if(hunger_seconds > hunger_max)
                {
                    return "A faerie left because there was nothing to eat";
                }
                else if(wake_seconds > wake_max)
                {
                    var player = Owner as Player;
                    if(player.HousingAlertLevel == Player.AlertLevel.OK
                        && player.PopulationCap > 0)
                    {
                        return "A faerie left because the houses were all too far";
                    }
                    return "A faerie left because there was nowhere to sleep";
                }
                return null;
            }
        }

        /// <summary>
        /// Entering from outside hides the character, adds one to the building's occupants and
        /// plays the door-close sound. Leaving, or changing to a different building, shows the
        /// character, takes one from the old building's occupants and plays the door-open sound.
        /// Assigning the same building again only stores it.
        /// </summary>
        public Building CurrentBuilding {
            get { return current_building; }
            set
            {
                if(current_building == null && value != null)
                {
                    char_renderer.enabled = false;
                    value.occupants += 1;
                    DarkTonic.MasterAudio.MasterAudio
                        .PlaySound3DAtTransformAndForget("door_close", transform);
                }
                else if(current_building != null && value != current_building)
                {
                    char_renderer.enabled = true;
                    current_building.occupants -= 1;
                    DarkTonic.MasterAudio.MasterAudio
                        .PlaySound3DAtTransformAndForget("door_open", transform);
                }
                current_building = value;
            }
        }

        /// <summary>
        /// Drops the task first, then leaves the building through CurrentBuilding, so the occupant
        /// count and visibility are restored.
        /// </summary>
        public void Evict()
        {
            RemoveTask();
            CurrentBuilding = null;
        }

        public bool IsCarrying { get { return inventory.count != 0; } }

        /// <summary>
        /// The inventory is reset to the pile's resource type and its capacity before anything
        /// moves, so the type previously carried is overwritten. A food pickup from a SOURCE pile
        /// on a plant part raises that plant's num_food_harvested before the transfer.
        /// CheckDieWarning in AutoGrowController reads that count. Returns whatever TransferTo
        /// reports as moved.
        /// </summary>
        public int PickUp(Stockpile pile, int max_count)
        {
            inventory.resource_type = pile.resource_type;
            inventory.capacity = inventory_size_by_resource[(int)pile.resource_type];
            flight_movement.FlyAnim = carry_by_resource[(int)pile.resource_type];
            inventory_sprite.sprite = sprites_by_resource[(int)pile.resource_type];
            inventory_sprite.enabled = true;
            if(pile.pile_type == Stockpile.PileType.SOURCE
                && pile.resource_type == Stockpile.Resource.FOOD)
            {
                var part = pile.GetComponent<PlantPart>();
                if(part != null && part.owner != null)
                {
                    part.owner.num_food_harvested += 1;
                }
            }
            return pile.TransferTo(inventory, max_count, current);
        }

        /// <summary>
        /// Passes -1 as the limit, as Drop does. The carry visuals are cleared whatever count is
        /// moved.
        /// </summary>
        public int PutIn(Stockpile pile)
        {
            var moved = inventory.TransferTo(pile, -1, current);
            flight_movement.FlyAnim = null;
            inventory_sprite.enabled = false;
            return moved;
        }

        /// <summary>
        /// Spawns a dropped-item pile at the worker's position and registers it for saving under
        /// "dropinv". Its capacity is set to exactly the carried count before the transfer, and
        /// afterwards the worker's count is forced to zero.
        /// </summary>
        public void Drop()
        {
            GameObject proto = PrefabRegistry.Instance.Get<GameObject>("dropped_inventory_item.prefab");
            var instance = UnityEngine.Object.Instantiate(proto, transform.position, Quaternion.identity) as GameObject;
            SaveRoot.Instance.AddSaveable(instance, "dropinv");
            var pile = instance.GetComponent<Stockpile>();
            pile.resource_type = this.inventory.resource_type;
            pile.capacity = this.inventory.count;
            this.inventory.TransferTo(pile, -1);
            this.inventory.count = 0;
            inventory_sprite.enabled = false;
            flight_movement.FlyAnim = null;
        }

        /// <summary>
        /// Resetting eulerAngles keeps the bubble at zero world rotation whatever the worker's
        /// orientation.
        /// </summary>
        public void SetSpeech(Sprite sprite)
        {
            if(sprite != null)
            {
                speech_bubble.gameObject.SetActive(true);
                speech_bubble.sprite = sprite;
                speech_bubble.transform.eulerAngles = Vector3.zero;
            }
            else
            {
                speech_bubble.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// For example, hunger 0.3 and sleepiness 0.2 give a worst need of 0.3, so the mood is
        /// chosen at 0.7. "(Slowed)" is appended whenever the needs multiplier is below 1.
        /// </summary>
        string GetMoodStr()
        {
            string mood = Util.NormalisedChoose(mood_levels, 1f - WorstNeedNormalised);
            if(NeedsSpeedMultiplier < 1f)
            {
                return mood + "\n(Slowed)";
            }
            return mood;
        }
    }
}
