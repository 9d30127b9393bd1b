/*
 * Plants a seed of the currently picked species at a grid location. StartCommand takes the
 * species, checks GetError, charges the seed through the owner and marks it spent, so CleanUp
 * refunds it if the command ends unfinished. The command stays paused until its stockpiles are
 * full, and Work spawns the plant once time_spent passes duration_seconds. The species is saved by
 * name and looked up again as "<name>.asset" when loaded.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
	[ProtoContract(SkipConstructor = true)]
	[AddComponentMenu ("LandaRel/Commands/Plant Command")]
	public class PlantCommand : PlayerCommand {
		public GameObject prefab;
		public PlantSpecies species;
		
		public PlantCommand() {
		}
		
		[ProtoMember(10)]
		string SpeciesByName {
			get {
				return species.name;
			}
			set {
				species = PrefabRegistry.Instance.Get<PlantSpecies>(value + ".asset");
			}
		}
		
		public override string StartCommand (Player owner, LocationRef loc, GameObject arg1=null)
		{
			base.StartCommand (owner, loc, arg1);
			species = SeedPicker.current;

			string status = GetError();
			if (status != null)
				return status;
			
			status = owner.PlantSeed(species); // this fires the resource unit request
			// SeedUsed reads time_spent > 0, so this small value is what marks the seed as
			// charged.
			time_spent = 0.01f; // Turn this on so will not refund seed if it's cancelled immediately
			
			if (status != null)
				return status;

			return null;
		}
		
		public override string GetError() {
			if (species == null) {
				return "No seeds left. Try digging up a treasure chest.";
			}

			if (WeatherManager.Instance.Now.IsWinter)
				return "Can't plant seeds during winter";
			
			if (!HasEnoughSpace)
				return "Too close to another plant";
			
			return null;
		}
		
		bool SeedUsed {
			get {
				return time_spent > 0;
			}
		}
		
		bool HasEnoughSpace {
			get {
				Vector2 close;
				Line2D.Collider coll;
				// We hit an exact existing UG plant
				bool close_enough = SoilGrid.Instance.col_world.ClosestTo(location.world_pos, 1, 1.0f, out close, out coll);
				return !close_enough;
			}
		}

		public override string TaskDescription {
			get {
				return string.Format("Planting {0}", species.ui_name);
			}
		}

		public override void CleanUp ()
		{
			// The seed is refunded only when it was charged and work had not reached full
			// completion.
			if  (SeedUsed && !IsComplete()) {
				owner.UndoPlantSeed(species);
			}

			base.CleanUp();
		}

		public override bool Paused {
			get {
				return !HaveAllResources();
			}
		}

		public override bool HasHoverText() {
			return true;
		}
		
		public override string GetHoverTextAt(Player player, PlantPart node) {
			return "Select dirt";
		}
		
		public override void Work(float worker_seconds) {
			base.Work(worker_seconds);
			
			// Uses a strict greater-than, so exactly reaching duration_seconds does not plant yet.
			if (time_spent > duration_seconds) {
				Plant();
			}
		}

		private void Plant() {			
			GridLocationRef loc = location as GridLocationRef;

			// Face north (or toward surface)
			Vector3 pos = loc.GetCenterEdge(GridCoord.N);

			GameObject plant =  (GameObject)GameObject.Instantiate(prefab, pos, Quaternion.identity);
			// The plant is registered for saving under the species name before species and ground
			// are broadcast to its components.
			SaveRoot.Instance.AddSaveable(plant, species.name, SaveRoot.Instance.transform);
			plant.BroadcastMessage ("SetSpecies", species);			
			plant.BroadcastMessage ("SetGround", loc.soil_grid);
			
			// This is the root, and a place command is always before a connect command/upgrade
			plant.GetComponent<Plant> ().can_release_seed = false;
		}
		
		public override Vector2 GetPosition (){
			return location.world_pos;
		}
	}
}
