/*
 * Turns a chosen building prefab into a timed player command that places the building once workers
 * have supplied its cost and put in enough time. StartCommand checks that the owner can afford the
 * cost and that GetError passes. It then sizes worker seats from the prefab's build time and
 * registers the cost as a resource prerequisite, and Paused holds work until all of those
 * resources are present. Work accumulates time in the base class and calls Finish whenever
 * time_spent exceeds duration_seconds.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;

namespace LANDAREL {	
	// from an end user's perspective, it starts as a plan, then becomes a building
	[AddComponentMenu("LandaRel/Commands/Build Command")]
	[ProtoContract(SkipConstructor=true)]
	public class BuildCommand : PlayerCommand, SaveableMonoBehaviour {
		/// <summary>
		/// Prefab to build from, set by StartCommand from arg1 or, after loading, by the
		/// PrefabBuildingName setter.
		/// </summary>
		Building prefab_building;		
		
		/// <summary>
		/// Saved instead of the Building reference: the getter writes the prefab's SavePrefab key,
		/// and the setter looks that key up in PrefabRegistry to restore prefab_building.
		/// </summary>
		[ProtoMember(10)]
		private string PrefabBuildingName {
			get {
				return prefab_building.GetComponent<SavePrefab>().prefab_key;
			}
			set {
				prefab_building = PrefabRegistry.Instance.Get<GameObject>(value).GetComponent<Building>();
			}
		}
		
		/// <summary>
		/// arg1 must be a prefab GameObject carrying a Building. Returns an error string, or null
		/// on success; seats, prerequisite and OnStartBuilding run only when both checks pass.
		/// </summary>
		public override string StartCommand(Player owner, LocationRef location, GameObject arg1=null) {		
            base.StartCommand(owner, location, arg1); 
			prefab_building = arg1.GetComponent<Building>();
            // build_seconds drives both the seat count and the completion test in Work.
            duration_seconds = prefab_building.build_seconds;
			
			string err = owner.CanAfford(prefab_building.GetCost(owner));
			if (err!=null) {
				return err;
			}
			
			err = GetError();
			if (err!=null) {
				return err;
			}			
			
			SeatCountFromDuration(duration_seconds);
			// The cost is registered as a prerequisite here; Paused reports true while
			// HaveAllResources is false.
			AddResourcePrerequisite(prefab_building.GetCost(owner));	
			prefab_building.OnStartBuilding(owner);
			return null;
		}
		
		public override void CleanUp () {
			base.CleanUp ();
			// Only a cancelled command notifies the prefab, pairing with the OnStartBuilding call
			// made at start.
			if (cancelled) {
				prefab_building.OnCancelBuilding(owner);
			}
		}
		
		public override bool Paused {
			get {
				return !HaveAllResources ();
			}
		}
	
		/// <summary>
		/// Adds no placement checks and always returns null.
		/// </summary>
		public override string GetError() {
			return null;
		}
		
        public override string TaskDescription {
            get {
                return string.Format("Building {0}", prefab_building.UIName);
            }
        }
			
		private void Finish() {
			GameObject new_obj = GameObject.Instantiate(prefab_building.gameObject, location.world_pos, Quaternion.identity) as GameObject;
			PlantPart new_part = new_obj.GetComponent<PlantPart>();
			// Plant parts join the plant through AttachTo; any other building just becomes a child
			// of the location's transform.
			if (new_part!=null) {
				new_part.AttachTo(location.transform.gameObject);
			} else {
				new_obj.transform.parent = location.transform;	
			}
			
			// DontRequireReceiver lets objects without a SetPlayer method ignore the message.
			new_obj.SendMessage("SetPlayer", owner, SendMessageOptions.DontRequireReceiver);
						
			Building building_component = new_obj.GetComponent<Building>();
			building_component.OnFinishBuilding(prefab_building, false);
			
			// On a plant, leaves found to depth 2 under the site become stumps; on a grid, the new
			// object gets a name made unique within the soil grid.
			PlantPart plant_part = location.transform.GetComponent<PlantPart>();
			
			if (plant_part!=null) {
				var results = new List<PlantPart>(10);
                plant_part.GetByTagsRecursive(new string[] { "landarel_leaf" }, results, 2);
				foreach (PlantPart leaf in results) {
					leaf.ReplaceWithStump();
				}	
			} else if (location is GridLocationRef) {
				var grid_loc = location as GridLocationRef;			
				new_obj.name = grid_loc.soil_grid.MakeNameUnique(building_component.UIName, new_obj.transform.position, grid_loc.soil_grid.transform);
			}
		}
			
		public override void Work(float worker_seconds) {
			base.Work(worker_seconds);
			if (this.time_spent > duration_seconds) {
				Finish ();
			}
		}
		
		public override Vector2 GetPosition() {
			return this.location.world_pos;
		}
	}
}
