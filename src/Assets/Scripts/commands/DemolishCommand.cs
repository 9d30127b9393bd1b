/*
 * Player command that removes the Building on its location after the base class has accumulated
 * enough work time. Plant parts are detached; other buildings break into wreckage at their own
 * height. Init finds target_building both when the command starts and after deserialization.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using ProtoBuf;

namespace LANDAREL {	
	[AddComponentMenu("LandaRel/Commands/Demolish Command")]
	[ProtoContract(SkipConstructor=true)]
	public class DemolishCommand : PlayerCommand {		
		private Building target_building;
	
		public override string StartCommand(Player owner, LocationRef location, GameObject arg1=null) {							
			base.StartCommand(owner, location, arg1);
			Init();
			return null;
		}
		
		/// <summary>
		/// Also runs after protobuf loading, rebuilding target_building from the location.
		/// </summary>
		[ProtoAfterDeserialization]
		void Init() {
			this.target_building = location.transform.GetComponent<Building>();	
		}
	
		public override void CleanUp () {
			base.CleanUp ();
		}
			
		public override string GetError() {
			// The second test uses Unity's overloaded bool, so a destroyed Building also reports
			// "Building gone".
			if (this.target_building == null || !target_building) {
				return "Building gone";
			}
			
			return null;
		}
		
        public override string TaskDescription {
            get {
                return string.Format("Demolishing {0}", target_building.UIName);
            }
        }
			
		private void Finish() {
			var part = target_building.GetComponent<PlantPart>();
			if (part != null) {
				part.Detach();
			} else {
				target_building.BreakIntoWreckage(target_building.transform.position.y);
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
