/*
 * Decides when and where one plant adds a new part, and keeps a status string and emoticon that
 * explain why growth is or isn't happening. PeriodicUpdate spreads plants across batches, or runs
 * every fifth call in turbo mode. In daylight it calls DoUpdate, which charges upkeep, sheds
 * leaves at a loss, or calls Grow when stored light beats a safety margin. Grow uses
 * BreadthFirstTraverse from growth_root to find the first missing child link that CanGrow accepts,
 * then has the Plant create the part and pay for it. The Flower component reads last_profit and
 * raises cant_grow_food, which each DoUpdate consumes and resets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDAREL
{
    [AddComponentMenu("LandaRel/Plant/Auto Grow Controller")]
    public class AutoGrowController : PeriodicSimulation
    {
        /// <summary>
        /// Where to grow: the existing parent part, the definition node of the new part and the
        /// link that joins them.
        /// </summary>
        struct GrowTraverseResult
        {
            public PlantPart parent;
            public PlantDefinitionNode definition;
            public PlantDefinitionLink link_definition;
        }

        /// <summary>
        /// StatusEmoticon compares last_status against these strings by value, so a new status also
        /// needs a branch there.
        /// </summary>
        public static readonly string STATUS_DEFAULT = "Growing";
        public static readonly string STATUS_CANT_GROW_FRUIT = "Shaded\nLess fruit growth";
        public static readonly string STATUS_BREAKEVEN = "Shaded";
        public static readonly string STATUS_LOSS = "Too Shaded";
        public static readonly string STATUS_DEAD = "Dead";
        public static readonly string STATUS_DORMANT = "Dormant";
        public static readonly string STATUS_AT_CAP = "Would like Fertiliser";
        public static readonly string STATUS_MAX_SIZE = "At Maximum Size";
        public static readonly string STATUS_COLLISION = "No Room";
        public static readonly string STATUS_TOO_BENT = "Too Bent";
        public static readonly string STATUS_ALL_SEVERED = "Stems all end in stumps\nFertilising a stump will regrow it";

        /// <summary>
        /// Reused by every traversal and cleared at the start of each one.
        /// </summary>
        private Queue<PlantPart> traversal_todo = new Queue<PlantPart>(64); 
        private Plant model;
        PlantSpecies species;
        /// <summary>
        /// Shared by all controllers, so successive plants take batches 0, 1, ...
        /// update_every_nth_obj - 1 and then wrap around.
        /// </summary>
        static int next_instance_batch = 0;
        int instance_batch;
        public PlantPart growth_root;
        public bool turbo_mode;
        int turbo_mode_num_updates = 0;
        int turbo_mode_update_period = 5;
        /// <summary>
        /// Either 1 or -1. It sets the child scan direction for the first part of each traversal.
        /// </summary>
        int xflip;
        public string last_status = STATUS_DEFAULT;

        // Normal AutoGrowth Emoticons
        [SerializeField] Sprite emoticon_growing;
        [SerializeField] Sprite emoticon_breakeven;
        [SerializeField] Sprite emoticon_loss;
        [SerializeField] Sprite emoticon_dead;
        [SerializeField] Sprite emoticon_dormant;
        [SerializeField] Sprite emoticon_at_cap;
        [SerializeField] Sprite emoticon_collision;
        [SerializeField] Sprite emoticon_too_bent;
        [SerializeField] Sprite emoticon_all_severed;

        /// <summary>
        /// Reset at the start of each DoUpdate. CanGrow and BreadthFirstTraverse count failures
        /// here, and DoUpdate then picks a failure status from them.
        /// </summary>
        bool warned_shaded = false;
        int last_status_num_collisions = 0;
        int last_status_num_too_bent = 0;
        int last_status_num_too_costly = 0;

        // These variables are used by Flower HACK
        public int last_profit = 0;
        public int cant_grow_food = 0;
        public int total_leaves = 0;
        public int lit_leaves = 0;

        /// <summary>
        /// A hard cap on stems that applies to every species, whatever max_stems_total says.
        /// </summary>
        public const int MAX_STEMS = 900;

        /// <summary>
        /// CANT_GROW_FRUIT shares the breakeven emoticon, MAX_SIZE shares the growing one, and any
        /// unlisted string gives null.
        /// </summary>
        public Sprite StatusEmoticon
        {
            get {
                if (last_status == STATUS_DEFAULT) { return emoticon_growing; }
                else if (last_status == STATUS_CANT_GROW_FRUIT) { return emoticon_breakeven; }
                else if (last_status == STATUS_BREAKEVEN) { return emoticon_breakeven; }
                else if (last_status == STATUS_LOSS) { return emoticon_loss; }
                else if (last_status == STATUS_DEAD) { return emoticon_dead; }
                else if (last_status == STATUS_DORMANT) { return emoticon_dormant; }
                else if (last_status == STATUS_AT_CAP) { return emoticon_at_cap; }
                else if (last_status == STATUS_MAX_SIZE) { return emoticon_growing; }
                else if (last_status == STATUS_COLLISION) { return emoticon_collision; }
                else if (last_status == STATUS_TOO_BENT) { return emoticon_too_bent; }
                else if (last_status == STATUS_ALL_SEVERED) { return emoticon_all_severed; }
                else { return null; }
            }
        }

        /// <summary>
        /// Batch assignment example with update_every_nth_obj = 3: the first four controllers get
        /// batches 0, 1, 2 and 0. StopTurboGrowth points growth_root at the trunk. A species
        /// force_traversal_order of 0 means a random direction; any other value is used as xflip
        /// directly.
        /// </summary>
        public override void Start()
        {
            base.Start();
            model = GetComponent<Plant>();
            species = model.species;
            instance_batch = next_instance_batch;
            next_instance_batch = (next_instance_batch+=1) % update_every_nth_obj;

            StopTurboGrowth();
            if(species.force_traversal_order == 0)
            {
                xflip = UnityEngine.Random.Range(0, 2) == 1 ? 1 : -1;
            }
            else
            {
                xflip = species.force_traversal_order;
            }
        }

        /// <summary>
        /// A living plant becomes dormant; otherwise the plant is dead or missing. Either way the
        /// leaf counts are zeroed.
        /// </summary>
        void OnDisable()
        {
            if(model && !model.dead)
            {
                last_status = STATUS_DORMANT;
                lit_leaves = 0;
                total_leaves = 0;
            }
            else
            {
                last_status = STATUS_DEAD;
                lit_leaves = 0;
                total_leaves = 0;
            }
        }

        Vector3 GetRandomDir() {
            return new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)).normalized;
        }

        /// <summary>
        /// grow_attempts is counted even when nothing is found. The cost is read from the new
        /// part's PlantPart and paid through its parent. UpdateRoot runs after every successful
        /// growth.
        /// </summary>
        public GameObject Grow()
        {
            model.grow_attempts++;
            var grow_at = BreadthFirstTraverse(growth_root);
            if(grow_at != null) 
            {
                var stuff = (GrowTraverseResult)grow_at;
                GameObject new_part_go = model.Grow(
                    stuff.parent.gameObject,
                    stuff.definition,
                    stuff.link_definition);
                PlantGrowCost new_part_cost = new_part_go.GetComponent<PlantPart>().cost;
                model.SpendResources(new_part_cost, stuff.parent.gameObject);
                if( new_part_go.CompareTag("landarel_stem") ) { model.num_stems++; }
                model.UpdateRoot();

                return new_part_go;
            }
            return null;
        }

        /// <summary>
        /// Restricts the growth search to the subtree under the given part. DoUpdate calls
        /// StopTurboGrowth once an update grows nothing.
        /// </summary>
        public void StartTurboGrowthAt(PlantPart part)
        {
            growth_root = part;
            turbo_mode = true;
        }

        /// <summary>
        /// If the plant has no trunk yet, growth_root keeps its current value.
        /// </summary>
        void StopTurboGrowth()
        {
            if (model.trunk != null) { growth_root = model.trunk.GetComponent<PlantPart>(); }
            turbo_mode = false;
        }

        /// <summary>
        /// Checks, in order: cost, the stem caps, the bud limit, the link criteria and collisions.
        /// Only cost and collision failures are counted, so the order decides which failure status
        /// DoUpdate can report.
        /// </summary>
        bool CanGrow(PlantPart parent_part,
                            GameObject prefab,
                            PlantDefinitionNode node,
                            PlantDefinitionLink link)
        {
            var prefab_part = prefab.GetComponent<PlantPart>();

            PlantGrowCost growth_cost = prefab_part.cost;
            bool enough = model.CanSpendResources(growth_cost, parent_part.gameObject);
            if(!enough)
            {
                last_status_num_too_costly++;
                return false;
            }

            if(prefab_part.CompareTag("landarel_stem"))
            {
                if(model.num_stems >= AutoGrowController.MAX_STEMS)
                {
                    return false;
                }
                
                // At the species cap a further stem is allowed only while the plant has fertiliser
                // and this parent is using some of it.
                if(species.max_stems_total != -1
                    && model.num_stems >= species.max_stems_total)
                {
                    // We've hit our global stem limit. If we'd like to grow another
                    // stem, we must be needing fertiliser, so check for excess.
                    if(model.total_fertiliser <= 0) { return false; }

                    // If this plant is using any of our fertiliser, then everything
                    // is okay. The simulation will start growing where it first can.
                    // Note that this prevents this plant from regrowing stumps that
                    // have had their tops severed.
                    if (parent_part.GetFertilised() <= 0) { return false; }
                }
            }

            // Limit total simultaneous buds
            bool is_or_wants_bud = node.can_fertilise;
            // Passes when buds are unlimited, when num_buds is at most the maximum, or when this
            // growth would not add a new bud, because the node cannot fertilise or the parent is
            // already a bud. Since num_buds equal to the maximum still passes, the count can reach
            // one over it. For example, a maximum of 2 with 3 buds blocks a can_fertilise node
            // grown from a non-bud parent.
            bool bud_ok = (species.max_simultaneous_buds == -1
              || (model.num_buds <= species.max_simultaneous_buds
                  || !(is_or_wants_bud && !parent_part.IsBud) ) );
            if(!bud_ok)
            {
                return false;
            }

            // Check the link-to-grow-dist satisfies the parent's criteria
            int num_ancestors = parent_part.GetNumAncestors() + 1;
            bool link_grow_ok =
                parent_part.MeetsLinkSurviveCriteria(link, 1)
                            && bud_ok
                            && num_ancestors >= link.min_parent_ancestors
                            && num_ancestors <= link.max_parent_ancestors
                            && link.InRange(link.GetAbsoluteAngleDegrees(parent_part.transform, node));
            if(!link_grow_ok)
            {
                return false;
            }
            
            // Check for collisions
            bool grow_check = !parent_part.GetGrowCollision(prefab, link.angle_degrees).HasValue;

            if(!grow_check)
            {
                last_status_num_collisions++;
                return false;
            }
            
            // OK to grow
            return true;
        }

        /// <summary>
        /// Visits parts in queue order and returns the first empty child slot that CanGrow accepts,
        /// or null if there is none. The scan direction flips after every dequeued part, not every
        /// level. With xflip 1 and children [a, b, c], the root scans a, b, c and the next part
        /// scans its children last to first. An existing child is queued only if it allows
        /// traversal; otherwise it counts as too bent.
        /// </summary>
        GrowTraverseResult? BreadthFirstTraverse(PlantPart search_root)
        {
            traversal_todo.Clear();
            traversal_todo.Enqueue(search_root);
            int flip = this.xflip;
            while(traversal_todo.Count > 0)
            {
                var part = traversal_todo.Dequeue();
                PlantDefinitionNode part_node = part.definition;
                int xx = flip == 1 ? 0 : part_node.children.Length-1;
                while(xx < part_node.children.Length && xx >= 0)
                {
                    PlantDefinitionLink link2child = part_node.children[xx];
                    PlantPart child = part.GetChild(link2child);
                    if(child == null)
                    {
                        // Throws KeyNotFoundException if the link names a child that the species
                        // does not define.
                        PlantDefinitionNode child_node = species.node_by_name[link2child.child_name];
                        var child_prefab = child_node.prefab;
                        if(CanGrow(part, child_prefab, child_node, link2child))
                        {
                            return new GrowTraverseResult(){
                                link_definition = link2child, 
                                definition = child_node,
                                parent = part
                            };
                        }
                    }
                    else if(child.AllowsGrowthTraversal())
                    {
                        traversal_todo.Enqueue(child);
                    }
                    else {
                        last_status_num_too_bent++;
                    }
                    xx += flip;
                }
                flip = -flip;
            }
            return null;
        }

        private void DebugDrawResources()
        {
            if( Util.channel_enabled["tree.resources"])
            {
                float max_cap_radius = Mathf.Sqrt(model.light_capacity)/20.0f;
                float max_cap_diameter = max_cap_radius*2.0f;
                float max_cap_half = max_cap_radius / 2.0f;
                float fill = (float)model.light_units / (float)model.light_capacity;
                int dummy_lit;
                int dummy_leaves;
                float upkeep = (float)(model.GetUpkeep(out dummy_lit, out dummy_leaves)) / (float)model.light_capacity;
                float tolerance = 30.0f*Time.fixedDeltaTime;
                Vector3 adjust = new Vector3(0.05f, 0.05f);
            }
        }

        /// <summary>
        /// Each addition credits 120 light per leaf under the trunk to pending_light; 5 leaves add
        /// 600. It then runs a full DoUpdate, ignoring daylight and batching. The out arguments
        /// also refresh the lit_leaves and total_leaves fields. Returns true only if the final
        /// status is STATUS_DEFAULT.
        /// </summary>
        public bool GrowImmediate(int num_additions)
        {
            PlantPart root = model.trunk.GetComponent<PlantPart>();
            while(num_additions > 0)
            {
                int num_leaf_descendents = root.NumDescendentsWithTag("landarel_leaf");
                int additional_light = num_leaf_descendents * 120;
                model.pending_light += additional_light;
                num_additions--;
                int upkeep = model.GetUpkeep(out lit_leaves, out total_leaves);
                DoUpdate(upkeep, total_leaves);
            }
            return last_status == STATUS_DEFAULT;
        }

        /// <summary>
        /// last_profit is this step's incoming light minus upkeep. net is computed from stored
        /// light before upkeep is charged, less safety_margin_turns turns of upkeep. For example,
        /// 1000 stored light, upkeep 100 and a margin of 5 give a net of 500. Turbo mode skips the
        /// upkeep charge and the alive check.
        /// </summary>
        private void DoUpdate(int upkeep, int total_leaves)
        {
            last_status_num_collisions = 0;
            last_status_num_too_bent = 0;
            last_status_num_too_costly = 0;
            last_profit = model.pending_light - upkeep;
            int net = model.light_units - species.safety_margin_turns*upkeep;
            if(!turbo_mode)
            {
                last_status = STATUS_DEFAULT;
                model.ProcessUpkeep(upkeep);
                if(!model.CheckAlive()) { return; }
            }

            // The loss branch needs both a negative profit and less stored light than one upkeep,
            // so a plant with reserves keeps growing through a loss. In turbo mode it is never
            // taken.
            if(!turbo_mode
                && last_profit < 0
                && model.light_units < upkeep)
            {
                last_status = STATUS_LOSS;

                // Evaluate how many leaves we have to drop to make profit
                int light_per_leaf = upkeep / (total_leaves != 0 ? total_leaves : 1);
                // For example, upkeep 300 over 10 leaves is 30 per leaf, so a profit of -90 drops
                // 3 leaves. Needing to drop every leaf kills the plant instead.
                int leaves_to_drop = -last_profit / light_per_leaf;
                
                if(leaves_to_drop >= total_leaves)
                {
                    model.Die();
                }
                else
                {
                    model.DropLeaves(model.trunk.GetComponent<PlantPart>(), leaves_to_drop);

                    // Bonus points for not farming our own food
                    if(species.is_crop)
                    {
                        // 500 per fruit works out as a design value of 2 points for 120 light
                        int FOODY_BONUS = 500;
                        // For example, dropping 3 leaves adds 1500 light, clamped to
                        // light_capacity.
                        int food = FOODY_BONUS*leaves_to_drop;
                        model.light_units = Mathf.Clamp(model.light_units + food, 0,
                                                                         model.light_capacity);
                        CheckDieWarning(last_status);
                    }
                }
            }
            else
            {
                // If we have surplus, grow into it.
                GameObject new_growth = null;
                // Growth is tried only while stored light exceeds the safety margin.
                if(net > 0)
                {
                    last_status = STATUS_DEFAULT;
                    // Clearing warned_shaded lets CheckDieWarning warn again in a later loss.
                    if(last_profit > 80) { warned_shaded = false; }
                    new_growth = Grow();
                    if(new_growth != null)
                    {
                        // A part grown while unprofitable is reported as a loss, unless the plant
                        // has fewer than 2 leaves.
                        if(last_profit > 0 || total_leaves < 2)
                        {
                            last_status = STATUS_DEFAULT;
                        }
                        else
                        {
                            last_status = STATUS_LOSS;
                        }
                    }
                    // Check failure conditions
                    else if (last_status == STATUS_DEFAULT)
                    {
                        if(model.num_stems >= AutoGrowController.MAX_STEMS)
                        {
                            last_status = STATUS_MAX_SIZE;
                        }
                        else if(species.max_stems_total != -1
                                && model.total_fertiliser <= 0
                                && model.num_stems >= species.max_stems_total)
                        {
                            if(cant_grow_food > 0) 
                            {
                                last_status = STATUS_CANT_GROW_FRUIT;
                            }
                            else
                            {
                                last_status = STATUS_AT_CAP;
                            }
                        }
                        else if(last_status_num_too_costly > 0
                            && last_profit > 200)
                        {
                            // Hungry to defeat the 300 threshold
                            // between CANT_GROW_FRUIT and breakeven.
                            last_status = STATUS_DEFAULT;
                        }
                        else if(last_status_num_too_costly > 0)
                        {
                            last_status = (cant_grow_food > 0 ?
                                                  STATUS_CANT_GROW_FRUIT
                                                : STATUS_DEFAULT);
                        }
                        else if(last_status_num_too_bent > 0)
                        {
                            last_status = STATUS_TOO_BENT;
                        }
                        else if(last_status_num_collisions > 0)
                        {
                            last_status = STATUS_COLLISION;
                        }
                        else
                        {
                            last_status = STATUS_ALL_SEVERED;
                        }
                    }
                }
                // Otherwise, expend it on fruit.
                else if(cant_grow_food > 0)
                {
                    last_status = STATUS_CANT_GROW_FRUIT;
                }
                // HACK: set lower threshold for crops.
                else if(last_profit > 200)
                {
                    last_status = STATUS_DEFAULT;
                }
                else
                {
                    last_status = STATUS_BREAKEVEN;
                }

                // If we reached the end of our turbo growth, stop it
                if(new_growth == null && turbo_mode)
                {
                    StopTurboGrowth();
                }
            }

            // Reset cant_grow_food count so that it reflects only
            // the most recent growth step.
            cant_grow_food = 0;

            DebugDrawResources();
        }

        /// <summary>
        /// In turbo mode the plant updates on every fifth call, starting with the first, whatever
        /// the batch. Otherwise it updates only when its batch comes up. Upkeep and leaf counts
        /// refresh on every turn, but DoUpdate runs only in daylight or in turbo mode.
        /// </summary>
        protected override void PeriodicUpdate(int update_nth_batch, int num_batches)
        {
            bool my_turn;
            if(turbo_mode)
            {
                my_turn = turbo_mode_num_updates++ % turbo_mode_update_period == 0;
            }
            else
            {
                my_turn = instance_batch == update_nth_batch;
            }
            if(my_turn)
            {
                int upkeep;
                upkeep = model.GetUpkeep(out lit_leaves, out total_leaves);
                if(WeatherManager.Instance.Now.IsDaylight || turbo_mode)
                {
                    DoUpdate(upkeep, total_leaves);
                }
            }
        }

        /// <summary>
        /// Warns only about a plant that has had food harvested from it, only for STATUS_LOSS, and
        /// only once until a profit above 80 clears warned_shaded. The format places the species
        /// name between NoteColor.GREEN and NoteColor.END.
        /// </summary>
        void CheckDieWarning(string status)
        {
            if(model.num_food_harvested > 0
                && status == STATUS_LOSS
                && !warned_shaded)
            {
                InGame.Instance.AddNotification(
                    style_name:"tree_warning",
                    text: string.Format("Your {1}{0}{2} is dying from lack of light.",
                            model.species.ui_name,
                            NoteColor.GREEN,
                            NoteColor.END),
                    cam_focus: transform.position);
                warned_shaded = true;
            }
        }
    }
}
