/*
 * Player command that spends magic to fertilise the plant part at its location, doing all of its
 * work inside StartCommand rather than through worker time. StartCommand checks GetError first and
 * then spends magic_cost MAGIC through SpendGlobal. Only when both succeed does it call Fertilise,
 * emit particles along every stem below the part and play a sound. It finally sets time_spent to
 * 1, above the 0.5 second duration.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using ProtoBuf;
using System.Collections.Generic;

namespace LANDAREL {
	// spend a defined amount of fertiliser on the plant you are standing on.
	// fertilise on a plant is get-growbigger-meter
	[ProtoContract(SkipConstructor=true)]
	[AddComponentMenu("LandaRel/Commands/Fertilise Command")]
	public class FertiliseCommand : PlayerCommand {	
		PlantPart plant_part;
		
		// how much fertiliser is added for a single unit of magic spent
		public int magic_cost = 10;
		/// <summary>
		/// Fertilise adds magic_cost times this; e.g. 10 × 150 = 1500 points.
		/// </summary>
		public int fertiliser_per_magic = 150;
		
		// the fill of the fertiliser meter, in numbers of fertiliser units, not magic units
		public int ui_fertiliser_meter_size = 1600;
		public int ui_meter_drain_rate = 960; // per second		
		
		// fertiliser points added must be at least this much
		public int min_fertilise_amount = 15;
		
		public FertiliseCommand() {
		}
	
		public override string StartCommand(Player owner, LocationRef loc, GameObject arg1=null) {
			base.StartCommand(owner, loc, arg1);
			
			this.plant_part = loc.transform.gameObject.GetComponent<PlantPart>();
			this.duration_seconds = 0.5f;
			
			string err = GetError();
			if (err!=null) {
				return err;
			}
			
			// Magic is spent only after GetError passes, so a refused plant costs nothing.
			err = owner.SpendGlobal( new ResourceCost(Stockpile.Resource.MAGIC, this.magic_cost) );
			if (err!=null) {
				return err;
			}
			
			Fertilise();
			SpawnParticles(GameObject.Find ("fertilise_particles").GetComponent<ParticleSystem>());
			MasterAudio.PlaySoundAndForget("fertilise");			
			time_spent = 1f;
			
			return null;
		}
		
		public override string GetError() {
			// Checks run in order (dead plant, winter, stem cap), and the first failure is
			// returned.
			if (this.plant_part.owner.dead) {
				return "Can't fertilise dead plant";
			}
				
			if (WeatherManager.Instance.Now.IsWinter) {
				return "Can't fertilise during winter";
			}
			
			if (this.plant_part.owner.num_stems >= 900) {
				return "Plant can't get any bigger";
			}
			
			return null;
		}
		
        public override string TaskDescription {
            get {
                return string.Format("Fertilising {0}", plant_part.owner.species.ui_name);
            }
        }
		
		// pause wo while worker brings resources
		public override bool Paused {
			get {
				return !this.HaveAllResources();
			}
		}
		
		public override bool HasHoverText() {
			return true;
		}
		
		private void Fertilise() {
			PlantPart part = plant_part;
			int points_to_add = magic_cost * fertiliser_per_magic;
						
			// this bit imitates the stump detaching itself
			for (int i=0; i<part.transform.childCount; i++) {
				PlantPart child = part.transform.GetChild(i).GetComponent<PlantPart>();
				if (child && child.definition!=null && child.definition.name=="stump") {
					child.Detach();
					GameObject.Destroy(child);
				}
			}
			
			part.Fertilise(points_to_add);			
			// Light is refilled to capacity and turbo growth is started at this part.
			part.owner.light_units = part.owner.light_capacity;
			
			var grower_component = part.owner.GetComponent<AutoGrowController>();
			grower_component.StartTurboGrowthAt(part);
		}
		
		private void SpawnParticles(ParticleSystem sys) {
			List<PlantPart> new_parts = new List<PlantPart>();
			plant_part.GetByTagsRecursive(new string[] { "landarel_stem" }, new_parts, -1);
			
			int max_particles = 30;
			// About 30 particles are spread over the stems, plus one each; e.g. 7 stems give
			// 30/7+1 = 5 per stem.
			int per_stem = max_particles / new_parts.Count + 1;
			
			for (int i=0; i<new_parts.Count; i++) {
				PlantPart stem = new_parts[i];
				for (int j=0; j<per_stem; j++) {
					// Velocity multipliers are centred on the stem's particles; with 5 per stem, j
					// = 0..4 gives -2, -1, 0, 1, 2.
					float velocity     = 0.5f + (j - per_stem / 2f);
					float about_center = 0.1f;
					
					int sign;
					// Offsets along the stem's up axis alternate sides: j = 0..4 gives 0, 0, -1,
					// 1, -2.
					if (j % 2 == 0) {
						sign = -(j/2);
					} else {
						sign = (j-1)/2;
					}
					
					sys.Emit(stem.GetMountPoint() + stem.transform.up * sign * about_center,
						stem.transform.right * sys.startSpeed * velocity,
						sys.startSize,
						sys.startLifetime,
						Color.white);
				}
			}
		}
		
		public override Vector2 GetPosition() {
			return this.location.world_pos;
		}
	}
}
