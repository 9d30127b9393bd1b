using LANDAREL;

using System.Linq;
using UnityEngine;
using ProtoBuf;

namespace LANDAREL
{
  [ProtoContract(SkipConstructor = true)]
  [AddComponentMenu("LandaRel/Stockpile")]
  public class Stockpile : MonoBehaviour, PathAccessible, SaveableMonoBehaviour
  {
    [ProtoMember(1)]
    public int stockpile_no = 0;

    public enum Resource { WOOD, FOOD, MAGIC, CRYSTAL, NUM_RESOURCES };
    [ProtoMember(2)]
    public Resource resource_type = Resource.WOOD;

    // A stockpile can have multiple types, e.g. hut/heatlamp
    // that may want to know about each other in various ways
    public enum PileType {
      SOURCE, // for e.g. the shoe store
      INVENTORY, // for e.g. a hatch
      PLAYER_STORE, // stockpiles registered with Player that have effects that depend on their resource numbers
      WORK_SITE, // construction sites
      SOURCE_STORE, // this pile is a source for its resource (as for SOURCE), but it is also a player store that the player has to look after (as for PLAYER_STORE)
      NUM_TYPES
    };

    [ProtoMember(3)]
    public PileType pile_type = PileType.INVENTORY;
    public DestroyCallback OnLocationDestroy = delegate (GameObject a) { };
    public bool limited_by_visibility = true;

    [ProtoMember(20)]
    private ByPath<Player> owner = new ByPath<Player>();
    
    /// <summary>
    /// Saves the component's enabled state. The matching Specified property returns true so
    /// protobuf-net writes the value even when it is false.
    /// </summary>
    [ProtoMember(4)]
    private bool IsEnabled
    {
      get { return enabled; }
      set { enabled = value; }
    }
    private bool IsEnabledSpecified { get { return true; } }

    public int component_key { get { return stockpile_no; } }

    [ProtoMember(10)]
    public int count = 0;

    /// <summary>
    /// Always true, so a count of 0 is still written to the save.
    /// </summary>
    public bool countSpecified { get { return true; } }

    [ProtoMember(11)]
    public int capacity = 0;
    public bool capacitySpecified { get { return true; } }

    /// <summary>
    /// Tracks count plus outstanding reservations. Reserve keeps it within 0..capacity.
    /// </summary>
    [HideInInspector] public int uncommitted_count = 0;

    public int LastPathFailFrame { get; set; }

    public int fill_priority = 0;
    public int empty_priority = 0;

    // This is here for resource locations - bushes, caves, springs - that can come back,
    // but I don't want people artificially hanging around collecting e.g. a cave piles' MAGIC.
    [ProtoMember(15)]
    public bool destroy_on_empty = false;

    public bool shrink_to_fit = false;

    public struct ResourceDef
    {
      public Resource num;
      public string plural;
      public Color debug_color;
      public Color progress_color;
      public float wreckage_fraction;
      public bool wreckage_limited_to_visibility;
      public float drop_lifespan_seconds;
    }

    public static readonly ResourceDef[] resource_types = new ResourceDef[] {
      new ResourceDef {
        num = Resource.WOOD,
        plural = "Wood",
        debug_color = new Color(0.8f, 0.5f, 0.3f),
        progress_color = new Color(0.6f, 0.38f, 0.3f),
        wreckage_fraction = 1,
        wreckage_limited_to_visibility = true,
        drop_lifespan_seconds = 60,
      },
      new ResourceDef {
        num = Resource.FOOD,
        plural = "Food",
        debug_color = new Color(0.2f, 1.0f, 0.2f),
        progress_color = new Color(0.2f, 1.0f, 0.2f),
        wreckage_fraction = 1,
        wreckage_limited_to_visibility = true,
        drop_lifespan_seconds = 80,
      },
      new ResourceDef {
        num = Resource.MAGIC,
        plural = "Sparkles",
        debug_color = new Color(0.2f, 0.1f, 0.6f),
        progress_color = new Color(0.2f, 0.1f, 0.6f),
        wreckage_fraction = 1,
        wreckage_limited_to_visibility = false,
        drop_lifespan_seconds = -1
      },
      new ResourceDef {
        num = Resource.CRYSTAL,
        plural = "Crystal",
        debug_color = new Color(0.1f, 0.3f, 0.6f),
        progress_color = new Color(0.1f, 0.3f, 0.6f),
        wreckage_fraction = 1,
        wreckage_limited_to_visibility = false,
        drop_lifespan_seconds = -1
      },
    };

    /// <summary>
    /// Indexed by the enum's integer value, so resource_types must stay in Resource order.
    /// NUM_RESOURCES has no entry.
    /// </summary>
    public ResourceDef ResourceTypeDef { get { return resource_types[(int)resource_type]; } }

    /// <summary>
    /// A capacity of 0 gives NaN or infinity.
    /// </summary>
    public float NormalisedCount { get { return (float)count / (float)capacity; } }

