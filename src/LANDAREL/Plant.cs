/*
 * Owns one plant's light economy and its tree of PlantPart objects. Light arrives through AddLight
 * and is only applied, together with upkeep, when ProcessUpkeep runs. Growth is checked with
 * CanSpendResources, paid with SpendResources and built with Grow, which keeps num_buds in step.
 * Death, winter and loading switch the AutoGrowController, and FixedUpdate drives part physics
 * from the trunk down. SetSpecies sets up a new plant, while loaded plants recover their species
 * by name through SpeciesByName.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ProtoBuf;
using UnityEngine.UI;

namespace LANDAREL {
// Root-of-plant script (baton of entry to the game code)
// Holds plant stats, like growth points
[AddComponentMenu("LandaRel/Plant/Plant")]
[ProtoContract( SkipConstructor = true )]
public class Plant : MonoBehaviour, SaveableMonoBehaviour, SidebarInspectable {
	[ProtoMember(1)]
	public int light_units = 0; // points
	[ProtoMember(2)]
	public int pending_light = 0;
	[ProtoMember(3)]
	public int total_fertiliser = 0;
	[ProtoMember(4)]
	public int light_capacity;
	[ProtoMember(5)]
	public int num_buds = 0;
	[ProtoMember(6),HideInInspector]
	public int grow_attempts;
	[ProtoMember(7),HideInInspector]
	public int num_stems;
	[ProtoMember(8), HideInInspector]
	public bool can_release_seed = true;
	[ProtoMember(9)]
	public bool dead = false;
	[ProtoMember(10)]
	private string SpeciesByName { get { return species.name; } set { species = PrefabRegistry.Instance.Get<PlantSpecies>( value + ".asset" ); } }
	public PlantSpecies species;
	[ProtoMember(11),HideInInspector]
	public int num_food_harvested;
	public GameObject seed_prefab;
	public int trunk_light_upkeep;
	[HideInInspector]
	public GameObject trunk;
	[HideInInspector]
	private Transform scaled_root;
	public Line2D.ColliderWorld col_world;
	public bool is_preview = false;

	private bool centre_of_mass_dirty = true;

	#region SerialisationStuff
	public int component_key { get { return -1; } }

	#endregion

	//===================================================================================
	//
	public GameObject Grow( GameObject parent, PlantDefinitionNode def, PlantDefinitionLink link_definition=null ) {
		// A bud that is grown from is used up, so num_buds drops here and rises again below only
		// if the new part is itself a bud.
		PlantPart parent_script = parent.GetComponent<PlantPart>();
		if ( parent_script != null && parent_script.IsBud )
			--num_buds;

		// Instantiate follows the heirarchy of parent
		// so we have to first instantiate and mess about
		// with transforms in order to keep them predictable
		GameObject selected_prefab = CreateBySelectedType( parent, def.prefab );
		// The attached clone is reparented and placed on the parent's mount point, or at the
		// parent's origin when the parent has no PlantPart, as for the trunk grown from the plant
		// object itself.
		selected_prefab.transform.parent = parent.gameObject.transform;
		if ( parent_script != null )
			selected_prefab.transform.position = parent_script.GetMountPoint();
		else
			selected_prefab.transform.localPosition = Vector3.zero;

		// Pass it the definition so it knows what to do
		PlantPart script = selected_prefab.GetComponent<PlantPart>();
		script.SetDefinition( def, link_definition );

		if ( script.IsBud )
			++num_buds;

		if ( selected_prefab.CompareTag("landarel_stem") ) {
			script.ReinforceAncestorsRecursive();
		}

		return selected_prefab;
	}

	private void Awake() {
		// Gives parts already under the plant this plant as owner, which IsOwned needs when
		// picking random parents.
		PlantPart[] parts = GetComponentsInChildren<PlantPart>();
		foreach ( PlantPart part in parts ) {
			part.owner = this;
		}
	}

	void Start() {
		if ( trunk == null ) {
			Transform tt = this.transform.Find("trunk");
			if ( tt != null )
				trunk = tt.gameObject;
		}
		UpdateRoot();
    }

	/// <summary>
	/// Turns the ground normal into a rotation mapping local right onto the growth direction.
	/// Normals with |x| below 0.72 are pulled toward up by adding three times up: (0.5, 0.866)
	/// becomes (0.5, 3.866), about (0.128, 0.992) once normalised. Steeper normals are used as they
	/// are.
	/// </summary>
	static Quaternion PlantAngleAt( UnityEngine.Vector2 pos ) {
		if ( SoilGrid.Instance == null )
			// Default to pointing away from the ground
			return Quaternion.FromToRotation( Vector3.right, Vector3.up );

		// the ground is a cube, so give it some blend room!
		// -> in the future, plants will have to check the precise
		// angle at which they're trying to grow and obey that
		// rather than this weird hack
		Vector2 frac = SoilGrid.Instance.SurfaceNormalAtPoint( pos );
		if ( Mathf.Abs( frac.x ) < 0.72f )
			frac = (frac + Vector2.up*3f).normalized;
		Quaternion ret = Quaternion.FromToRotation( Vector3.right, frac );

		return ret;
	}

	[ProtoAfterDeserialization]
	private void LoadFixup() {
		MeshRenderer mr = this.GetComponent<MeshRenderer>();
		if ( mr != null )
			mr.material = species.stem_material;
		if ( dead ) {
			AutoGrowController c = GetComponent<AutoGrowController>();
			if ( c )
				c.enabled = false;
		}
		UpdateRoot();
	}

    public void SetSpecies(PlantSpecies species) {
        this.species = species;
        this.light_units = species.start_light;
        this.light_capacity = species.start_light_capacity;
        trunk = Grow(this.gameObject, species.node_by_name["trunk"], null);
        Quaternion angle = PlantAngleAt(this.transform.position);
        // An angle of exactly 90 degrees about z gets a random tilt of up to four degrees either
        // way.
        if (Mathf.Approximately(angle.eulerAngles.z, 90f))// we grew on a wall?
            angle *= Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-4f, 4f));
        trunk.transform.localRotation = angle;
        this.LoadFixup();
    }

	/// <summary>
	/// The root sprite is sized to the trunk's diameter, twice its Thickness, and turned to the
	/// trunk's angle minus 90 degrees. Without a trunk it is scaled to zero.
	/// </summary>
	public void UpdateRoot() {
		if ( scaled_root == null ) {
			scaled_root = this.transform.FindChild("scaled_root");
		}
		scaled_root.GetComponent<SpriteRenderer>().color = species.root_sprite_color;
		if ( trunk != null && trunk ) {
			PlantPart p = trunk.GetComponent<PlantPart>();
			float diameter = p.Thickness*2;
			scaled_root.transform.localPosition = new Vector3( 0f, 0f, 3f );
			scaled_root.localRotation = Quaternion.Euler( 0f, 0f, p.transform.rotation.eulerAngles.z-90f );
			scaled_root.localScale = new Vector3( diameter, diameter, 1f );
        } else
			scaled_root.localScale = Vector3.zero;// make the root disappear if our trunk has
	}

	//---------------------------------------------------------------------
	public bool CheckAlive() {
		if ( !trunk )
			return false;
		return light_units > 0;
	}

	//---------------------------------------------------------------------
	public void AddLight( int pts, GameObject cause ) {
		// Light is only collected here; ProcessUpkeep moves it into light_units.
		pending_light += pts;
	}

	//---------------------------------------------------------------------
	public bool CanSpendResources( PlantGrowCost item, GameObject parent ) {
		PlantPart p = parent.GetComponent<PlantPart>();
		int fert = p.GetFertilised();
		// Fertiliser on the parent part counts toward the cost alongside light_units.
		return ( light_units + fert >= item.GetLightCost( parent.GetComponent<PlantPart>() ) );
	}
	//---------------------------------------------------------------------
	public void SpendResources( PlantGrowCost item, GameObject parent ) {
		PlantPart p = parent.GetComponent<PlantPart>();
		int cost = item.GetLightCost( p );
		// Fertiliser is spent first. Whatever SpendFertilised returns is taken off the cost, and
		// the rest comes from light_units, e.g. cost 10 with 4 returned takes 6 light.
		int fert = p.SpendFertilised( cost );
		cost -= fert;
		light_units -= cost;
		light_capacity += item.light_capacity_increase;
	}

	public float GetResourceCapacityFilled() {
		return (float)(light_units+total_fertiliser)/(float)light_capacity;
	}

	//---------------------------------------------------------------------
	// HACK!
	//---------------------------------------------------------------------
	private bool IsOwned( GameObject obj ) {
		PlantPart pp = obj.GetComponent<PlantPart>();
		return pp.owner == this;
	}

	//---------------------------------------------------------------------
	private GameObject FindRandomTagged( string tagname, GameObject excluded=null ) {
		// Scans every object with the tag once, wrapping round from a random start. Returns the
		// first live one that is not excluded and whose PlantPart belongs to this plant, so each
		// tagged object needs a PlantPart. With no match, or no tagged objects, it logs and
		// returns null.
		GameObject[] all_tagged = GameObject.FindGameObjectsWithTag( tagname );
		GameObject selected = null;
		int count = 0;
		int index = UnityEngine.Random.Range( 0, all_tagged.Length-1 );
		while ( count++ < all_tagged.Length ) {
			selected = all_tagged[index];
			if ( selected && selected != excluded && IsOwned( selected ) )
				return selected;
			index = (index+1)%all_tagged.Length;
		}
		UnityEngine.Debug.Log( "FindRandomTagged couldn't find any "+tagname );
		return null;
	}
	//---------------------------------------------------------------------
	public GameObject GetRandomParent( GameObject selected_prefab ) {
		PlantPart s = selected_prefab.GetComponent<PlantPart>();
		return this.FindRandomTagged( s.parent_tag, selected_prefab );
	}
	//---------------------------------------------------------------------
	// Instantiate the prefab and attach it to the parent.
	//  This is NOT an entry point for creating buds, leaves, stems etc.
	//---------------------------------------------------------------------
	public GameObject CreateBySelectedType( GameObject parent, GameObject prefab ) {
        GameObject clone = null;

		if ( clone == null ) {
			// The clone starts at the parent's position with no rotation; Grow adjusts its
			// transform afterwards.
			clone = (GameObject)Instantiate( prefab, parent.transform.position, Quaternion.identity );
		}

		// Set up a parent-child relationship
		PlantPart script = clone.GetComponent<PlantPart>();
		script.AttachTo( parent );

		return clone;
	}

	//---------------------------------------------------------------------
	public void ProcessUpkeep( int upkeep ) {
		// Upkeep and pending light are applied before clamping to between 0 and the larger of
		// light_capacity and start_light. With 5 light, upkeep 8 and 2 pending, -1 clamps to 0 and
		// the plant dies. The dead check keeps Die from running twice.
		light_units -= upkeep;
		light_units += pending_light;
		pending_light = 0;
		light_units = Mathf.Clamp( light_units, 0, Mathf.Max(light_capacity,species.start_light) );
		if ( !dead && !CheckAlive() ) {
			Die();
		}
	}

	//---------------------------------------------------------------------
	public void OnWinterStart() {
		// Evergreen species ignore winter. Others shed every leaf and flower and stop
		// auto-growing, and OnWinterEnd leaves dead plants disabled.
		if ( species.is_evergreen )
			return;
		if (trunk)
			DropLeaves(trunk.GetComponent<PlantPart>());
		AutoGrowController c = GetComponent<AutoGrowController>();
		if ( c )
			c.enabled = false;
	}

	//---------------------------------------------------------------------
	public void OnWinterEnd() {
		AutoGrowController c = GetComponent<AutoGrowController>();
		if ( c && !dead )
			c.enabled = true;
	}

	//---------------------------------------------------------------------
	public void Die() {
		dead = true;
		if ( can_release_seed )
			ReleaseSeed();
		if (trunk)
			DropLeaves(trunk.GetComponent<PlantPart>());
		AutoGrowController c = GetComponent<AutoGrowController>();
		if ( c )
			c.enabled = false;
	}

	//---------------------------------------------------------------------
	public int GetUpkeep( out int lit_count,out int total_count ) {
		lit_count = 0;
		total_count = 0;
		// Adds trunk_light_upkeep to the cost.light_upkeep of the trunk and all its descendants.
		// total_count counts parts with positive upkeep and lit_count counts lit parts.
		return GetUpkeepRecursive( trunk, ref lit_count, ref total_count ) + trunk_light_upkeep;
	}

	private int GetUpkeepRecursive( GameObject start, ref int lit_count, ref int total_count ) {
		int subtotal = 0;
		if ( start ) {
			PlantPart p = start.GetComponent<PlantPart>();
			if ( p != null ) {
				subtotal = p.cost.light_upkeep;
				if (p.cost.light_upkeep > 0)
					total_count += 1;
				if (p.IsLit)
					lit_count += 1;
			}
			for ( int i = 0; i < start.transform.childCount; i++ )
				subtotal += GetUpkeepRecursive( start.transform.GetChild(i).gameObject, ref lit_count, ref total_count );
		}
		return subtotal;
	}

	public void DropLeaves(PlantPart root,int count = -1) {
		List<PlantPart> leaves = new List<PlantPart>(50);
		root.GetByTagsRecursive(new string[]{"landarel_leaf","landarel_flower"},leaves,-1);
		// A count of -1 drops every leaf and flower found. Otherwise it drops at most count of
		// them, in the order GetByTagsRecursive listed them.
		if (count == -1)
			count = leaves.Count;
		else
			count = Mathf.Min(count,leaves.Count);
		for (int i = 0; i < count; i++)
			leaves[i].Detach();
	}

	//---------------------------------------------------------------------
	private void ReleaseSeed() {
		// HACK 
		GameObject seed = (GameObject)Instantiate( seed_prefab, this.transform.position + new Vector3( 0f, 0.5f ), Quaternion.identity );
		// The seed is registered with SaveRoot under a species-based name and given this species
		// before Launch.
		SaveRoot.Instance.AddSaveable( seed, "seed_" + species.name );
		Seed p = seed.GetComponent<Seed>();
		p.species = this.species;
		p.Launch();
	}

	//---------------------------------------------------------------------
	// Called each fixed frame
	// 
	//    This is the entry point for the sequential version of the dynamic
	// physics code.
	//---------------------------------------------------------------------
	public void FixedUpdate() {
		// Once the trunk is gone, a dead plant destroys itself, while a living one without a trunk
		// stays.
		if ( trunk ) {
			PlantPart part = trunk.GetComponent<PlantPart>();
			if ( centre_of_mass_dirty )
				part.RecalculateCenterOfMass();
			part.PhysicsUpdateRecursive( Time.fixedDeltaTime, false );
		} else if (dead)
			Destroy(gameObject);
	}

	//---------------------------------------------------------------------

	// Sidebar
	public string PanelName { get { return "pnl_plant_detail"; } }
	public void UpdateSidebar( DetailsSidebar bar ) {
		AutoGrowController auto = GetComponent<AutoGrowController>();
		bar.txts["txt_plant_species"].text = species.ui_name;
		bar.txts["txt_plant_status"].text = auto.last_status;
		bar.transform.Find("pnl_plant_detail/status_container/img_plant_emoticon").GetComponent<Image>().sprite = auto.StatusEmoticon;

		float p_light = 0f;
		// The health meter shows the share of leaves lit, and it is zero when there are no leaves.
		if ( auto.total_leaves > 0 )
			p_light = (float)auto.lit_leaves/(float)auto.total_leaves;

		bar.SetMeter("pnl_plant_detail/health_meter",p_light,1f);
		bar.txts["txt_plant_lit_counts"].text = String.Format("Leaves lit:  {0} / {1}",auto.lit_leaves,auto.total_leaves);
	}
}

[Serializable]
public struct PlantGrowCost {
	public int light_cost;
	public int light_per_ancestor;
	public int light_upkeep;
	public int light_capacity_increase;

	/// <summary>
	/// Sums light_per_ancestor over the given part and every ancestor up to the part with no
	/// parent.
	/// </summary>
	static int GetAncestorCosts( PlantPart part ) {
		if (part.parent == null)
			return part.cost.light_per_ancestor;
		else
			return part.cost.light_per_ancestor + GetAncestorCosts(part.parent);
	}
	/// <summary>
	/// The parent chain's sum is added only when this cost's own light_per_ancestor is positive,
	/// and it uses each ancestor's own value. Base 5 with a parent worth 2, whose parent is worth
	/// 1, gives 8.
	/// </summary>
	public int GetLightCost( PlantPart parent ) {
		int cost = this.light_cost;
		if ( this.light_per_ancestor > 0 )
			cost += GetAncestorCosts(parent);
		return cost;
	}
}
}
