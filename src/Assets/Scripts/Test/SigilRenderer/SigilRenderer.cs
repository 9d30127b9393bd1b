/*
 * Test state that holds one EntityGroup with a single Track; tick, draw and cleanup are forwarded
 * to the group, the first two after the base call.
 */
using States;
using UnityEngine;

namespace SigilRenderer {
	public class SigilRenderer : State {
	
		public Track track;
		public EntityGroup eg;
	
		public SigilRenderer() {
			eg = new EntityGroup(this);
			eg.addEntity(new Track("track"));
		
		}
		
		public override void tick() {
			base.tick();
			eg.tick();
		}
		
		public override void draw() {
			base.draw();
			eg.draw();
		}
		
		public override void setForeground() {
			base.setForeground();
			
		}

		public override void cleanup() {
			eg.cleanup();
		}
		
	}	
	
}
