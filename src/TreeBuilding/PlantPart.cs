using UnityEngine;
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace LANDAREL {
  [AddComponentMenu("LandaRel/Plant/PlantPart")]
  [ProtoContract(SkipConstructor=true)]
  public class PlantPart : UnityEngine.MonoBehaviour, SaveableMonoBehaviour, ContactListener {
    public Plant owner;
    public PlantPart parent;
    public List<PlantPart> children = new List<PlantPart>(8);
    public PlantGrowCost cost;

    // Physics
    int collider_handle;
    public Vector2 collider_v1, collider_v2;
    public Line2D.Collider.ColliderType collider_type;

    [ProtoMember(1)] public int num_reinforcements;
    int num_reinforcements_this_level;
    #if !LANDAREL_PROD
    public
    #endif
    int reinforcement_level;

    public bool is_full;

    #if !LANDAREL_PROD
    public
    #endif
    float base_length = 0.48f, spring_reinforcement = 1f;
    #if !LANDAREL_PROD
    public
    #endif
    float spring_force = 1f;
    #if !LANDAREL_PROD
    public
    #endif
    bool deforms_under_weight;

    Vector2 center_of_mass;
    float total_mass;
    float start_mass;

    [ProtoMember(10)]
    float angular_vel;
    [ProtoMember(11)]
    float degrees_local;
    [ProtoMember(12)]
    float original_angle;

    bool is_sleeping;
    public PhysicsConstants.CollisionMask mask;
    public PhysicsConstants.CollisionMask mask_blocked_by;

    public string parent_tag;

    // Runtime state
    [HideInInspector]
    [ProtoMember(13)]
    public int last_lit_frame;

    [ProtoMember(14)]
    int fertilised;

    [ProtoMember(15)]
    public string definition_name;
    [ProtoMember(16)]
    public string link_definition_id;

    [NonSerialized] PlantDefinitionNode _definition;
    [NonSerialized] PlantDefinitionLink _link_definition;

    public int component_key {
      get { return -1; }
    }

    public PlantDefinitionNode definition {
      get {
        if (_definition == null) {
          if (definition_name != null && definition_name != "") {
            _definition = owner.species.node_by_name[definition_name];
          }
        }
        return _definition;
      }
    }
    PlantDefinitionLink link_definition {
      get {
        if (_link_definition == null) {
          if (link_definition_id != null && link_definition_id != "") {
            PlantDefinitionNode parent_def = owner.species.node_by_name[parent.definition_name];
            _link_definition = parent_def.FindLink(link_definition_id);
          }
        }
        return _link_definition;
      }
    }
    #if !LANDAREL_PROD
    public
    #endif
    DestroyCallback OnLocationDestroy = delegate(GameObject obj) {};

    Transform tf;
    public Transform transform { get { return tf; } }
    Rigidbody2D _rigidbody;
    public static PlantPart GetRootOf(PlantPart obj) {
      if (obj.parent == null)
        return obj;
      return PlantPart.GetRootOf(obj.parent);
    }
    void Awake() {
      Init();
    }
    public void Init() {
      this.tf = base.transform;
      this._rigidbody = base.GetComponent<Rigidbody2D>();
      this.start_mass = this._rigidbody.mass;
    }

    [ProtoAfterDeserialization]
    void LoadFixup() {
      Transform tf = this.transform;
      while (true) {
        Plant plant = tf.GetComponent<Plant>();
        if (plant != null) {
          this.owner = plant;
          break;
        }
        if (tf.transform.parent != null)
          tf = tf.transform.parent;
        else
          break;
      }

      this.parent = this.transform.parent.GetComponent<PlantPart>();
      if (this.parent)
        this.parent.children.Add(this);
      InitCollider();

      if (string.IsNullOrEmpty(this.definition_name))
        return;

      OnReinforceChange(0, this.num_reinforcements, false);
    }

    public void SetDefinition(PlantDefinitionNode node, PlantDefinitionLink link) {
      _definition = node;
      definition_name = node.name;
      _link_definition = link;
      if (link != null) {
        link_definition_id = parent.definition.GetLinkId(link);
        SetRotation(link.GetLocalAngleDegrees(parent.transform, node));
        transform.localScale = LocalScale;
        gameObject.name = link_definition_id;
      } else {
        gameObject.name = definition_name;
      }
    }

    public void AttachTo(GameObject parent_obj) {
      Init();
      this.transform.parent = parent_obj.transform;
      this.parent = parent_obj.GetComponent<PlantPart>();
      if (this.parent) {
        this.parent.children.Add(this);
        transform.position = this.parent.GetMountPoint();
        this.owner = this.parent.owner;
      } else {
        this.owner = parent_obj.GetComponent<Plant>();
      }
      InitCollider();
      WakePhysics();
    }

    public bool IsDetached {
      get {
        PlantPart root = PlantPart.GetRootOf(this);
        return root.transform.parent == null;
      }
    }

    public void Detach() {
      if (this.parent) {
        this.parent.children.Remove(this);
        this.parent.WakePhysics();
        this.parent = null;
      }
      this.transform.parent = null;
      DeinitCollider();
      this.enabled = false;
      int count = NumDescendentsWithTag("landarel_stem");
      owner.num_stems -= count;
      RemoveSubtreeListeners();
      DetachBuildingsRecursive();
      if (owner.is_preview) {
          GameObject.DestroyImmediate(this.gameObject);
      } else {
        var falling = this.gameObject.AddComponent<FallingBody>();
        falling.self_mask = PhysicsConstants.CollisionMask.FALLING;
        falling.listen_mask = PhysicsConstants.CollisionMask.GROUND;
        falling.dims = new Vector2(0.1f / transform.lossyScale.x, 0.1f / transform.lossyScale.y);
        falling.is_trigger = true;
        falling.Init();
        this._rigidbody.gravityScale = 1f;
        float volume = Mathf.Clamp01(total_mass*2);
        if (volume > 0.1f) {
          string sound = "twig_brush";
          // Very ugly, shouldn't be in LANDAREL generic code
          if (owner != null && owner.GetComponent<AutoGrowController>() != null && owner.GetComponent<AutoGrowController>().enabled) {
            sound = "leafy_brush";
          }
          DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(sound, transform.position, volume);
        }
      }
    }

    void DetachBuildingsRecursive() {
      for (int i = 0; i < children.Count; ) {
        PlantPart child = children[i];
        Building building = child.GetComponent<Building>();
        if (building != null) {
          building.EvictOccupants();
          building.enabled = false;
          child.Detach();
        } else {
          child.DetachBuildingsRecursive();
          i++;
        }
      }
    }

    public void ContactStart(Contact contact) {
      if ((bool) this) {
        if (GetComponent<Building>() != null) {
          return;
        }
        SprayLogs(NumDescendentsWithTag("landarel_stem"));
        if (total_mass > 0.2f) {
          bool twiggy = owner != null && owner != null && owner.GetComponent<AutoGrowController>() != null && owner.GetComponent<AutoGrowController>().enabled;
          DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(twiggy ? "leafy_landing" : "twiggy_landing", transform.position, Mathf.Clamp01(total_mass/2));
        }
        if (children.Count > 0) { GetComponent<FallingBody>().SetMask(PhysicsConstants.CollisionMask.NONE); GameObject.Destroy(this.gameObject, 1f); }
        else GameObject.Destroy(this.gameObject);
      }
    }

    public void SprayLogs(int num_wood) {
      if (num_wood == 0)
          return;

      int count_min = num_wood/2;
      int wood_per_drop = count_min/20; if (wood_per_drop < 1) wood_per_drop = 1;
      wood_per_drop = wood_per_drop * 2;
      int num_drops = num_wood / wood_per_drop + (num_wood % wood_per_drop > 0 ? 1 : 0);
      float spray_duration = num_drops/20f + 0.3f;

      System.Action<int, GameObject> init_sprayed_drop = delegate(int nth, GameObject obj) {
        int log_count = Mathf.Min(num_wood, wood_per_drop);
        Stockpile stockpile = obj.GetComponent<Stockpile>();
        stockpile.capacity = log_count;
        stockpile.Add(log_count, null);
        stockpile.limited_by_visibility = false;
        Lifespan dies = obj.GetComponent<Lifespan>();
        float lifespan_mult = ((float)(Util.ShittyHash(nth) % 10))/7f + 1f;
        dies.DieAfter(stockpile.ResourceTypeDef.drop_lifespan_seconds * lifespan_mult);
        num_wood -= log_count;
      };
      SoilGrid.Instance.falling_bodies.Clonesplosion((Vector2)this.transform.position, owner.species.node_by_name["log"].prefab, "log", num_drops, init_sprayed_drop,
        /* spray_direction_radians */ 0.5f * Mathf.PI, /* spray_angle_radians */ 0.5f * Mathf.PI, /* speed */ 5f*spray_duration, /* variance */ 0.2f);
    }

    public PlantPart GetChild(PlantDefinitionLink link) {
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        if (child != null) {
          if (child.link_definition == link)
            return child;
        }
      }
      return null;
    }

    public int NumChildrenWithTag(string tag) {
      int count = 0;
      for (int i = 0; i < children.Count; i++) {
        if (children[i].CompareTag(tag))
          count++;
      }
      return count;
    }

    int ForwardAxis { get { return WasGrown ? 0 : 1; } }
    public Vector3 GetLocalMountPoint() {
      return new Vector3(base_length, 0, 0);
    }

    public Vector3 GetLocalCenterOfGravity() {
      if (ForwardAxis == 0)
        return new Vector3(base_length/2f, 0, 0);
      else
        return new Vector3(0, base_length/2f, 0);
    }

    public Vector3 GetMountPoint() {
      return transform.TransformPoint(GetLocalMountPoint());
    }

    public Vector3 GetCenterOfGravity() {
      if (ForwardAxis == 0)
        return transform.TransformPoint(new Vector3(base_length/2f, 0, 0));
      else
        return transform.TransformPoint(new Vector3(0, base_length/2f, 0));
    }

    public bool AllowsGrowthTraversal() {
      return (Mathf.Abs(degrees_local - original_angle) <
        owner.species.deform_degs_growth_limit
        );
    }

    public void SetRotation(float deg) {
      original_angle = deg;
      degrees_local = deg;
      transform.localRotation = Quaternion.Euler(0, 0, deg);
      UpdateCollider();
      WakePhysics();
    }

    public bool IsLit {
      get {
        if (!Application.isPlaying)
          return true;
        return InGame.Instance.PhysicsFrameCount - last_lit_frame <= DaylightSim.UPDATE_PERIOD_FRAMES;
      }
    }

    bool WasGrown { get { return definition != null; } }
    public bool IsBud {
      get { return definition.can_fertilise && children.Count == 0; }
    }

    float ReinforcementScaling {
      get {
        if (WasGrown && definition.growth_lengthen_factor > 1f) {
          return Mathf.Min(definition.max_grow_length, Mathf.Pow(definition.growth_lengthen_factor, reinforcement_level));
        }
        return 1f;
      }
    }

    public Vector3 LocalScale {
      get {
        float scaling_factor = ReinforcementScaling;
        Vector3 retval = new Vector3(scaling_factor, scaling_factor, 1f);
        if (parent != null) {
          retval = retval / parent.ReinforcementScaling;
          if (link_definition != null && link_definition.parent_scale_influence > 0f) {
            retval = retval*link_definition.parent_scale_influence;
          }
        }

        if (link_definition != null) {
          retval.x *= link_definition.x_scale;
          retval.y *= link_definition.y_scale;
        }
        return retval;
      }
    }

    public float Length {
      get { return transform.lossyScale.y * base_length; }
    }

    public float Thickness {
      // Never call on preview trees!!
      get { return owner.species.twig_thickness + owner.species.start_thickness * (owner.species.thicken_step * reinforcement_level); }
    }

    float MassFactor {
      get { return reinforcement_level; }
    }

    void OnLengthChange() {
      transform.localScale = LocalScale;
      Vector3 mp = GetMountPoint();
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        child.transform.position = mp;
        child.OnLengthChange();
      }
      UpdateCollider();
      WakePhysics();
    }

    void OnNewReinforceLevel() {
      this.spring_force += spring_reinforcement;
      this._rigidbody.mass = start_mass * MassFactor;
      WakePhysics();
    }

    void OnReinforceChange(int from, int to, bool check_limits=true) {
      bool was_length_change = false;
      for (int i = from; i < to; i++) {
        if (++num_reinforcements_this_level > reinforcement_level) {
          // New reinforcement level
          reinforcement_level ++;
          if (definition.max_reinforcement_level == -1 || reinforcement_level < definition.max_reinforcement_level) {
            num_reinforcements_this_level = 0;
            OnNewReinforceLevel();
            if (definition.growth_lengthen_factor > 1f) {
              was_length_change = true;
            }
          } else {
            reinforcement_level = definition.max_reinforcement_level;
          }
        }
      }
      if (was_length_change) {
        OnLengthChange();
      }
      if (check_limits) {
        // Check link conditions, destroy children as necessary
        // If child was destroyed, may need to destroy more children afterwards because parent no longer satisfies prerequisites
        for (int i = 0; i < children.Count; i++) {
          var child = children[i];
          if (child.link_definition != null && !MeetsLinkSurviveCriteria(child.link_definition, 0)) {
            child.Detach();
            i--;
          }
        }
      }
    }

    public void Reinforce() {
      OnReinforceChange(this.num_reinforcements, ++this.num_reinforcements, check_limits: true);
    }

    public void ReinforceAncestorsRecursive() {
      if (this.parent != null && (bool) this.parent) {
        this.parent.Reinforce();
        this.parent.ReinforceAncestorsRecursive();
      }
    }

    // This is used to make sure we don't exceed branch limits on the trunk.
    public int NumDescendentsWithTag(string tag_name) {
      int count = 0;
      if (CompareTag(tag_name))
        count++;
      for (int i = 0; i < children.Count; i++) {
        PlantPart child = children[i];
        count += child.NumDescendentsWithTag(tag_name);
      }
      return count;
    }
    public void SetTagRecursive(string tag_name) {
      this.tag = tag_name;
      for (int i = 0; i < children.Count; i++) {
        PlantPart child = children[i];
        child.SetTagRecursive(tag_name);
      }
    }
    public int GetNumAncestors() {
      if (this.parent != null && (bool) this.parent) {
        return parent.GetNumAncestors() + 1;
      }
      return 0;
    }
    // If you do a self-check, child_count_change == 0. This answers the question that check uses to decide whether
    // to decay, whereas the other call is for whether we allow growth of a new child.
    public bool MeetsLinkSurviveCriteria(PlantDefinitionLink grow_link, int child_count_change=1) {
      int new_count = num_reinforcements + child_count_change;
      return new_count >= grow_link.min_parent_descendants && new_count <= grow_link.max_parent_descendants;
    }

    #if !LANDAREL_PROD
    public
    #endif
    void Fertilise(int amount) {
      fertilised += amount;
      owner.total_fertiliser += amount;
      DrawFertiliser();
    }

    public int GetFertilised() {
      if (this.transform.parent && parent) {
        return fertilised + parent.GetFertilised();
      }
      return this.fertilised;
    }

    public int SpendFertilised(int deduct) {
      int applied = Mathf.Clamp(deduct, 0, fertilised);
      fertilised -= applied;
      deduct -= applied;
      owner.total_fertiliser -= applied;
      if (applied > 0)
        DrawFertiliser();
      if (deduct > 0) {
        if (this.transform.parent && parent) {
          applied += parent.SpendFertilised(deduct);
        }
      }
      return applied;
    }

    void DrawFertiliser() {
      if (Util.channel_enabled["tree.resources"]) {
        for (int i = 0; i < children.Count; i++) {
          var child = children[i];
          var col = fertilised == 0 ? Color.red : new Color(1f, 1f, 1f, ((float) fertilised) / 40f);
        }
      }
    }

    int CountNumGrownRecursive() {
      int retval = 0;
      if (WasGrown)
        retval = 1;
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        retval += child.CountNumGrownRecursive();
      }
      return retval;
    }

    // WARNING: FALSEY USAGE -- lack of node within list does not imply definitive findability!
    public void GetByTagsRecursive(string[] tags, List<PlantPart> parts, int max_depth=-1) {
      if (max_depth == 0)
        return;
      for (int i = 0; i < tags.Length; i++) {
        if (CompareTag(tags[i])) {
          parts.Add(this);
          break;
        }
      }
      for (int i = 0; i < children.Count; i++) {
        PlantPart child = children[i];
        child.GetByTagsRecursive(tags, parts, max_depth - 1);
      }
    }

    public void ReplaceWithStump() {
      if (this.parent) {
        PlantDefinitionLink grow_link = link_definition;
        PlantDefinitionNode stump_node = owner.species.node_by_name["stump"];
        parent.owner.Grow(parent.gameObject, stump_node, grow_link);
      }
      Detach();
    }

    public int CountCommands() {
      Delegate[] delegates = ((Delegate) OnLocationDestroy).GetInvocationList();
      int count = 0;
      for (int i = 0; i < delegates.Length; i++) {
        if (delegates[i].Target is PlayerCommand) {
          count++;
        }
      }
      return count;
    }

    public void RemoveListeners() {
      OnLocationDestroy(gameObject);
      OnLocationDestroy = delegate(GameObject obj) {};
    }

    public void RemoveSubtreeListeners() {
      RemoveListeners();
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        child.RemoveSubtreeListeners();
      }
    }

    void OnDestroy() {
      RemoveSubtreeListeners();
      DeinitCollider();
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void DebugTreeStrainVisuals() {
      if (total_mass > 0.25f) {
        if (Util.channel_enabled["tree.strain"]) {
          var color = new Color(
              Mathf.Clamp01(total_mass / 12f),
              Mathf.Clamp01(total_mass / 4f),
              1f,
              Mathf.Clamp01(total_mass));

        }
      }
    }

    void WakePhysics() {
      is_sleeping = false;
      if (parent != null)
        parent.WakePhysics();
    }

    public void RecalculateCenterOfMass() {
      center_of_mass = GetCenterOfGravity() * _rigidbody.mass;
      total_mass = _rigidbody.mass;
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        child.RecalculateCenterOfMass();
        center_of_mass += child.center_of_mass * child.total_mass;
        total_mass += child.total_mass;
      }
      center_of_mass /= total_mass;  // Weighted average
    }

    static Vector2 GetWindAt(Vector2 world_pos) {
      float baseline = PhysicsConstants.plant_gravity.x;
      float height = Mathf.Clamp(world_pos.y, 0f, world_pos.y);
      return new Vector2(baseline * (1f * 15f + height*0.5f/7.5f), 0);
    }

    Vector2 GetNetAccel(Vector2 world_pos) {
      Vector2 retval = new Vector2(0, PhysicsConstants.plant_gravity.y);
      if (PhysicsConstants.plant_gravity.x != 0f) {
        retval += GetWindAt(world_pos);
      }
      return retval;
    }

    float GetMassAngularAccel() {
      // Mass
      Vector2 center_of_mass_don_t_rename_just_pos = transform.position;
      // Force
      Vector2 acceleration = GetNetAccel(center_of_mass_don_t_rename_just_pos);
      Vector2 force = acceleration*total_mass;
      // Position relative to rotational axis of center of mass of subtree
      Vector2 rotational_dist = (center_of_mass - center_of_mass_don_t_rename_just_pos);
      float rotational_dist_sqr = rotational_dist.sqrMagnitude;
      // Torque
      float torque = rotational_dist.x * force.y - rotational_dist.y * force.x;
      // Rotational mass
      float linear_mass = this._rigidbody.mass;
      float rotational_mass = linear_mass * rotational_dist_sqr;

      float accel = torque / rotational_mass;
      return accel; // degrees per second per second
    }
    float GetSpringAngularAccel() {
      float angle_from_plumb = degrees_local - original_angle;
      float natural_accel = (-angle_from_plumb) * spring_force;
      float length = this.Length;
      return natural_accel / length / length;
    }
    // @return Whether this sub-branch is sleeping.
    public bool PhysicsUpdateRecursive(float delta_t, bool ancestor_awake=false) {
      if (this.parent != null) { // Don't update root
          // Friction
          float friction_jerk = -angular_vel*Mathf.Abs(angular_vel) * this._rigidbody.angularDrag;

          // Force application
          // Fall due to gravity
          float angular_accel = GetMassAngularAccel()
            // Flex back into shape
            + GetSpringAngularAccel()
            // Dampen
            + friction_jerk
            ;
          // Apply physics
          angular_vel += angular_accel * delta_t;
          angular_vel *= 0.98f;
          degrees_local += angular_vel * delta_t;

          float angular_diff = Mathf.Abs(Mathf.DeltaAngle(degrees_local, transform.localEulerAngles.z));
          if (angular_diff > 0.1f) {  // Hardly sleeping any more
            float from_plumb = Mathf.Abs(degrees_local - original_angle);
            float mass_force = Mathf.Abs(angular_vel) * total_mass;
            if (from_plumb > owner.species.break_degrees) {
              if (Application.isPlaying)
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(mass_force > 11f ? "branch_crack_loud" : "branch_crack_soft", mass_force > 11 ? Mathf.Clamp01((mass_force-10)/20) : 1f);
              Detach();
              if (owner.is_preview) {
                return true;
              }
            } else if (Mathf.Abs(mass_force) > 10f && Application.isPlaying) {
              DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget("branch_creak", transform.position, (Mathf.Abs(mass_force)-10f)/10f);
            }

            transform.localRotation = Quaternion.Euler(0, 0, degrees_local);
          }

          is_sleeping = angular_diff <= 0.1f && Mathf.Abs(angular_accel) < 0.1f;
          if (!is_sleeping)
            ancestor_awake = true;
      }
      if (ancestor_awake)
        UpdateCollider();
      for (int i = 0; i < children.Count; i++) {
        var child = children[i];
        bool child_awake = ancestor_awake || !child.is_sleeping;
        if (child_awake && child.deforms_under_weight) {  // Hibernate children if all sleeping
          bool child_sleep = child.PhysicsUpdateRecursive(delta_t, ancestor_awake);
          is_sleeping &= child_sleep;
        }
      }
      return is_sleeping;
    }
    Line2D.ColliderWorld ColWorld {
      get { if (owner != null && owner.col_world != null) return owner.col_world; return SoilGrid.Instance.col_world; }
    }
    bool HasCollider { get { return mask != PhysicsConstants.CollisionMask.NONE; } }
    void InitCollider() {
      if (!HasCollider) return;
      collider_handle = ColWorld.GetHandle();
      UpdateCollider(initial:true);
    }
    void DeinitCollider() {
      if (HasCollider) { ColWorld.Remove(collider_handle); mask = PhysicsConstants.CollisionMask.NONE; }
    }
    void UpdateCollider(bool initial=false) {
      if (!HasCollider) return;
      var world = ColWorld;
      var collider = new Line2D.Collider();
      collider.handle = collider_handle;
      collider.ctype = collider_type;
      collider.collision_mask = (int) mask;
      collider.user_data = this;
      collider.go_owner = this.gameObject;
      collider.v1 = transform.TransformPoint(collider_v1);
      collider.v2 = transform.TransformPoint(collider_v2);
      if (initial) {
        world.Add(collider);
      } else {
        world.Modify(collider);
      }
    }

    Vector2? GetCollision(PlantSpecies species, GameObject prefab, Vector2 world_pos, float world_degrees, PlantPart parent) {
      PlantPart part = prefab.GetComponent<PlantPart>();
      if (part.mask_blocked_by == PhysicsConstants.CollisionMask.NONE) {
        return null;
      }
      Vector2 unit = Util.DegreesToUnit(world_degrees);
      Vector2 hit_pos;
      Line2D.Collider hit_collider;
      bool did_collide = ColWorld.Raycast(world_pos + unit * 0.01f, unit, (int) part.mask_blocked_by, part.base_length, out hit_pos, out hit_collider);
      // Can't grow if we hit something --or-- if we're in something at start
      if (!did_collide) {
        did_collide = ColWorld.ClosestTo(world_pos + unit * part.base_length, (int) part.mask_blocked_by, species.grow_space_required, out hit_pos, out hit_collider);
      }
      if (did_collide)
        return hit_pos;
      else
        return null;
    }

    public Vector2? GetGrowCollision(GameObject prefab, float local_degrees) {
      float world_degrees = this.transform.rotation.eulerAngles.z + local_degrees;
      return GetCollision(owner.species, prefab, GetMountPoint(), world_degrees, this);
    }

    public AABB2 WorldStemAABB {
      get {
        var center = GetCenterOfGravity();
        float length = this.base_length;
        AABB2 fixme = AABB2.FromCenterAndSize(center, new Vector3(length, length, length));
        for (int i = 0; i < children.Count; i++) {
          fixme = fixme.Union(children[i].WorldStemAABB);
        }
        return fixme;
      }
    }

    void OnDrawGizmosSelected() {
      if (HasCollider)
        ColWorld.Get(collider_handle).OnDrawGizmosSelected(Color.green);
    }

    void RoundtripDefinitionId() {
      var redefn = definition.name;
      var node = owner.species.node_by_name[redefn];
      if (link_definition != null) {
        PlantDefinitionNode parent_node = owner.species.node_by_name[parent.definition_name];
        PlantDefinitionLink link = parent_node.FindLink(link_definition_id);
      }
    }

    static void RunTests(GameObject obj) {
      GameObjectPath.CheckSiblingsUnique(obj.transform);
      var part = obj.GetComponent<PlantPart>();
      if (part)
        part.RoundtripDefinitionId();
    }

    public void RunTestsRecursive() {
      Util.Recursively(this.gameObject, delegate(GameObject obj) {
        RunTests(obj);
      });
      Debug.Log("Tests Passed");
    }
  }

  [Serializable]
  public class PlantDefinitionNode {
    [Tooltip("Name of the node. This is what child_name uses to include child nodes.")]
    public string name;
    public GameObject prefab;
    [Tooltip("At zero, use an angle relative to the parent angle. At one, override to point straight down.")]
    [Range(0f,1f)] public float angle_droop_blend;
    [Tooltip("At zero, use an angle relative to the parent angle. At one, override to point straight up.")]
    [Range(0f,1f)] public float angle_upward_blend;
    [Tooltip("At zero, use an angle relative to the parent angle. At one, override to lie horizontally.")]
    [Range(0f,1f)] public float angle_level_blend;
    [Tooltip("Ignore angle settings and use prefab's rotation unchanged")]
    public bool ignore_angle;
    public PlantDefinitionLink[] children;

    public bool can_fertilise = true;

    [Range(1f,1.5f)]
    public float growth_lengthen_factor = 1f;
    [Range(1f,5f)]
    public float max_grow_length = 3f;
    public int max_reinforcement_level = -1;

    public string GetLinkId(PlantDefinitionLink link) {
      int nth_instance = 0;
      for (int i = 0; i < children.Length; i++) {
        if (children[i] == link)
          break;
        if (children[i].child_name == link.child_name)
          nth_instance++;
      }
      return string.Format("{0}.{1}", link.child_name, nth_instance);
    }

    public PlantDefinitionLink FindLink(string link_id) {
      int last_dot = link_id.LastIndexOf('.');
      if (last_dot == -1) {
        Debug.LogWarning("Couldn't parse link ID: " + link_id);
      }
      var nth_string = link_id.Substring(last_dot+1);
      int nth_instance = 0;
      if (!int.TryParse(nth_string, out nth_instance)) {
        Debug.LogWarning("Couldn't find link " + link_id);
      }
      string name = link_id.Substring(0, last_dot);
      int so_far = 0;
      for (int i = 0; i < children.Length; i++) {
        if (children[i].child_name == name) {
          if (so_far == nth_instance)
            return children[i];
          so_far++;
        }
      }
      return null;
    }
  }
}
