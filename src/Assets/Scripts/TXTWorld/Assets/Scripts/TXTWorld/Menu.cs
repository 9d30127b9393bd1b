/*
 * Provides a text-mode dialog box and, on top of it, a step-by-step builder for short messages
 * assembled from fixed phrases and word lists. TXTMenu animates open, lets the player scroll text
 * or move a cursor through options, animates closed, and then passes the chosen option, or null on
 * cancel, to its callback. SoapstoneMenu keeps all its state in static fields: each callback
 * either ends the message, steps back once, or pushes a history snapshot and resets the shared
 * menu with the next screen's text, options and callback. messageMenu must run first, since the
 * other steps use menu.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace TXTWorld{




public class TXTMenu
{
	public string raw_text;
	public string[] text;
	public List<string> options;
	public int cursor_at;
	public delegate void MenuCallback(string option);
	public MenuCallback callback;
	
	public const int OPENING = 0;
	public const int ACTIVE = 1;
	public const int CLOSING = 2;
	public const int CANCELING = 3;
	/// <summary>
	/// One of the four constants above; tick moves it from OPENING to ACTIVE, then to CLOSING or
	/// CANCELING.
	/// </summary>
	public int state;
	
	/// <summary>
	/// Half-height of the drawn box in rows; the box spans from center.y minus this value to
	/// center.y plus it.
	/// </summary>
	public int openness = 1;
	public int text_height;
	public int window_height = 18;
	public int open_close_timeout;

	/// <summary>
	/// Row offset added to where the text starts; larger values push the text down.
	/// </summary>
	public int y_scroll;
	
	public TXTMenu(string text, MenuCallback callback, List<string> options = null){
		reset(text, callback, options);
	}
	
	public TXTMenu() : this(string.Empty, null){}
	
	/// <summary>
	/// Reuses the same instance for a new screen: wraps the text at 44 columns, restarts the
	/// opening animation and puts the cursor on the first option. A null options list becomes an
	/// empty one so addOption can append to it.
	/// </summary>
	public void reset(string text, MenuCallback callback, List<string> options = null){
		raw_text = text;
		this.text = Tools.splitLines(Tools.wrapText(text, 44, '\n'));
		this.callback = callback;
		if(options != null){
			this.options = options;
		} else {
			this.options = new List<string>();
		}
		cursor_at = 0;
		y_scroll = text.Length;
		state = OPENING;
		openness = 1;
		open_close_timeout = 3;
		recalculateHeight();
	}
	
	public void addOption(string text){
		options.Add(text);
		recalculateHeight();
	}
	
	public void recalculateHeight(){
		text_height = Tools.textSize(text).y;
	}
	
	/// <summary>
	/// Opening waits 3 ticks for its first step, then openness grows by one every 2 ticks until
	/// openness*2 reaches window_height, so 18 gives ACTIVE at openness 9. Closing shrinks the box
	/// at the same pace and calls the callback at 0, with the highlighted option for CLOSING or
	/// null for CANCELING.
	/// </summary>
	public void tick(){
		if(state == OPENING){
			if((--open_close_timeout) > 0){
				return;
			}
			open_close_timeout = 2;
			openness += 1;
			if(openness*2 >= window_height){
				state = ACTIVE;
			}
		}
		
		if(state == CLOSING || state == CANCELING){
			if((--open_close_timeout) > 0){
				return;
			}
			open_close_timeout = 2;
			openness -= 1;
			if(openness == 0){
				if(state == CLOSING){
					callback(options[cursor_at]);
				} else {
					callback(null);
				}
			}
		}
		
		if(state == ACTIVE){
			Vect2i input = Tools.keyRepeat("TXTMenu pad repeat", Vect2i.zero, 20, 5, InputHandler.active_pad.four_way);
			KeyCode key = (KeyCode) Tools.keyRepeat("TXTMenu key repeat", 0, 20, 5, (int) InputHandler.last_key);
			bool y_button = InputHandler.active_pad.a_down;
			// With a single option there is nothing to choose, so input scrolls the text instead,
			// 12 rows per page key, clamped to between -1 and the line count.
			if(options.Count == 1){
				y_scroll -= input.y;
				if(key == KeyCode.UpArrow){ y_scroll++; }
				if(key == KeyCode.DownArrow){ y_scroll--; }
				if(key == KeyCode.PageUp){ y_scroll += 12; }
				if(key == KeyCode.PageDown){ y_scroll -= 12; }
				if(y_scroll < -1){ y_scroll = -1; }
				if(y_scroll > text.Length){ y_scroll = text.Length; }
			} else {
				cursor_at += input.y;
				if(key == KeyCode.UpArrow){ cursor_at--; }
				if(key == KeyCode.DownArrow){ cursor_at++; }
				// Wraps the cursor both ways, e.g. with 3 options, moving up from 0 gives -1,
				// which becomes 2.
				while(cursor_at < 0){ cursor_at += options.Count; }
				cursor_at %= options.Count;
				// When text_height equals the line count, this puts the selected option on the
				// center row, beside the markers drawn at the end of draw.
				y_scroll = (0-cursor_at)-1;
			}
			if(key == KeyCode.Return || key == KeyCode.KeypadEnter || y_button){
				state = CLOSING;
				return;
			} else if(key == KeyCode.Escape || InputHandler.active_pad.b_down){
				if(options.Contains("Previous menu")){
					cursor_at = options.IndexOf("Previous menu");
					state = CLOSING;
				} else {
					state = CANCELING;
				}
				return;
			}
		}
	}
	
	/// <summary>
	/// Draws a 51-column box from center.x-25 to center.x+25 whose height follows openness, then
	/// the text, then the options. Text and options are written only on rows strictly inside the
	/// border, so they show up gradually as the box opens.
	/// </summary>
	public void draw(GridRenderer gr, Vect2i center){
		Vect2i pos = Vect2i.zero;
		//render border
		pos.x = center.x-25;
		while(pos.x <= center.x+25){
			pos.y = center.y-openness;
			while(pos.y <= center.y+openness){
				char c = ' ';
				int fg = 7;
				int bg = 1;
				if(pos.x == center.x-25 || pos.x == center.x+25){ bg = 0; }
				if(pos.y == center.y-openness || pos.y == center.y+openness){
					bg = 0;
					if(pos.x == center.x-24 || pos.x == center.x+24){
						if(pos.y < center.y){
							c = 'Ñ'; //top left & right corners
						} else {
							c = 'Ï'; // bottom left & right corners
						}
					} else if(pos.x == center.x-25){
						c = 'Æ'; // left edge
					} else if(pos.x == center.x+25){
						c = 'µ'; // right edge
					} else {
						c = 'Í'; // close to top/bottom edge
					}
				} else if(pos.x == center.x-24 || pos.x == center.x+24){
					c = '³';
					bg = 0;
				}
				gr.writeChar(pos, c, fg, bg);
				pos.y++;	
			}
			pos.x++;
		}
		
		// Text starts text_height rows above the center row, shifted by y_scroll.
		pos = new Vect2i(center.x-22, center.y-text_height+y_scroll);
		foreach(string line in text){
			if(pos.y > center.y-openness && pos.y < center.y+openness && line.Length > 0){
				gr.renderText(pos, line, 14, 1);
				
				// The line's first character picks the number written at index 1 of the
				// framebuffer cell where the line starts, 15 when no case matches.
				int border_number = 15;
				switch(line[0]){
					case 'å': border_number = 14; break;
					case '\u0006': border_number = 10; break;
					case 'ë': border_number = 10; break;
					case 'ê': border_number = line[2] == 'R' ? 12 : 9; break;
					case '\u0091': border_number = 13; break;
					case '\u000F': border_number = 13; break;
					case '\u0001': border_number = 14; break;
					case '\u0018': border_number = 13; break;
					case '\u008A': border_number = 3; break;
					case '#': border_number = 3; break;
					case '\u0005': border_number = 5; break;
					case '\u009F': border_number = 4; break;
					case '÷': border_number = 9; break;
				}
				gr.framebuffer[pos.x, pos.y, 1] = border_number;
			}
			pos.y++;
		}
		
		// One blank row separates the text from the options, which are indented 4 columns.
		pos.y++;
		pos.x += 4;
		foreach(string o in options){
			if(pos.y > center.y-openness && pos.y < center.y+openness){
				// An option written as a backslash, a number, a space and a label draws a marker
				// in that color and the label two columns right, e.g. "\12 Red" gives color 12 and
				// label Red. With no space the whole rest is parsed as the color and no label is
				// drawn; Convert.ToInt32 throws FormatException on a non-number.
				if(o[0] != '\\'){
					gr.renderText(pos, o, 15, 1);
				} else {
					string o_with_color = o.Substring(1);
					int second_backslash = o_with_color.IndexOf(" ");
					int color;
					if(second_backslash != -1){
						color = Convert.ToInt32(o_with_color.Substring(0, second_backslash));
						gr.renderText(pos + new Vect2i(2, 0), o_with_color.Substring(second_backslash+1), 15, 1);
					} else {
						color = Convert.ToInt32(o_with_color);
					}
					gr.writeChar(pos, '\u0002', color, 1);
				}
				// Every visible option gets a pointer two columns to its left.
				gr.writeChar(pos - new Vect2i(2, 0), '\u0010', 13, 1);
			}
			pos.y++;
		}
		
		gr.writeChar(new Vect2i(center.x-23, center.y), '¯', 13, 1);
		gr.writeChar(new Vect2i(center.x+23, center.y), '®', 13, 1);
	}
}



public class SoapstoneMenu
{
	
	public static TXTMenu menu;
	/// <summary>
	/// Stack of snapshots, one pushed before each step forward, so "Previous menu" restores both
	/// the screen and the message state from before that step.
	/// </summary>
	public static List<HistoryThing> history = new List<HistoryThing>();
	public struct HistoryThing {
		public TXTMenu.MenuCallback menu_callback;
		public List<string> menu_options;
		public string menu_text;
		
		public string message;
		public string phrase;
		public bool used_conjunction;
	}
	
	/// <summary>
	/// The message built so far; "Finish message" leaves it set and any cancel sets it to null.
	/// </summary>
	public static string message = null;
	/// <summary>
	/// A chosen phrase whose **** slot still waits for a word; empty otherwise.
	/// </summary>
	public static string phrase = null;
	public static bool used_conjunction = false;
	
	public SoapstoneMenu(){}
	
	/// <summary>
	/// Starts a fresh message. The first snapshot holds the blank menu, whose empty text makes
	/// popHistory end the message if the player backs up that far.
	/// </summary>
	public static TXTMenu messageMenu(){
		menu = new TXTMenu();
		message = string.Empty;
		phrase = string.Empty;
		used_conjunction = false;
		history.Clear();
		pushHistory();
		phraseMenu();
		return menu;
	}
	
	/// <summary>
	/// Fills the **** slot with term, lowercasing the term's first letter unless the phrase begins
	/// with * or "I ", e.g. "Be wary of ****" with "Skeleton" gives "Be wary of skeleton", while
	/// "****?" keeps "Skeleton?". The phrase's own first letter is lowercased when it continues a
	/// sentence, e.g. after "Try jumping, then ".
	/// </summary>
	public static void addPhrase(string phrase, string term){
		if(term != null){
			if(!phrase.StartsWith("*") && !phrase.StartsWith("I ")){
				term = term.Substring(0,1).ToLower() + term.Substring(1);
			}
			phrase = phrase.Replace("****", term);
		}
		bool lower_case_first = (!(message.EndsWith(".") || message.EndsWith("?") || message.EndsWith("!") || message == string.Empty) &&
		!phrase.StartsWith("I "));
		if(lower_case_first){
			phrase = phrase.Substring(0,1).ToLower() + phrase.Substring(1);
		}
		message += phrase;
	}
	
	/// <summary>
	/// "Previous menu" appears only once history holds more than the initial snapshot, i.e. after
	/// at least one step.
	/// </summary>
	public static void phraseMenu(){
		List<string> phrases = new List<string> () {
			"**** ahead",
			"Be wary of ****",
			"Try ****",
			"Need ****",
			"Imminent ****...",
			"Weakness: ****",
			"****",
			"****?",
			"Good luck",
			"I did it!",
			"Here!",
			"I can't take this..."
		};
		if(PermaState.found_super_soapstone){
			phrases.AddRange(new List<string>(){"We're in space and space is the place!"});
		}
		menu.reset(initialText() + "Choose a phrase:", phraseOption, phrases);
		if(history.Count > 1){
			menu.addOption("Previous menu");
		}
		menu.addOption("Cancel message");
	}
	
	public static string initialText(){
		// Shows the message so far plus any pending phrase above the prompt; with nothing written
		// yet it shows the introduction instead.
		if(message != string.Empty || phrase != string.Empty){
			return message+phrase+"\n\n";
		}
		return "Write a message using orange soapstone! \n\n";
	}
	
	public static void phraseOption(string o){
		if(o == "Cancel message" || o == null){
			menu = null;
			message = null;
			return;
		}
		
		if(o == "Previous menu"){
			popHistory();
			return;
		}
		
		pushHistory();
		
		phrase = o;
		// A phrase with a slot goes on to the category screen; a complete phrase is added at once
		// and the conjunction screen follows.
		if(phrase.Contains("****")){
			menu.reset(initialText() + "Choose a category:", categoryOption, new List<string>() {
				"Characters", "Objects", "Actions", "Geography", "Orientation", "Body Parts", "Concepts",
			"Previous menu", "Cancel message"});
		} else {
			addPhrase(phrase, null);
			phrase = string.Empty;
			conjunctionMenu();
		}
	}
	
	/// <summary>
	/// Each category opens a word list, longer when PermaState.found_super_soapstone is set, and
	/// every list ends with the same two navigation options. Every list routes to nounOption, so
	/// whichever word is picked fills the slot.
	/// </summary>
	public static void categoryOption(string o){
		if(o == "Cancel message" || o == null){
			menu = null;
			message = null;
			return;
		}
		
		if(o == "Previous menu"){
			popHistory();
			return;
		}
		
		pushHistory();
		
		if(o == "Characters"){
			List<string> names = new List<string>(){"Enemy", "Angel", "Luchador", "Boss", "Comedy act", "Corporate rebel", "Paralegal", "Skeleton",
			"Three-headed worm", "Harpy", "Heel", "Monster heel", "Liar", "Cursed wolf", "Abhorrent beast",};
			if(PermaState.found_super_soapstone){
				names.AddRange( new List<string>(){"Beanpole", "Gorilla", "False god", "Minotaur", "Pretty boy", "Referee",
				"Snob", "Slob", "Elbereth", "Killer robot", "Irritating robot", "Sexy alien", "Galactic council", "Tough Enemy",
				"Virtuous pagan", "Cat", "Loose cannon", "Blobby thing", "Woman"});
			}
			menu.reset(initialText() + "Choose a noun:", nounOption, names);
		} else if(o == "Objects"){
			List<string> objects = new List<string>(){"2x4", "Amazing trap", "Armour", "Bell", "Boots", "Briefcase full of cash",
			"Championship belt", "Entrance music", "Vile slush", "Icy rain", "Ritual material", "Lever", "Skates", "Orange", "Insulated boots"};
			if(PermaState.found_super_soapstone){
				objects.AddRange( new List<string>(){"Flaming 2x4", "Folding chair", "Key", "Mask", "Amazing chest", "Fruit", "Fish",
				"Tight pants", "Treasure", "Medi-gel", "Violent winds", "Crate", "Weapon","Assault rifle", "Omni-tool", "Combat scanner"});
			}
			menu.reset(initialText() + "Choose a noun:", nounOption, objects);
		} else if(o == "Actions"){
			List<string> actions = new List<string>(){"Cage matches", "Coming out of retirement", "Distracting the ref", "Fraud",
			"Jumping", "Pinning", "Punching", "Simony", "Prestidigitation", "Transmogrification", "Treachery", "Head shots",
			"Trash talk", "Prayer", "Sobbing", "Howling"};
			if(PermaState.found_super_soapstone){
				actions.AddRange( new List<string>(){"Acrobatics", "Floating like a butterfly", "Gurgling", "Head locks", "Heel turns",
				"Research", "Showboating", "Suplexes", "Defilement", "Heresy", "Holding with both hands", "Jousting", "Time-travel",
				"Psychic annihilation", "Aiming down the sight", "Terraforming", "Catching some sweet air"});
			}
			menu.reset(initialText() + "Choose an action:", nounOption, actions);
		} else if(o == "Geography"){
			List<string> geography = new List<string>() {"Cage", "Dead end", "Ditch", "Flaming tomb", "Illusory wall", "Locker room", "Mat",
			"Secret bookcase", "Statue", "Rocky road", "Clinic", "Free clinic", "Walk-in closet", "Half bath", "Dumbwaiter"};
			if(PermaState.found_super_soapstone){
				geography.AddRange( new List<string>(){ "Meadow", "Path", "Hidden path", "Ropes", "Space", "Turnbuckle", "Underwater",
				"Engine room", "Hydroponics deck", "Holodeck", "Gas giant", "Citadel", "Nightclub", "Research facility", "VR Tank"});
			}
			menu.reset(initialText() + "Choose a noun:", nounOption, geography);
		} else if(o == "Orientation"){
			List<string> orientation = new List<string>(){"Front", "Back", "Left", "Right", "Up"};
			if(PermaState.found_super_soapstone){
				orientation.AddRange(new List<string>(){"Down"});
			}
			menu.reset(initialText() + "Choose a direction:", nounOption, orientation);
		} else if (o == "Body Parts"){
			List<string> bodyparts = new List<string>() {"Arm", "Back", "Butts", "Feet", "Fulcrum", "Head", "Leg", "Henry's pocket", "Wings",
			"Left kidney", "Gizzard", "Wattle", "Tusks", "Mane", "Tentacle"};
			if(PermaState.found_super_soapstone){
				bodyparts.AddRange(new List<string>() {"Neck", "Pineal gland", "Stomach", "Other neck", "Uvula", "Right kidney", "Ovipositor",
				"Tail", "Perineum", "Mandible", "Cloaca", "Scalp crest", "Blood", "Shadow blood", "Anywhere"});
			}
			menu.reset(initialText() + "Choose a body part:", nounOption, bodyparts);
		} else if (o == "Attributes"){
			List<string> attributes = new List<string>() {"Stew", "Sauced", "Curried", "Electroplated", "Bevel", "Bezel", "Barbed",
			"Critical hits", "Lead-lined", "Striated", "B-tier", "Treacherous", "Masked", "Ornery", "Strong bezel", "Hungry"};
			if(PermaState.found_super_soapstone){
				attributes.AddRange(new List<string>(){"Red", "Blue"});
			}
			menu.reset(initialText() + "Choose an attribute:", nounOption, attributes);
		} else if(o == "Concepts"){
			List<string> concepts = new List<string>() {"Joie de vivre", "Je ne sais quoi", "Savoire faire", "Esprit de corps",
			"C'est la vie", "Deja vu", "Raison d'etre", "Zut alors", "Sang froid", "Coup de grace", "A la carte",
			"Enfant terrible", "Fleur-de-lis", "Noblesse oblige"};
			if(PermaState.found_super_soapstone){
				concepts.AddRange(new List<string>(){"Renaissance faire"});
			}
			menu.reset(initialText() + "Choose a noun:", nounOption, concepts);
		}
		menu.addOption("Previous menu");
		menu.addOption("Cancel message");
	}
	
	/// <summary>
	/// Fills the pending phrase's slot with the chosen word and clears the phrase before offering
	/// conjunctions.
	/// </summary>
	public static void nounOption(string s){
		if(s == "Cancel message" || s == null){
			menu = null;
			message = null;
			return;
		}
		
		if(s == "Previous menu"){
			popHistory();
			return;
		}
		
		pushHistory();
		
		addPhrase(phrase, s);
		phrase = string.Empty;
		conjunctionMenu();
	}
	
	public static void conjunctionMenu(){
		if(used_conjunction){
			menu.reset(initialText() + "What next?", conjunctionOption,
				new List<string>() {"Finish message", "Previous menu", "Cancel message"});
		} else if(message.EndsWith(".") || message.EndsWith("!") || message.EndsWith("?")){
			menu.reset(initialText() + "What next?", conjunctionOption,
				new List<string>() {"Finish message", "Then ", "Therefore ", "And ", "But ", "Previous menu", "Cancel message"});
		} else {
			menu.reset(initialText() + "What next?", conjunctionOption,
				new List<string>() {", ", ", then ", ", therefore ", ", and ", ", but ", "Finish message", "Previous menu", "Cancel message"});
		}
	}
	
	public static void conjunctionOption(string s){
		if(s == "Finish message"){
			menu = null;
			return;
		}
		
		if(s == "Cancel message" || s == null){
			menu = null;
			message = null;
			return;
		}
		
		if(s == "Previous menu"){
			popHistory();
			return;
		}
		
		pushHistory();
		
		used_conjunction = true;
		if(s.StartsWith(",")){
			message += s;
		} else {
			message = message + " " + s;
		}
		phraseMenu();
	}
	
	/// <summary>
	/// Snapshots the current screen's raw text, options and callback together with the message
	/// state, before the caller moves to the next screen.
	/// </summary>
	public static void pushHistory(){
		HistoryThing ht;
		ht = new HistoryThing();
		
		ht.menu_callback = menu.callback;
		
		ht.used_conjunction = used_conjunction;
		ht.message = message;
		ht.phrase = phrase;
		ht.menu_options = menu.options;
		ht.menu_text = menu.raw_text;
		ht.menu_callback = menu.callback;
		
		history.Add(ht);
	}
	
	/// <summary>
	/// Reopens the saved screen from the start of its animation and restores the message state; an
	/// empty stack or the blank initial snapshot ends the message as a cancel.
	/// </summary>
	public static void popHistory(){
		if(history.Count == 0){
			menu = null;
			message = null;
			return;
		}
		HistoryThing ht = history[history.Count-1];
		history.RemoveAt(history.Count-1);
		
		if(ht.menu_text == string.Empty){
			menu = null;
			message = null;
			return;
		}
		menu.reset(ht.menu_text, ht.menu_callback, ht.menu_options);
		
		message = ht.message;
		phrase = ht.phrase;
		used_conjunction = ht.used_conjunction;
	}
}

}
