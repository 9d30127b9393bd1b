using System.Collections.Generic;
using UnityEngine;

namespace States {
	//TXT World's warp zone (the time machine's ≡): a menu of the mind-stone games to warp into. The chosen game
	//takes the menu's place, so leaving it goes back to TXT World; Cancel or Esc goes straight back.
	public class WarpMenu : State {
		public static List<string> games = new List<string> {
			"BikerChicks.BikerChicks", "GetAge.GetAge", "WIHICS.WIHICS",
			"BarberPolePosition.BarberPolePosition", "SPAXRIS.SPAXRIS", "Shaving.Shaving"
		};

		public bool flag; //what it chooses is not known; the warp zone passes false
		public GridRenderer text;
		public TXTWorld.TXTMenu menu;

		public WarpMenu(bool flag) {
			this.flag = flag;
			text = Object.Instantiate(Resources.Load<GridRenderer>("Common/EGA Text Grid")) as GridRenderer;
			text.transform.parent = state_object.transform;
			List<string> options = new List<string>(games);
			options.Add("Cancel");
			menu = new TXTWorld.TXTMenu("Warp to which mind-stone?", chosen, options);
		}

		void chosen(string option) {
			if (option == null || option == "Cancel") {
				conductor.popState();
				return;
			}
			SPAXRIS.SPAXRIS.dave_mode = option == "SPAXRIS.SPAXRIS"; //as the mind-stones set it: GetAge leads to Todd's SPAXRIS, the stone of SPAXRIS to Dave's
			conductor.replaceTransition(option);
		}

		public override void tick() {
			base.tick();
			fuses.tick();
			menu.tick();
		}

		public override void draw() {
			text.clear(0, 0);
			menu.draw(text, new Vect2i(40, 12));
			text.rebuildFramebufferMesh();
		}
	}
}