    public int Space { get { return capacity - count; } }
    /// <summary>
    /// e.g. capacity 10 with uncommitted_count 7 leaves 3.
    /// </summary>
    public int UnreservedSpace { get { return capacity - uncommitted_count; } }

    public string Description { get {
        return string.Format("{0}: {1}/{2}", ResToString(resource_type), count, capacity);
      }
    }

    /// <summary>
    /// Moves this pile's count and capacity from the old owner's totals to the new owner's. The
    /// equality check stops a repeated set from counting them twice.
    /// </summary>
    public Player Owner { get { return (Player)owner; }
      set {
        if (Owner == value) return;
        if (Owner != null) AddToOwnerTotals(-count, -capacity);
        owner.Set(value);
        if (value != null) AddToOwnerTotals(count, capacity);
      }
    }

    /// <summary>
    /// Owner totals are rebuilt from the loaded count and capacity, because deserialising does not
    /// go through the Owner setter.
    /// </summary>
    [ProtoAfterDeserialization]
    public void InitWithOwner()
    {
      if (owner != null)
      {
        AddToOwnerTotals(count, capacity);
      }
    }

    // Reserve commits to *trying* to get the resources, so we know we don't need to go elswhere.
    // The commit fails if we don't have space, and the number successfully commited is returned.
    // The reserve can be for negative resources
    public int Reserve(int delta, Task requester)
    {
      // Returns the change actually applied, e.g. capacity 10, uncommitted 8 and delta 5 gives 2.
      // With uncommitted 3, delta -5 gives -3.
      if (delta == 0) return 0;
      int old_val = uncommitted_count;
      uncommitted_count = Mathf.Clamp(uncommitted_count + delta, 0, capacity);
      return uncommitted_count - old_val;
    }

    // The task clears its reserve, but lets others still use the res specified.
    // Call this when re-setting reserves, for example, when done, or aborting
    // or if we drop some of the committed res when saturated.
    public void ClearReserve(int delta, Task requester)
    {
      // Not clamped, so callers should pass back only what Reserve returned.
      uncommitted_count -= delta;
    }

    // Returns the amount of resources added, which might be negative
    public int Add(int delta, Task culprit = null)
    {
      // e.g. capacity 10, count 8 and delta 5 gives 2. The Max guard yields 0 when count already
      // exceeds capacity.
      if (delta > 0 && delta + count > capacity)
      {
        delta = Mathf.Max(capacity - count, 0);
      }
      else if (delta < 0 && -delta > count)
      {
        delta = -count;
      }
      count += delta;
      // Reservations move with the count here, without clamping.
      uncommitted_count += delta;
      int clamped_delta = 0;
      if (shrink_to_fit)
      {
        // Capacity shrinks or grows to the larger of count and uncommitted_count, e.g. capacity 10
        // with both at 4 gives -6. The change also goes into the owner's caps.
        clamped_delta = Mathf.Max(count, uncommitted_count) - capacity;
        capacity += clamped_delta;
      }
      AddToOwnerTotals(delta, clamped_delta);
      // OnDestroy removes this pile from the owner totals.
      if (count == 0 && destroy_on_empty)
      {
        Destroy(gameObject);
      }
      return delta;
    }

    // Small helper
    public int TransferTo(Stockpile dest, int max_count=-1, Task culprit = null)
    {
      if (max_count == -1)
      {
        max_count = count;
      }
      int delta = dest.Add( Mathf.Min(count, max_count), culprit);
      Add( -delta, culprit);
      return delta;
    }

    private void AddToOwnerTotals(int val_delta, int cap_delta)
    {
      // Only player-store kinds count toward the owner's totals.
      if (Owner != null && (pile_type == PileType.PLAYER_STORE
        || pile_type == PileType.SOURCE_STORE))
      {
        Owner.resource_counts[(int)resource_type] += val_delta;
        Owner.resource_caps[(int)resource_type] += cap_delta;
      }
    }

    public void AddCapacity(int delta)
    {
      capacity += delta;
      AddToOwnerTotals(0, delta);
    }

		// unity lifecycle

    private void Awake()
    {
      LastPathFailFrame = -1000; // arbitrary large neg number
    }

    // Use this for initialization
    private void Start()
    {
      // Makes counts set in the editor match the reserved amount, so no phantom free space exists.
      uncommitted_count = count; // in case set in editor
      StockpileDB.Register(this);
    }
    
    private void OnDestroy()
    {
      // Replaced with a no-op after firing, so the old subscribers are not called again.
      OnLocationDestroy(gameObject);
      OnLocationDestroy = delegate (GameObject a) { };
      StockpileDB.Deregister(this);

      if (Owner != null)
      {
        // Removed from the totals before the owner is told about the destruction.
        AddToOwnerTotals(-count, -capacity);
        Owner.OnStockpileDestroy(this);
      }
    }

    public static string ResToString(Resource rr)
    {
      return resource_types[(int)rr].plural;
    }
  }
}
