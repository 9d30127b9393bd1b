/*
 * Runs one seat's chick picker. The constructor loads the shared face sheet once and starts the
 * seat on the chick whose index equals the seat number. tick turns the seat's confirm press into
 * toggling ready, and changeCharacter steps through the flat table as a grid. showName rebuilds
 * the corner label after each change, and draw shows the chosen face between its table neighbours.
 * The static enabled_count is shared by all seats and kept only by setEnabled.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BikerChicks {
	//a seat's character picker, shown in its corner while the seat is choosing
	public class CharSelect {
		/// <summary>
		/// Vertical steps move by whole rows in the table. From index 7 (Ty), down goes to 12 (Spy)
		/// and right goes to 8.
		/// </summary>
		public const int COLUMNS = 5; //winning with a chick unlocks the one under her

		//face, chick class, what she does
		public static string[] characters = new string[]{
			"putter", "Putter", "8 moves, an egg every other step",
			"eensy", "Eensy", "Hides somewhere and never moves",
			"incrementy", "Incrementy", "One more move every turn",
			"decrementy", "Decrementy", "Two moves for each rival left",
			"decimatey", "Decimatey", "Her eggs vanish when she dies",
			"lasey", "Lasey", "After 30 steps, the others die",
			"marty", "Marty", "Special: dies with the nearest chick",
			"ty", "Ty", "Wins ties",
			"kamikazey", "Kamikazey", "Blows up all around when she dies",
			"friendly", "Friendly", "Special: clears eggs next to every chick",
			"invisy", "Invisy", "Unseen, with unseen eggs",
			"lucky", "Lucky", "Escapes death half the time",
			"spy", "Spy", "Looks like an egg",
			"choosvisy", "Choosvisy", "Special: goes unseen",
			"lefty", "Lefty", "Lays her eggs to her left",
			"spurs", "Spurs", "Lays an egg ahead when she turns",
			"nitro", "Nitro", "Special: the rest of her moves at double speed",
			"inconsisty", "Inconsisty", "3 to 7 moves a turn",
			"mimey", "Mimey", "A new colour every turn",
			"diagy", "Diagy", "Moves diagonally",
			"selfy", "Selfy", "Rides through her own eggs",
			"boomer", "Boomer", "Every step blows up a random spot",
			"pushy", "Pushy", "Special: steps away from the nearest side wall",
			"switchy", "Switchy", "Lays eggs every other turn",
			"bulgy", "Bulgy", "Clears the eggs beside her",
			"crashy", "Crashy", "Special: clears the eggs ahead",
			"widey", "Widey", "Lays eggs on both sides",
			"eggy", "Eggy", "Special: lays eggs to both sides",
			"choosy", "Choosy", "Special: no eggs for the rest of the turn",
			"skully", "Skully", "Survives bumping into chicks",
			"preempty", "Preempty", "Moves out of turn",
			"speedy", "Speedy", "6 moves",
			"murdery", "Murdery", "Kills chicks that come next to her",
			"medusy", "Medusy", "Kills chicks that face her",
			"penulty", "Penulty", "Kills the last rival",
			"nukey", "Nukey", "Special: kills everyone else",
			"scooter", "Scooter", "Turns aside at walls",
			"bumper", "Bumper", "Survives her first egg",
			"skipper", "Skipper", "Moves two squares at a time",
			"jumper", "Jumper", "Special: jumps to a random spot",
			"twitchy", "Twitchy", "Warps now and then",
			"leaper", "Leaper", "Special: leaps two squares",
			"density", "Density", "Special, once: all eggs fall down",
			"arresty", "Arresty", "Special, once: wipes everyone's moves",
			"potato", "Potato", "Special: a potato that cancels moves",
			"reversi", "Reversi", "Special: everyone steps back",
			"wizball", "Wizball", "Special: blasts the squares ahead",
			"sideball", "Sideball", "Special: blasts the squares beside her",
			"swappy", "Swappy", "Special: swaps with the nearest chick",
			"gregario", "Gregario", "Special: steps towards the nearest chick",
			"degregario", "Degregario", "Special: steps away from the nearest chick",
			"randy", "Randy", "A random chick every turn"
		};
		/// <summary>
		/// 51 is Randy's index, the last of the 52 triples, so a range below it leaves her out.
		/// </summary>
		public static int max = 51; //the random chick is any but herself
		/// <summary>
		/// Shared by every seat and keyed by face name; draw also reads the lock sprites from it.
		/// </summary>
		public static Dictionary<string, Sprite> faces;
		public static int enabled_count = 0;

		public bool enabled;
		public bool ready;
		public bool nukey_allowed;
		/// <summary>
		/// Index of the chick's triple; her fields sit at character*3, +1 and +2.
		/// </summary>
		public int character;
		public string classname;
		public string human_image;

		int seat;
		BikerChicks game;
		UnityEngine.UI.Text name_text;

		public CharSelect(int seat, BikerChicks game) {
			this.seat = seat;
			this.game = game;

			if(faces == null) {
				faces = Tools.loadSpriteSheet<Sprite>("Biker Chicks/faces.png");
			}

			// Seat 2, for example, starts on Incrementy.
			setCharacter(seat);
		}

		bool available(int c) {
			// A locked chick is unavailable, except Nukey when this seat has nukey_allowed set.
			// She is matched by her class name.
			return !PermaState.chicks_locked[c] || (characters[c * 3 + 1] == "Nukey" && nukey_allowed);
		}

		public void setEnabled(bool enabled) {
			// The count moves only on a real change, so repeated calls with the same value don't
			// count twice.
			if(enabled != this.enabled) {
				enabled_count += enabled ? 1 : - 1;
			}
			this.enabled = enabled;
			// Both enabling and disabling drop any ready state.
			ready = false;
			showName();
		}

		public void setCharacter(int c) {
			character = c;
			human_image = characters[c * 3];
			classname = characters[c * 3 + 1];
			showName();
		}

		public void changeCharacter(Vect2i delta) {
			if(delta == Vect2i.zero || ready) {
				return;
			}
			// The result is not wrapped: from 2, up gives -3 and is ignored, as is any index past
			// the table's end.
			int c = character + delta.x + delta.y * COLUMNS;
			if(c >= 0 && c < characters.Length / 3) {
				setCharacter(c);
			}
		}

		public void tick() {
			if(!enabled) {
				return;
			}
			// Picks the confirm button for this seat's input. KEYBOARD uses Space, and a positive
			// value n uses pad n-1's A button. Any other value never confirms.
			int input = game.chick_input[seat];
			bool confirm = false;
			if(input == BikerChicks.KEYBOARD) {
				confirm = InputHandler.keys_down[(int)KeyCode.Space];
			} else if(input > 0) {
				confirm = InputHandler.pads[input - 1].a_down;
			}

			if(confirm) {
				// Confirm toggles ready. A ready seat can always drop it, but a locked chick can't
				// be made ready.
				if(ready) {
					ready = false;
				} else if(available(character)) {
					ready = true;
				}
				showName();
			}
		}

		void showName() {
			// The old label is deleted first, so each seat has at most one label.
			if(name_text != null) {
				game.text.deleteText(name_text.gameObject);
				name_text = null;
			}
			if(!enabled) {
				return;
			}

			// This gives, for example, "Ty - ready!\nWins ties", or "Nukey (locked)" followed by
			// her description.
			string s = classname + (ready ? " - ready!" : available(character) ? "" : " (locked)") + "\n" + characters[character * 3 + 2];
			// Even seats go on the left, and seats 0 and 1 go at the top. The anchor on the next
			// line matches that corner.
			Vect2i p = new Vect2i(seat % 2 == 0 ? - 630 : 630, seat < 2 ? 100 : - 100);
			TextAnchor anchor = seat == 0 ? TextAnchor.UpperLeft : seat == 1 ? TextAnchor.UpperRight : seat == 2 ? TextAnchor.LowerLeft : TextAnchor.LowerRight;
			name_text = game.text.createText(p.x, p.y, s, 30, 1000, 0xFFFFFF, anchor, FontStyle.Normal, BikerChicks.font, false, true);
		}

		public void draw(SpritePool sp) {
			if(!enabled) {
				return;
			}

			Vect2f at = new Vect2f(seat % 2 == 0 ? - 540 : 540, seat < 2 ? 190 : - 190);
			for(int i = - 1; i <= 1; i++) {
				int c = character + i;
				// Neighbours are the previous and next table entries, not grid neighbours. Past
				// either end of the table they are simply skipped.
				if(c < 0 || c >= characters.Length / 3) {
					continue;
				}
				Vect2f p = at + new Vect2f(i * 80, 0);
				// The chosen face grows to 1.2 when ready, and the neighbours are drawn at 0.6 and
				// half alpha.
				float scale = i == 0 ? (ready ? 1.2f : 1) : 0.6f;
				float alpha = i == 0 ? 1 : 0.5f;
				sp.draw(p, 0.95f, faces[characters[c * 3]], scale, scale, 0, 0xFFFFFF, alpha);
				if(!available(c)) {
					// Lock pieces use the face's position, scale and alpha, so they line up with
					// it.
					sp.draw(p, 0.9f, faces["lockhook"], scale, scale, 0, 0xFFFFFF, alpha);
					sp.draw(p, 0.8f, faces["lockbase"], scale, scale, 0, 0xFFFFFF, alpha);
				}
			}
		}
	}
}
