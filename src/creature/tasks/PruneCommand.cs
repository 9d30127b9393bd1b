/*
 * Chops a plant part and replaces it with a stump. Init resolves the part from the command's
 * location and sets the duration and the number of worker seats from it; it runs both on start and
 * after loading. Work adds time and calls Finish once the time passes the duration.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
	[ProtoContract(SkipConstructor = true)]
	[AddComponentMenu ("LandaRel/Commands/Prune Command")]
	public class PruneCommand : PlayerCommand {
		static public float seconds_per_descendent = 1.5f;
		PlantPart plant_part;

		public PruneCommand() {
		}
		
		public override string StartCommand (Player owner, LocationRef loc, GameObject arg1=null)
		{
			base.StartCommand (owner, loc, arg1);

			Init ();

			return null;
		}
		
		[ProtoAfterDeserialization]
		void Init () {
			// Init runs after deserialization as well, because plant_part is rebuilt from the
			// location instead of being saved.
			plant_part = location.transform.gameObject.GetComponent <PlantPart>();
			duration_seconds = GetPruneTime(plant_part);
			SeatCountFromDuration(duration_seconds);
		}

		public override string TaskDescription {
			get {
				return string.Format("Chopping {0}", plant_part.owner.species.ui_name);
			}
		}

		static public float GetPruneTime(PlantPart part) {
			// Example: 4 reinforcements take 6 seconds, which SeatCountFromDuration turns into 2
			// seats if max_workers allows it.
			return part.num_reinforcements * seconds_per_descendent;
		}
		
		static public int GetNumWoodAt(PlantPart part) {
			return part.NumDescendentsWithTag ("landarel_stem");
		}

		public override bool HasHoverText() {
			return true;
		}
		
		public override string GetHoverTextAt(Player player, PlantPart node) {
			if (node == null)
				return base.GetHoverTextAt(player, node);

			// The wood preview counts descendants tagged "landarel_stem".
			int num_wood = GetNumWoodAt (node);
			return string.Format ("+{0} wood", num_wood);
		}
	
		void Finish() {
			PlantPart pp = plant_part;
			pp.ReplaceWithStump();
		}
		
		public override void Work(float worker_seconds) {
			base.Work(worker_seconds);
			
			if (time_spent > duration_seconds)
				Finish();
		}
	}
}
