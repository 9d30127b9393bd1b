/*
 * Runs a turn-based house simulation on a 19 by 14 tile grid in which the player and a roommate
 * take turns, with dave_mode choosing between two event books, layouts and endings. The
 * constructor loads JSON event and reaction books into events, lays out rooms and furniture in the
 * three layers of rooms, and spawns the entities; tick then drives a state machine held in
 * move_state. On the player's turn a clicked or pad-selected object is reached by pathfinding over
 * path_buffer, setDudeStates builds its trigger string, and fireEvent offers the matching events
 * as dialog choices whose callbacks run outcomes that change the shared state dictionary. A chosen
 * action passes the turn to the roommate, who picks a new activity, walks to it (or jumps, in
 * dave_mode) and fires a random reaction. checkWinState ends the game when suspicion or annoyance
 * reaches 100 or the clock reaches 80 quarter-hours.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using States;

namespace SPAXRIS
{
	public class SPAXRIS : State
	{
		/// <summary>
		/// Set to the newest instance in the constructor; the fuse callbacks in fireEvent reach the
		/// sound set through it.
		/// </summary>
		public static SPAXRIS instance;
		
		/// <summary>
		/// Room ids stored in layer 1 of rooms; NONE (0) marks tiles outside every room, which
		/// pathfinding treats as walls, and it also means no object in layer 2.
		/// </summary>
		public const int NONE            = 0;
		public const int YOU_BEDROOM     = 1;
		public const int RM_BEDROOM      = 2;
		public const int BATHROOM        = 3;
		public const int CLOSET          = 4;
		public const int LIVINGROOM      = 5;
		public const int KITCHEN         = 6;
		
		/// <summary>
		/// Object ids, stored in layer 2 of rooms and used as indexes into object_names,
		/// object_centers and interactable_room, so they must stay within 1..25 to fit
		/// object_names' length of 26.
		/// </summary>
		private const int TV              = 1;
		private const int LAMP            = 2;
		private const int COUCH           = 3;
		private const int FRIDGE          = 4;
		private const int TABLE           = 5;
		private const int CABINETS        = 6;
		private const int KITCHEN_SINK    = 7;
		private const int TRASH           = 8; 
		private const int YOUR_COMPUTER   = 9;
		private const int YOUR_BED        = 10;
		private const int MEDICINE_CABINET= 11;
		private const int BATHROOM_SINK   = 12;
		private const int SHOWER          = 13;
		private const int TOILET          = 14;
		private const int ROOMMATE_BED    = 15;
		private const int SPORTS_EQUIPMENT= 16;
		private const int LAW_BOOKS       = 17;
		private const int ROOMMATE_COMPUTER= 18;
		private const int DRESSER         = 19;
		private const int CLOTHES         = 20;
		private const int ROOMMATE        = 21;
		private const int KOMBUCHA        = 22;
		private const int GUITAR          = 23;
		private const int SPACE_ARMOR     = 24;
		private const int SPACE_GUNS      = 25;
		
		public const int FAILURE = 0;
		public const int SUCCESS = 1;
		
		/// <summary>
		/// Index 0 is null because 0 is NONE; because the array is static, every constructor call
		/// rewrites the three roommate entries to match dave_mode.
		/// </summary>
		public static string[] object_names = new string[] { null, "Television", "Lamp", "Couch", "Refrigerator", "Table", "Cabinets", "Kitchen sink", "Trash", "Your computer", "Your bed", "Medicine cabinet", "Bathroom sink", "Shower", "Toilet", "Todd's bed", "Sports equipment",
		                                                     "Law books", "Todd's computer", "Dresser", "Clothes", "Todd", "Kombucha Brewing Kit", "Dave's Guitar", "Space Armor", "Space Guns" };
		
		public Dictionary<string, GameObject> prefabs;
		public SoundSet sounds;
		
		/// <summary>
		/// Grid of DRESSER (19) columns by TOILET (14) rows; layer 0 holds a running tile index,
		/// layer 1 the room id and layer 2 the id of the object covering the tile.
		/// </summary>
		public int[,,] rooms = new int[DRESSER,TOILET,3];
		/// <summary>
		/// Scratch distance map that buildPathBuffer refills on every path query; 9999 marks
		/// blocked tiles, 100 marks unreached ones, and reached tiles count up from 1 at the start
		/// tile.
		/// </summary>
		public int[,]  path_buffer = new int[DRESSER,TOILET];
		/// <summary>
		/// Room each object belongs to; findClosestAdjacent uses it to keep the standing tile
		/// inside that room.
		/// </summary>
		private int[]   interactable_room = new int[object_names.Length];
		
		/// <summary>
		/// Centre of each object's footprint in tile coordinates, used to place the hover label.
		/// </summary>
		public static Vect2f[] object_centers = new Vect2f[object_names.Length];
		
		/// <summary>
		/// Object under the selected tile while choosing, then the object being walked to; cleared
		/// once its event fires.
		/// </summary>
		private int you_interactable = NONE;
		
		/// <summary>
		/// Tile coordinates stored as floats and cast to int for indexing; in dave_mode the
		/// constructor moves the player onto the roommate's start tile.
		/// </summary>
		public Vector2 you_position = new Vector2(2f,8f);
		public Vector2 roommate_position = new Vector2(12f,9f);
		
		/// <summary>
		/// Tiles the two walkers are heading for; a walk ends only when the position equals its
		/// destination exactly.
		/// </summary>
		private Vector2 you_destination = new Vector2(0f,0f);
		private Vector2 roommate_destination = new Vector2(0f,0f);
		
		public Vect2i selected_tile;
		public Vect2i mouse_tile;
		
		/// <summary>
		/// Set while a dialog is open or right after a click, so one press is not read again as a
		/// map click; cleared once mouse button 0 reads up.
		/// </summary>
		private bool ignore_mouse = false;
		/// <summary>
		/// Roommate's current activity object; it sets the HUD activity text, the roommate's room
		/// in updateInteractables and which reaction trigger fires.
		/// </summary>
		private int roommate_interactable = LAW_BOOKS;
		
		/// <summary>
		/// Player events from the events book and roommate reactions from the reactions book share
		/// this list and are told apart by Event.roommate.
		/// </summary>
		public List<Event> events;
		/// <summary>
		/// Named integer game variables: event requirements read them, while outcomes and
		/// setDudeStates write them; annoyance and suspicion are shown as percentages and clamped
		/// to 100 each tick.
		/// </summary>
		public Dictionary<string, int> state;
		
		public UIController ui_controller;
		public FuseGroup fuse_controller;
		public EntityGroup entity_group;
		public GridRenderer house_renderer;
		public Title title = null;
		
		public Camera camera;
		public Camera hud_camera;
		
		/// <summary>
		/// Countdown in ticks to the next walk step or roommate decision; a step happens when it
		/// drops below 0, so a speed of 15 gives one step every 16 ticks.
		/// </summary>
		private int next_step = 30;
		private int movement_speed = 30;
		
		/// <summary>
		/// Turn phases: TITLE waits for input, YOU_MOVE picks a target, YOU_ACTING walks there,
		/// ROOMMATE_MOVE picks the roommate's next activity and ROOMMATE_ACTING walks it there
		/// before returning to YOU_MOVE.
		/// </summary>
		public const int ROOMMATE_MOVE = 0;
		public const int ROOMMATE_ACTING = 1;
		public const int YOU_MOVE = 2;
		public const int YOU_ACTING = 3;
		public const int TITLE = 4;
		
		public int move_state;
		/// <summary>
		/// Game clock in quarter-hours; the start value 33 reads 8:15 AM and 80 (8:00 PM) triggers
		/// the time-out ending.
		/// </summary>
		public int clock_time;
		
		/// <summary>
		/// Static and read all through the constructor, so it must be set before a new instance is
		/// built.
		/// </summary>
		public static bool dave_mode = false;
		
		/// <summary>
		/// Times the player was in RM_BEDROOM when the roommate entered or left it; each repeat
		/// raises suspicion by more.
		/// </summary>
		public int roommate_seen_in_room;
		public int roommate_seen_leaving_room;
		
		/// <summary>
		/// Remaining ticks of the digital noise effect; tick counts it down.
		/// </summary>
		public int noise_for;
		
		/// <summary>
		/// Ending texts indexed by ending (1 to 4); slot 0 stays unused because NONE means the game
		/// is still running.
		/// </summary>
		private string[] endings;
		private int ending;
		
		private Hashtable misc_text;
		
		static Fuse.Callback fuse_callback;
		
		/// <summary>
		/// Builds the whole scene in order: updateInteractables and setDudeStates at the end read
		/// rooms, roommate_position and roommate_interactable, so all of these must be set first.
		/// </summary>
		public SPAXRIS ()
		{
			instance = this;

            camera = Object.Instantiate(Assets.load<Camera>("Common/Game Ortho Camera.prefab"));
            camera.transform.parent = state_object.transform;
            camera.transform.localPosition = new Vector3(0, 0, 1);
            camera.depth = 1.5f;

            hud_camera = Object.Instantiate(Assets.load<Camera>("Common/HUD Camera.prefab"));
            hud_camera.transform.parent = state_object.transform;
            hud_camera.transform.localPosition = new Vector3(0, 0, 1);

			prefabs = Tools.loadAllFromPath<GameObject>("SPAXRIS/Prefabs");
			// The renderer prefab depends on dave_mode.
			house_renderer = ((GameObject)Object.Instantiate(prefabs[dave_mode?"DaveHouseRenderer":"HouseRenderer"])).GetComponent<GridRenderer>();
			house_renderer.transform.parent = state_object.transform;
			house_renderer.transform.localPosition = new Vector3(-216f, 0.5f, 2f);
			house_renderer.gameObject.layer = LayerMask.NameToLayer("HUD");

            ui_controller = new UIController((GridRenderer)Object.Instantiate(Resources.Load<GridRenderer>("Common/CGA Text Grid")));
            ui_controller.ui_renderer.transform.parent = state_object.transform;
            ui_controller.ui_renderer.transform.localPosition = new Vector3(Tools.pixel_center, Tools.pixel_center, 1.5f);

			sounds = new SoundSet("SPAXRIS/Sounds");

			events = new List<Event>();
			state = new Dictionary<string, int>();

			// dave_mode picks the book from which the three JSON files are loaded.
			string event_book = dave_mode?"SPAXRIS/dave":"SPAXRIS/todd";
			string json_events    = Assets.load<TextAsset>(event_book+"_events.json").text;
			string json_reactions = Assets.load<TextAsset>(event_book+"_reactions.json").text;
			
			loadEvents(json_events);
			loadReactions(json_reactions);
			
			misc_text = (Hashtable)MiniJSON.jsonDecode(Assets.load<TextAsset>(event_book+"_misc.json").text);

			// In dave_mode every ending shows the same end text.
			if(dave_mode){
				endings = new string[]{null,
				(string)misc_text["end"],
				(string)misc_text["end"],
				(string)misc_text["end"],
				(string)misc_text["end"]};
			}else{
				endings = new string[]{null,
				(string)misc_text["lose1"],
				(string)misc_text["win"],
				(string)misc_text["lose2"],
				(string)misc_text["lose3"]};
			}
			if(dave_mode){
				object_names[ROOMMATE_BED]       = "Dave's bed";
				object_names[ROOMMATE_COMPUTER]  = "Dave's computer";
				object_names[ROOMMATE]           = "Dave";

				// The player takes the roommate's default tile (12,9), and the roommate starts at
				// (3,9) asleep, to match the layout in which the two bedrooms swap sides.
				you_position = roommate_position;
				roommate_position = new Vector2(3f,9f);
				roommate_interactable = ROOMMATE_BED;
			}else{
				object_names[ROOMMATE_BED]       = "Todd's bed";
				object_names[ROOMMATE_COMPUTER]  = "Todd's computer";
				object_names[ROOMMATE]           = "Todd";
			}
			
			fuse_controller = new FuseGroup();
			// Only normal mode shows the title screen first; dave_mode starts directly on the
			// player's turn and opens the intro at the end of the constructor.
			move_state = dave_mode?YOU_MOVE:TITLE;
			clock_time = 33;
			roommate_seen_in_room    = 0;
			roommate_seen_leaving_room = 0;
			time = 0;
			
			entity_group = new EntityGroup(this);
			Roommate roomie = (Roommate)entity_group.addEntity(new Roommate(prefabs[dave_mode?"dave":"todd"]));
			Hicks you = (Hicks)entity_group.addEntity(new Hicks(prefabs["you"]));
			entity_group.addEntity(new GlowSquare(prefabs["bluesquareglow"]));
			entity_group.addEntity(new Arrow(prefabs["bluearrow"],you,YOU_MOVE));
			entity_group.addEntity(new Arrow(prefabs["redarrow"],roomie,ROOMMATE_MOVE));
			if(!dave_mode){
				title = (Title)entity_group.addEntity(new Title());
			}
			// p counts up column by column, so tile (i,t) gets i*14+t.
			int p = 0;
			for(int i=0; i<DRESSER; ++i) {
				for(int t=0; t<TOILET; ++t) {
					rooms[i,t,0] = p++;
					rooms[i,t,1] = NONE;
					rooms[i,t,2] = NONE;
				}
			}
			
			// The house renderer's tile layer gets the row-major index t*19+i, and the value 15 in
			// layer 1.
			for(int i=0; i<DRESSER; ++i) {
				for(int t=0; t<TOILET; ++t) {
					house_renderer.framebuffer[i,t,0] = t*DRESSER+i;
					house_renderer.framebuffer[i,t,1] = 15;
				}
			}
			house_renderer.rebuildFramebufferMesh();
			
			// Room rectangles given as (room, left, top, width, height); tiles left at NONE are
			// walls. The one-wide strips at x 2, 7 and 11, rows 6-7, belong to the room above and
			// join it to the room below.
			addRoom(LIVINGROOM,  2,  2, 7,4);
			addRoom(LIVINGROOM,  2,  6, 1,2);
			addRoom(LIVINGROOM,  7,  6, 1,2);
			addRoom(KITCHEN,  9,  2, 9,4);
			// MEDICINE_CABINET serves here only as the number 11, the x of the strip.
			addRoom(KITCHEN, MEDICINE_CABINET, 6, 1,2);
			// The bedrooms swap sides in dave_mode, which puts the player's bedroom on the right.
			if(dave_mode){
				addRoom(RM_BEDROOM,      2,  8, 4,5);
			}else{
				addRoom(YOU_BEDROOM,      2,  8, 4,5);
			}
			addRoom(BATHROOM,  7,  8, 3,5);
			if(dave_mode){
				addRoom(YOU_BEDROOM, MEDICINE_CABINET,  8, 4,5);
			}else{
				addRoom(RM_BEDROOM, MEDICINE_CABINET,  8, 4,5);
			}
			// SPORTS_EQUIPMENT, ROOMMATE_BED and YOUR_BED serve here only as the numbers 16, 15
			// and 10: the closet spans x 16-17, y 8-12, and (15,10) is its single doorway tile to
			// the right-hand bedroom.
			addRoom(CLOSET, SPORTS_EQUIPMENT,  8, 2,5);
			addRoom(CLOSET, ROOMMATE_BED, YOUR_BED, 1,1);

			// setDudeStates fills the room and activity flags in state before any event
			// requirement reads them.
			updateInteractables();
			setDudeStates(roommate_interactable,true);

			if (dave_mode){
				ui_controller.openDialog((string)misc_text["intro"]);
			}
		}
		
		/// <summary>
		/// Leaving is allowed only after PermaState.found_demons is set, which checkWinState does
		/// on any normal-mode ending.
		/// </summary>
		public override bool canLeave ()
		{
			return PermaState.found_demons;
		}
		
		public override void cleanup ()
		{
			base.cleanup ();
			
			entity_group.cleanup();
		}
		
		/// <summary>
		/// Clears layer 2, restamps every object footprint for the current mode and stamps the
		/// roommate last, so the roommate overwrites any furniture it stands on. It runs at start
		/// and when the roommate arrives somewhere, so while the roommate walks its stamped
		/// footprint stays at the old spot.
		/// </summary>
		public void updateInteractables(){
			for(int i=0; i<DRESSER; ++i) {
				for(int t=0; t<TOILET; ++t) {
					rooms[i,t,2] = NONE;
				}
			}
			// Each call is (object, left, top, width, height, room); footprints can reach onto
			// wall tiles, for example the fridge covers y 0-2 while the kitchen starts at y 2.
			if(dave_mode){
				updateInteractable(TV,                3,  1, 4,2,LIVINGROOM);
				updateInteractable(LAMP,              7,  1, 1,2,LIVINGROOM);
				updateInteractable(COUCH,             3,  4, 4,2,LIVINGROOM);
				updateInteractable(FRIDGE,           10,  0, 2,3,KITCHEN);
				updateInteractable(TABLE,            10,  3, 5,2,KITCHEN);
				updateInteractable(CABINETS,         15,  0, 3,2,KITCHEN);
				updateInteractable(KITCHEN_SINK,     17,  2, 1,2,KITCHEN);
				updateInteractable(TRASH,            17,  4, 1,2,KITCHEN);
				updateInteractable(GUITAR,            5,  8, 1,2,RM_BEDROOM);
				updateInteractable(ROOMMATE_COMPUTER, 2, 11, 2,2,RM_BEDROOM);
				updateInteractable(ROOMMATE_BED,      4, 10, 2,3,RM_BEDROOM);
				updateInteractable(MEDICINE_CABINET,  8,  6, 2,1,BATHROOM);
				updateInteractable(BATHROOM_SINK,     8,  7, 2,1,BATHROOM);
				updateInteractable(KOMBUCHA,          9,  9, 1,1,BATHROOM);
				updateInteractable(SHOWER,            8, 10, 2,3,BATHROOM);
				updateInteractable(TOILET,            7, 11, 1,2,BATHROOM);
				updateInteractable(YOUR_BED,         11, 10, 2,3,YOU_BEDROOM);
				updateInteractable(YOUR_COMPUTER,    13, 11, 2,2,YOU_BEDROOM);
				updateInteractable(SPACE_GUNS,       12,  6, 2,2,YOU_BEDROOM);
				updateInteractable(SPACE_ARMOR,      14,  8, 1,2,YOU_BEDROOM);
				updateInteractable(DRESSER,          16,  6, 2,2,CLOSET);
				updateInteractable(CLOTHES,          17,  8, 1,4,CLOSET);
				
			}else{
				updateInteractable(TV,                3,  1, 4,2,LIVINGROOM);
				updateInteractable(LAMP,              7,  1, 1,2,LIVINGROOM);
				updateInteractable(COUCH,             3,  4, 4,2,LIVINGROOM);
				updateInteractable(FRIDGE,           10,  0, 2,3,KITCHEN);
				updateInteractable(TABLE,            10,  3, 5,2,KITCHEN);
				updateInteractable(CABINETS,         15,  0, 3,2,KITCHEN);
				updateInteractable(KITCHEN_SINK,     17,  2, 1,2,KITCHEN);
				updateInteractable(TRASH,            17,  4, 1,2,KITCHEN);
				updateInteractable(YOUR_COMPUTER,     2, 11, 4,2,YOU_BEDROOM);
				updateInteractable(YOUR_BED,          4,  8, 2,3,YOU_BEDROOM);
				updateInteractable(MEDICINE_CABINET,  8,  6, 2,1,BATHROOM);
				updateInteractable(BATHROOM_SINK,     8,  7, 2,1,BATHROOM);
				updateInteractable(SHOWER,            8, 10, 2,3,BATHROOM);
				updateInteractable(TOILET,            7, 11, 1,2,BATHROOM);
				updateInteractable(ROOMMATE_BED,     11, 10, 2,3,RM_BEDROOM);
				updateInteractable(ROOMMATE_COMPUTER,13, 11, 2,2,RM_BEDROOM);
				updateInteractable(SPORTS_EQUIPMENT, 12,  6, 2,2,RM_BEDROOM);
				updateInteractable(LAW_BOOKS,        14,  8, 1,2,RM_BEDROOM);
				updateInteractable(DRESSER,          16,  6, 2,2,CLOSET);
				updateInteractable(CLOTHES,          17,  8, 1,4,CLOSET);
			}
			// ri is the room in which the player must stand to reach the roommate: RM_BEDROOM (2)
			// by default, or the room of the current activity.
			int ri = 2;
			if(roommate_interactable==KOMBUCHA)ri=BATHROOM;
			if(roommate_interactable==BATHROOM_SINK)ri=BATHROOM;
			if(roommate_interactable==FRIDGE)ri=KITCHEN;
			if(roommate_interactable==TV)ri=LIVINGROOM;
			// The roommate is a one-tile-wide column ending at its position, two tiles tall (three
			// in dave_mode); at (12,9) it covers (12,8) and (12,9).
			updateInteractable(ROOMMATE, (int)roommate_position.x,(int)roommate_position.y-(dave_mode?2:1),1,dave_mode?3:2, ri);
		}
		
		public override void setBackground ()
		{
			base.setBackground ();
			
			MusicHandler.stopAll(1f);
		}
		
		public override void setForeground ()
		{
			base.setForeground ();

			if(dave_mode){
				MusicHandler.play("SPAXRIS/What's The Deal With SPAXRIS.mp3",0.5f,true,true);
			}else{
				MusicHandler.play("SPAXRIS/Oh, Todd.mp3",0.5f,true,true);
			}
		}
		
		/// <summary>
		/// Stamps the rectangle into layer 2 and records the footprint's centre and room; for the
		/// TV at (3,1), sized 4 by 2, the centre is (3,1) + (3,1)/2 = (4.5,1.5).
		/// </summary>
		private void updateInteractable(int type, int left, int top, int width, int height, int room)
		{
			object_centers[type] = new Vect2f(left,top) + new Vect2f(width-1, height-1)/2f;
			for(int i=left; i<left+width; ++i){
				for(int t=top; t<top+height; ++t){
					rooms[i, t, 2] = type;
				}
			}
			interactable_room[type] = room;
		}
		
		/// <summary>
		/// Writes the room id into layer 1 over the rectangle; a later call overwrites an earlier
		/// one on shared tiles.
		/// </summary>
		private void addRoom(int room, int left, int top, int width, int height)
		{
			for(int i=left; i<left+width; ++i){
				for(int t=top; t<top+height; ++t){
					rooms[i, t, 1] = room;
				}
			}
		}
		
		/// <summary>
		/// Floods distance values outward from tile over four-way neighbours. Walls and object
		/// tiles start at 9999 and never spread, but roommate tiles count as open floor. The start
		/// tile gets 1, and each sweep gives every tile still at 100 one more than its lowest
		/// reached neighbour, repeating until a sweep changes nothing; tiles left at 100 are
		/// unreachable.
		/// </summary>
		private void buildPathBuffer(Vect2i tile)
		{
			for(int i=0; i<DRESSER; ++i) {
				for(int t=0; t<TOILET; ++t) {
					if(rooms[i,t,1] == NONE || rooms[i,t,2] != NONE){
						if(rooms[i,t,2] != ROOMMATE)
							path_buffer[i,t] = 9999;
						else
							path_buffer[i,t] = 100;
					}else{
						path_buffer[i,t] = 100;
					}
				}
			}
			// Setting it after the fill makes it the source even when the tile itself is blocked.
			path_buffer[tile.x,tile.y] = 1;
			
			// The reads at i±1 and t±1 rely on no edge tile holding 100, which holds while row 0,
			// column 0 and the last row and column stay outside every room.
			bool changed = false;
			do {
				changed = false;
				for(int i=0; i<DRESSER; ++i) {
					for(int t=0; t<TOILET; ++t) {
						if(path_buffer[i,t] == 100){
							int best = 100;
							if(path_buffer[i+1,t]<best) best = path_buffer[i+1,t];
							if(path_buffer[i-1,t]<best) best = path_buffer[i-1,t];
							if(path_buffer[i,t+1]<best) best = path_buffer[i,t+1];
							if(path_buffer[i,t-1]<best) best = path_buffer[i,t-1];
							// Only reached tiles are below 100; next to the start (1) a tile
							// becomes 2, its next neighbour 3, and so on, so every reached tile
							// has a neighbour exactly one lower.
							if(best<100){
								path_buffer[i,t] = best+1;
								changed = true;
							}
						}
					}
				}
			}while(changed);
		}
		
		/// <summary>
		/// Picks the tile to stand on when using an object: among tiles in the object's room, free
		/// of any object and four-way next to one of its tiles, it returns the one with the lowest
		/// path value, keeping the first in scan order on ties. If none qualifies it returns
		/// position itself.
		/// </summary>
		private Vector2 findClosestAdjacent(Vector2 position, int interactable)
		{
			Vector2 best_position = position;
			int best = 9999;
			// The flood starts at position, so lower values are closer to the walker; unreachable
			// candidates hold 100, which is still below the starting best of 9999.
			buildPathBuffer(new Vect2i((int)position.x,(int)position.y));
			for(int i=1; i<18; ++i) {
				for(int t=1; t<13; ++t) {
					if(rooms[i,t,1] != interactable_room[interactable])continue;
					if(rooms[i,t,1] == NONE || rooms[i,t,2] != NONE)continue;
					// The medicine cabinet uses a fixed rule instead of adjacency: tiles of its
					// room in row 8 or in columns 9 or 10 qualify.
					if(interactable==MEDICINE_CABINET){
						if(t!=8 && i!=9 && i!=10)
							continue;
					}else{
						if(rooms[i+1,t,2] != interactable &&
						   rooms[i-1,t,2] != interactable &&
						   rooms[i,t+1,2] != interactable &&
						   rooms[i,t-1,2] != interactable)
							continue;
					}
					if(path_buffer[i,t]<best){
						best = path_buffer[i,t];
						best_position = new Vector2(i,t);
					}
				}
			}
			return best_position;
		}
		
		/// <summary>
		/// Moves one tile along the flood: it scans the 3 by 3 block around position, diagonals
		/// included, and returns the first tile whose value is one less than the current one. At
		/// the destination (value 1) no tile has 0, so position is returned unchanged, as it also
		/// is when no neighbour fits.
		/// </summary>
		private Vector2 findStepTowards(Vector2 position, Vector2 destination)
		{
			// Flooding from the destination makes values count down toward it; a tile at 4 moves
			// to a neighbour at 3, then 2, then onto the destination at 1.
			buildPathBuffer(new Vect2i((int)destination.x,(int)destination.y));
			int best = path_buffer[(int)position.x,(int)position.y];
			
			for(int i=(int)position.x-1; i<=(int)position.x+1; ++i){
				for(int t=(int)position.y-1; t<=(int)position.y+1; ++t){
					if(path_buffer[i,t]==best-1){
						return new Vector2(i,t);
					}
				}
			}
			return position;
		}
		
		/// <summary>
		/// Writes which room the player and roommate are in as 0/1 flags and returns the trigger
		/// name for interactable. For the roommate it also sets the activity flags and returns the
		/// roommate trigger instead; ids with no case log a message and return an empty string.
		/// </summary>
		private string setDudeStates(int interactable, bool roommate)
		{
			string s = string.Empty;
			
			int layer = rooms[(int)you_position.x,(int)you_position.y,1];
			state["playerinbathroom"] = layer == BATHROOM?1:0;
			state["playerinlivingroom"] = layer == LIVINGROOM?1:0;
			// The bedroom flags mean RM_BEDROOM and the yourbedroom flags mean YOU_BEDROOM.
			state["playerinbedroom"] = layer == RM_BEDROOM?1:0;
			state["playerinyourbedroom"] = layer == YOU_BEDROOM?1:0;
			state["playerinkitchen"] = layer == KITCHEN?1:0;
			state["playerincloset"] = layer == CLOSET?1:0;

			layer = rooms[(int)roommate_position.x,(int)roommate_position.y,1];
			state["roommateinbathroom"] = layer == BATHROOM?1:0;
			state["roommateinlivingroom"] = layer == LIVINGROOM?1:0;
			state["roommateinbedroom"] = layer == RM_BEDROOM?1:0;
			state["roommateinyourbedroom"] = layer == YOU_BEDROOM?1:0;
			state["roommateinkitchen"] = layer == KITCHEN?1:0;
			state["roommateincloset"] = layer == CLOSET?1:0;
			
			switch(interactable){
			case TV: s = "tv"; break;
			case LAMP: s = "livingroomlamp"; break;
			case COUCH:s = "couch"; break;
			case FRIDGE: s = "fridge"; break;
			case KITCHEN_SINK: s = "sink"; break;
			case TABLE: s = "table"; break;
			case CABINETS: s = "cabinets"; break;
			case TRASH: s = "trash"; break;
			case YOUR_COMPUTER: s = "yourcomputer"; break;
			case YOUR_BED: s = "yourbed"; break;
			case MEDICINE_CABINET: s = "medicinecabinet"; break;
			case BATHROOM_SINK: s = "bathroomsink"; break;
			case SHOWER: s = "shower"; break;
			case TOILET: s = "toilet";break;
			case ROOMMATE_BED: s = "roommatebed"; break;
			case SPORTS_EQUIPMENT: s = "sports"; break;
			case LAW_BOOKS: s = "desk"; break;
			// The same object id gives a different trigger in each mode.
			case ROOMMATE_COMPUTER: s = dave_mode?"davecomputer":"computerdeskhalf"; break;
			case DRESSER: s = "porn";break;
			case CLOTHES: s = "clothes";break;
			case KOMBUCHA: s = "brewingkit"; break;
			case GUITAR: s = "guitar"; break;
			case SPACE_ARMOR: s = "armor"; break;
			case SPACE_GUNS: s = "spaceguns"; break;
			default: Debug.Log("Unknown interactable: "+interactable); break;
			}
			// Exactly one activity flag is 1 when the activity is one of these eight; otherwise
			// all are 0.
			if(roommate){
				state["roommatebrewing"] = interactable == KOMBUCHA?1:0;
				state["roommatestudying"] = interactable == LAW_BOOKS?1:0;
				state["roommateplayingguitar"] = interactable == GUITAR?1:0;
				state["roommateplayinggames"] = interactable == ROOMMATE_COMPUTER?1:0;
				state["roommatebrushingteeth"] = interactable == BATHROOM_SINK?1:0;
				state["roommateeatingfood"] = interactable == FRIDGE?1:0;
				state["roommatewatchingtv"] = interactable == TV?1:0;
				state["roommatesleeping"] = interactable == ROOMMATE_BED?1:0;
				
				switch(interactable){
					case KOMBUCHA: s = "roommateKombucha"; break;
					case LAW_BOOKS: s = "roommateStudying"; break;
					case GUITAR: s = "roommatePlayingGuitar"; break;
					case ROOMMATE_COMPUTER: s = "roommatePlayingGames"; break;
					case BATHROOM_SINK: s = "roommateBrushingTeeth"; break;
					case FRIDGE: s = "roommateEatingFood"; break;
					case TV: s = "roommateWatchingTV"; break;
					case ROOMMATE_BED: s = "roommateInBedroom"; break;
					default: Tools.trace("Unknown interactable: "+interactable); break;
				}
			}
			return s;
		}
		
		/// <summary>
		/// Refreshes the state flags first, so requirements test current positions and activity,
		/// then fires by trigger name.
		/// </summary>
		private void fireEvent(int interactable, bool roommate=false)
		{
			string trigger = setDudeStates(interactable,roommate);
			fireEvent(trigger,roommate);
		}
		/// <summary>
		/// Collects every event with this trigger and side that is not a finished one-shot and
		/// whose requirements all pass. A roommate trigger runs one random match at once; a player
		/// trigger opens a choice dialog whose callbacks run the chosen event and pass the turn.
		/// </summary>
		public void fireEvent(string trigger, bool roommate=false)
		{
			List<Event> options = new List<Event>();
			
			foreach(Event e in events){
				if(trigger != e.trigger_object || e.roommate != roommate)
					continue;
				
				if(!e.repeatable && e.done)continue;
				
				bool ok = true;
				// Every requirement is tested, even after one fails.
				foreach(EventRequirement r in e.requirements){
					if(!r.test())ok=false;
				}
				if(ok)options.Add(e);
			}
			
			// Roommate branch: with no match nothing is shown.
			if(roommate){
				if(options.Count==0)return;
				int which = Random.Range(0,options.Count);
				// Annoyance is sampled before the outcomes run so a rise can be answered with
				// delayed glitch, voice and laugh sounds; Random.Range with ints excludes its
				// upper bound, so the Todd Pissed clip number is 1 to 4.
				int before = state["annoyance"];
				options[which].runOutcomes();
				options[which].done = true;
				if(state["annoyance"] > before){
					
					fuse_controller.addFuse(0.6f,delegate(Fuse me) {
						pissGlitch(1f);
						if(dave_mode){
							instance.sounds.play("Dave Pissed "+Random.Range(1,3),0.5f);
						}else{
							instance.sounds.play("Todd Pissed 0"+Random.Range(1,5),0.5f);
						}
					});
					fuse_controller.addFuse(1.2f,delegate(Fuse me) {
						instance.sounds.play("Long Laugh "+Random.Range(1,4),0.5f);
					});
				}
				ui_controller.openDialog(options[which].event_text);
				return;
			}
			if(options.Count==0){
				ui_controller.openDialog("You have nothing to do here right now.");
				return;
			}
			// One slot for each matching event, plus a final Nothing entry with no callback.
			Pair<string,UIController.UICallback>[] o = new Pair<string,UIController.UICallback>[options.Count+1];
			
			int q = 0;
			foreach(Event e in options) {
				// The callback's option argument indexes options, which lines up with o because
				// both follow the same foreach order.
				o[q++] = new Pair<string,UIController.UICallback>(e.choice_text,delegate(int option) {
					int before = state["annoyance"];
					options[option].runOutcomes();
					options[option].done = true;
					bool presented = false;
					// The LCD and LCD2 specials push another state; the event text and the turn
					// hand-off then wait for fuses, which fuse_controller fires from tick.
					if(options[option].event_special == "LCD"){
						conductor.pushTransition("Souls.Souls",false);
						presented = true;
					}else if(options[option].event_special == "LCD2"){
						conductor.pushTransition("LCD.LCD",false);
						presented = true;
					}
					if(!presented){
						ui_controller.openDialog(options[option].event_text);
						move_state = ROOMMATE_MOVE;
					}else{
						fuse_controller.addFuse(0f,delegate(Fuse me) {
							// A child_return_value of -1 from the LCD2 state moves the player to
							// (7,10) in the bathroom and swaps in the flushed-game text below.
							if(options[option].event_special == "LCD2" && child_return_value==-1){
								you_position = new Vector2(7f,10f);
							}
						});
						fuse_controller.addFuse(0.5f,delegate(Fuse me) {
							move_state = ROOMMATE_MOVE;
							string text = options[option].event_text;
							
							if(options[option].event_special == "LCD2" && child_return_value==-1){
								text = "You drop the game in the toilet. Before you can fish it out, it flushes down into the depths.\n\nWait, since when were you in the bathroom?";
								state["flushedGame"] = 1;
								sounds.play("splash");
							}
							ui_controller.openDialog(text);
						});
					}
					// A rise in annoyance queues a glitch and a voice line, while the short laugh
					// at 1.2 seconds follows every choice.
					if(state["annoyance"] > before){
						fuse_controller.addFuse(0.6f,delegate(Fuse me) {
							pissGlitch(0.5f);
							if(dave_mode){
								instance.sounds.play("Dave "+Random.Range(1,3));
							}else{
								instance.sounds.play("Todd 0"+Random.Range(1,6),0.5f);
							}
						});
					}
					fuse_controller.addFuse(1.2f,delegate(Fuse me) {
						instance.sounds.play("Short Laugh "+Random.Range(1,4),0.5f);
					});
					Conductor.tips.addTip("Keeping a pet pill bug requires a very moist habitat with limited light. They can live for about two to three years.", 5.0f, false, "neutral");
					// Each chosen action moves the clock on one quarter-hour.
					clock_time++;
				});
			}
			o[q] = new Pair<string,UIController.UICallback>("Nothing",null);
			ui_controller.openDialog("What do you want to do here?",o);
		}
		
		/// <summary>
		/// Only dave_mode shows the glitch; amt is scaled by 60 into ticks of noise, so 1 adds 60
		/// and 0.5 adds 30.
		/// </summary>
		private void pissGlitch(float amt){
			if(!dave_mode)return;
			noise_for+=Mathf.FloorToInt(amt*60f);
		}
		
		/// <summary>
		/// Turns each JSON reaction into a one-shot roommate Event and skips entries without event
		/// text. prereqs and the combined outcome string are lowercased and split on commas, and
		/// each piece goes to EventRequirement or EventOutcome.
		/// </summary>
		private void loadReactions(string json_reactions)
		{
			ArrayList loaded = (ArrayList)MiniJSON.jsonDecode(json_reactions);
			
			foreach(Hashtable extracted in loaded){
				Event e = ScriptableObject.CreateInstance<Event>();
				e.roommate = true;
				e.trigger_object = (string)extracted["triggerobject"];
				e.event_text = (string)extracted["eventtext"];
				if(extracted.ContainsKey("eventspecial")){
					e.event_special = (string)extracted["eventspecial"];
				}
				e.repeatable = false;
				e.done = false;
				if(string.IsNullOrEmpty(e.event_text))
					continue;
				
				e.requirements = new List<EventRequirement>();
				
				if(extracted.ContainsKey("prereqs")){
					string[] reqs = ((string)extracted["prereqs"]).ToLower().Split(',');
					
					foreach(string r in reqs){
						e.requirements.Add(EventRequirement.newFromString(r));
					}
				}
				
				string changes = string.Empty;
				if(extracted.ContainsKey("variablechanges")){
					changes = (string)extracted["variablechanges"];
				}
				float annoyance = 0;
				if(extracted.ContainsKey("annoyancechanges")){
					annoyance = (float)extracted["annoyancechanges"];
				}
				e.outcomes = new List<EventOutcome>();
				// Annoyance always ends the list with an explicit sign: changes x+1 with annoyance
				// 5 give x+1,annoyance+5, and -3 gives annoyance-3; with no changes the leading
				// empty piece is skipped.
				string reacs = changes+",annoyance";
				reacs += annoyance<0?string.Empty:"+";
				reacs += annoyance.ToString();
				
				foreach(string r in reacs.ToLower().Split(',')){
					if(string.IsNullOrEmpty(r))continue;
					e.outcomes.Add(EventOutcome.newFromString(r));
				}
				
				events.Add (e);
			}
		}
		
		/// <summary>
		/// Parses player events the same way as loadReactions, adding choicetext; repeatable is set
		/// only when its key is present.
		/// </summary>
		private void loadEvents(string json_events)
		{
			ArrayList loaded = (ArrayList)MiniJSON.jsonDecode(json_events);
			
			foreach(Hashtable extracted in loaded){
				Event e = ScriptableObject.CreateInstance<Event>();
				e.trigger_object = (string)extracted["triggerobject"];
				e.choice_text = (string)extracted["choicetext"];
				e.event_text = (string)extracted["eventtext"];
				if(extracted.ContainsKey("eventspecial")){
					e.event_special = (string)extracted["eventspecial"];
				}
				if(extracted.ContainsKey("repeatable")){
					e.repeatable = (bool)extracted["repeatable"];
				}
				e.done = false;
				if(string.IsNullOrEmpty(e.event_text))
					continue;
				
				e.requirements = new List<EventRequirement>();
				
				if(extracted.ContainsKey("prereqs")){
					string[] reqs = ((string)extracted["prereqs"]).ToLower().Split(',');
					
					foreach(string r in reqs){
						e.requirements.Add(EventRequirement.newFromString(r));
					}
				}
				
				string changes = string.Empty;
				if(extracted.ContainsKey("variablechanges")){
					changes = (string)extracted["variablechanges"];
				}
				float annoyance = 0;
				if(extracted.ContainsKey("annoyancechanges")){
					annoyance = (float)extracted["annoyancechanges"];
				}
				e.outcomes = new List<EventOutcome>();
				string outs = changes+",annoyance";
				outs += annoyance<0?string.Empty:"+";
				outs += annoyance.ToString();
				
				foreach(string r in outs.ToLower().Split(',')){
					if(string.IsNullOrEmpty(r))continue;
					e.outcomes.Add(EventOutcome.newFromString(r));
				}

				events.Add (e);
			}
		}

		/// <summary>
		/// Redraws the right-hand panel of the UI text grid each tick: frame, title, clock,
		/// roommate activity, annoyance and suspicion bars, and inventory.
		/// </summary>
		private void updateHUD(){
			GridRenderer fb = ui_controller.ui_renderer;
			
			int left = 56;
			int right = 79;
			int top = 0;
			int bottom = 44;
			
			// Frame over columns 56-79 and rows 0-44: each corner gets its own character code,
			// vertical edges 179, horizontal edges 196, and the inside is blank (32).
			for(int x=left; x<=right; ++x) {
				for(int y=top; y<=bottom; ++y) {
					int ch = 32;
					if(x==left && y==top)ch = 218;
					if(x==left||x==right){
						if(y>top && y <bottom)ch = 179;
					}
					if(x==left && y==bottom)ch = 192;
					if(x>left && x <right){
						if(y==top || y == bottom)ch = 196;
					}
					if(x==right && y==top)ch = 191;
					if(x==right && y == bottom)ch = 217;
					fb.framebuffer[x,y,0] = ch;
					fb.framebuffer[x,y,1] = 14;
					fb.framebuffer[x,y,2] = 1;
				}
			}

			int info_left = 59;
			int info_top = 3;
			
			ui_controller.drawText(info_left, 3,"Super",7,1);
			ui_controller.drawText(info_left, 4,"Passive",7,1);
			ui_controller.drawText(info_left, 5,"Aggressive",7,1);
			ui_controller.drawText(info_left, 6,"Xenomorph",7,1);
			ui_controller.drawText(info_left, 7,"Roommate",7,1);
			ui_controller.drawText(info_left, 8,"Irritation",7,1);
			ui_controller.drawText(info_left, 9,"Simulator",7,1);
			
			
			// Recolours the first column of the title lines, the first letter of each of the seven
			// words.
			for(int i=info_top; i<=9; ++i){
				fb.framebuffer[info_left,i,1] = 15;
			}
			
			// clock_time counts quarter-hours: 50 gives 50/4 = 12 with 50%4 = 2, shown as 12:30
			// PM; hours above 12 drop 12, so 80 shows 8:00 PM.
			int time = clock_time / 4;
			string ampm = " AM";
			if(time > 11) ampm = " PM";
			if(time > 12) time -= 12;
			string minutes = ":00";
			if(clock_time %4 > 0) minutes = ":"+15*(clock_time %4);
			
			ui_controller.drawText(info_left, 11,"Time: "+time+minutes+ampm,7,1);
			
			string activity = string.Empty;
			switch(roommate_interactable){
				case ROOMMATE_BED: activity = "Napping"; break;
				case LAW_BOOKS: activity = "Studying"; break;
				case GUITAR: activity = "Guitar"; break;
				case BATHROOM_SINK: activity = "Bathroom"; break;
				case KOMBUCHA: activity = "Kombucha"; break;
				case FRIDGE: activity = "Eating"; break;
				case ROOMMATE_COMPUTER: activity = "Games"; break;
				case TV: activity = "TV"; break;
			}

			if(dave_mode){
				ui_controller.drawText(info_left, 14,"Dave's activity:\n  "+activity,7,1);
				ui_controller.drawText(info_left, 16,"Dave's annoyance:\n "+state["annoyance"]+"%",7,1);
				ui_controller.drawText(info_left, 19,"Dave's suspicion:\n "+state["suspicion"]+"%",7,1);
			}else{
				ui_controller.drawText(info_left, 14,"Todd's activity:\n  "+activity,7,1);
				ui_controller.drawText(info_left, 16,"Todd's annoyance:\n "+state["annoyance"]+"%",7,1);
				ui_controller.drawText(info_left, 19,"Todd's suspicion:\n "+state["suspicion"]+"%",7,1);
			}
			// 16-cell bars on rows 17 and 20: cell k is filled when the value exceeds k*6.25, so
			// 50 fills cells 0-7 and 0 fills none; filled cells swap the two colours.
			for(int i=info_left; i<info_left+16; ++i){
				bool bad = state["annoyance"] > ((i-info_left))/16f*100f;
				ui_controller.ui_renderer.framebuffer[i,17,1] = bad?8:7;
				ui_controller.ui_renderer.framebuffer[i,17,2] = bad?7:8;
				bad = state["suspicion"] > ((i-info_left))/16f*100f;
				ui_controller.ui_renderer.framebuffer[i,20,1] = bad?8:7;
				ui_controller.ui_renderer.framebuffer[i,20,2] = bad?7:8;
			}
			
			// Items are listed by their took flags in state; the last line is always shown.
			string inventory = "Your Inventory:";
			
			if(dave_mode){
				if(state["tookdolls"] > 0)inventory+="\n  Creepy dolls";
				if(state["tookketchup"] > 0)inventory+="\n  Ketchup";
				if(state["tookspacegun"] > 0)inventory+="\n  Spacegun";
			}else{

				if(state["tookeggs"] > 0)inventory+="\n  Gross eggs";
				if(state["tookketchup"] > 0)inventory+="\n  Ketchup";
				if(state["tookclothes"] > 0)inventory+="\n  Shirts";
				if(state["tooktext"] > 0)inventory+="\n  Law books";
				if(state["tooksports"] > 0)inventory+="\n  Rollerblades";
			}
			inventory+="\n  Self-loathing";
			ui_controller.drawText(info_left, 22,inventory,7,1);
			
			fb.rebuildFramebufferMesh();
		}
		
		/// <summary>
		/// Suspicion takes priority over annoyance, and both over the time-out at clock_time 80; in
		/// normal mode endings 1 and 2 become 4 when eggending is set. With a non-zero ending it
		/// shows the text, adds an AwardItem and sets the return value to 1, and tick pops the
		/// state after the dialog closes.
		/// </summary>
		private void checkWinState(){
			if(state["suspicion"] >= 100){
				ending = 1;
			}else if(state["annoyance"] >= 100){
				ending = 2;
			}else if(clock_time >= 80){
				ending = 3;
			}
			if(!dave_mode){
				if(ending == 1 || ending == 2){
					if(state["eggending"] != 0){
						ending = 4;
					}
				}
			}
			if(ending != NONE){
				ui_controller.openDialog(endings[ending]);


				AwardItem ai = null;
				if(dave_mode){
					ai = new AwardItem(Conductor.sp,157,1);
				}else{
					// This is the flag that canLeave checks.
					PermaState.found_demons = true;
					ai = new AwardItem(Conductor.sp,5);
				}

				ai.scale = 1f;
				Conductor.eg.addEntity(ai);
				
				ai.offscreen = new Vect2f(400,-1000);
				ai.onscreen = new Vect2f(400,-200);


				conductor.setReturnValue(1);
			}
		}
		
		/// <summary>
		/// Updates fuses, entities, sounds and both grids, then handles input and advances the turn
		/// state machine, and last draws the hover label and clamps annoyance and suspicion.
		/// </summary>
		public override void tick ()
		{
			fuse_controller.tick();
			entity_group.tick();
			entity_group.draw();
			sounds.tick();
			updateHUD();
			
			house_renderer.rebuildFramebufferMesh();

			// Holds the noise effect at 0.6 while noise_for counts down, and on the tick it
			// reaches 0 restores 0.25 and disables it.
			if(noise_for>0){
				Conductor.digitalnoise.enabled = true;
				Conductor.digitalnoise.threshold = 0.6f;
				noise_for--;
				if(noise_for==0){
					Conductor.digitalnoise.threshold = 0.25f;
					Conductor.digitalnoise.enabled = false;
				}
			}
			// An open dialog takes all input; ignore_mouse then blocks map input until mouse
			// button 0 is released, so the press that closes a dialog does not also pick a tile.
			if(ui_controller!=null && ui_controller.active){
				ignore_mouse = true;
				ui_controller.update();
			}
			if(ignore_mouse){
				if(!InputHandler.mouse_down[0])
					ignore_mouse = false;
				return;
			}
			
			// A pending ending leaves the state only once its dialog is closed.
			if(ending != NONE){
				conductor.popTransition();
				return;
			}
			time++;

			Vect2i temp = Vect2i.zero;
			Vect2f mouse_hudSpace = GridRenderer.screenPosToFramebufferPos(InputHandler.mouse);
			// Maps the mouse to 50-pixel tiles with y flipped against 720, so (100,320) gives ux 3
			// and uy 8; outside the grid the tile falls back to (0,0).
			int ux = (int)(mouse_hudSpace.x/50f+1f);
			int uy = (int)((720f-mouse_hudSpace.y)/50f);
			if(ux>=0 && ux<DRESSER){
				if(uy>=0 && uy<TOILET){
					temp = new Vect2i(ux,uy);
				}
			}

			// The selection follows the mouse only when the mouse changes tile, so a pad selection
			// stays put under a still mouse.
			if(temp != mouse_tile){
				mouse_tile = temp;
				selected_tile = mouse_tile;
			}
			Vect2i pad_tile = Tools.keyRepeat<Vect2i>("SPAXRIS pad repeat",Vect2i.zero, 20,5,InputHandler.active_pad.four_way);
			// Pad steps skip the rest of a multi-tile object and bare wall tiles, and a step
			// outside x 0-17 or y 0-12 restores the previous selection; from the TV at (3,1),
			// pressing right passes (4,1)-(6,1) and stops on the lamp at (7,1).
			if(pad_tile != Vect2i.zero && move_state == YOU_MOVE){
				Vect2i old_val = selected_tile;
				int old_sel = you_interactable;
				bool out_of_bounds = false;
				do{
					do{
						selected_tile += pad_tile;
						if(selected_tile.x < 0 || selected_tile.x >= 18 || selected_tile.y < 0 || selected_tile.y >= 13){
							selected_tile = old_val;
							you_interactable = old_sel;
							out_of_bounds = true;
							break;
						}
						you_interactable = rooms[selected_tile.x, selected_tile.y, 2];
					}while(you_interactable != NONE && old_sel == you_interactable);
				}while(!out_of_bounds && rooms[selected_tile.x, selected_tile.y, 1] == NONE && rooms[selected_tile.x, selected_tile.y, 2] == NONE);
			}
			switch(move_state){
			// The first click or pad press slides the title away and opens the intro.
			case TITLE:
				if(InputHandler.mouse_down[0] || InputHandler.active_pad.any_down){
					sounds.play("whoosh",0.7f);
					title.velocity = -30;
					ui_controller.openDialog((string)misc_text["intro"]);
					ignore_mouse = true;
					move_state=YOU_MOVE;
				}
				break;
			case YOU_MOVE:
				// The win check runs at the start of each side's turn.
				checkWinState();
				int room = NONE;
				if(selected_tile.x >= 0 && selected_tile.x < DRESSER && selected_tile.y >= 0 && selected_tile.y < TOILET){
					room = rooms[selected_tile.x,selected_tile.y,1];
					you_interactable = rooms[selected_tile.x,selected_tile.y,2];
				}
				// Floor tiles and object tiles can be clicked; bare wall tiles cannot.
				if(room != NONE || you_interactable != NONE){
					if(InputHandler.mouse_down[0] || InputHandler.active_pad.a_down){
						ignore_mouse = true;
						you_destination = new Vector2(selected_tile.x,selected_tile.y);
						if(you_interactable != NONE){
							// While the roommate plays guitar, clicking the guitar walks to the
							// roommate instead, yet the guitar event still fires on arrival.
							if(roommate_interactable == GUITAR && you_interactable == GUITAR){
								you_destination = findClosestAdjacent(you_position,ROOMMATE);
							}else{
								you_destination = findClosestAdjacent(you_position,you_interactable);
							}
						}
						// Walking starts at 15 ticks per step; a click during the walk drops it to
						// 3.
						movement_speed = 15;
						next_step = movement_speed;
						move_state = YOU_ACTING;
					}
				}
				break;
			case YOU_ACTING:
				if(InputHandler.mouse_down[0] || InputHandler.active_pad.a_down){
					movement_speed = 3;
					if(next_step > 3)
						next_step = movement_speed;
				}
				if((--next_step) < NONE){
					next_step = movement_speed;
					you_position = findStepTowards(you_position,you_destination);
					sounds.play("step "+Random.Range(NONE,4),0.4f,InputHandler.rand(0.8f,1.2f));
					if(you_position == you_destination){
						// Reaching the roommate fires the event for whatever the roommate is
						// doing.
						if(you_interactable == ROOMMATE){
							you_interactable = roommate_interactable;
						}
						if(you_interactable != NONE){
							fireEvent(you_interactable);
						}
						you_interactable = NONE;
						// The turn stays with the player here; only a chosen option's callback
						// hands it to the roommate.
						move_state = YOU_MOVE;
						next_step = movement_speed;
					}
				}
				break;
			case ROOMMATE_MOVE:
				checkWinState();
				// Waits out next_step before the roommate decides.
				if((--next_step)>NONE)break;
				
				int old_roomie_int = roommate_interactable;
				// Draws activities until one differs from the current one; the range excludes its
				// upper bound, so normal mode picks 0-5 and dave_mode 0-6, adding the guitar.
				do{
					switch(Random.Range(NONE,dave_mode?7:6)){
					case NONE: 
						roommate_interactable = ROOMMATE_BED; 
						if(dave_mode){
							roommate_destination = new Vector2(3f,10f);
						}else{
							roommate_destination = new Vector2(12f,9f);
						}
						break;
					case 1: 
						if(dave_mode){
							roommate_interactable = KOMBUCHA; 
							roommate_destination = new Vector2(8f,9f);
						}else{
							roommate_interactable = LAW_BOOKS;
							roommate_destination = new Vector2(13f,8f);
						}
						break;
					case 2: 
						roommate_interactable = BATHROOM_SINK;
						roommate_destination = new Vector2(8f,9f);
						break;
					case 3: 
						roommate_interactable = FRIDGE;
						roommate_destination = new Vector2(9f,3f);
						break;
					case 4: 
						roommate_interactable = ROOMMATE_COMPUTER; 
						if(dave_mode){
							roommate_destination = new Vector2(2f,10f);
						}else{
							roommate_destination = new Vector2(14f,10f);
						}
						break;
					case 5: 
						roommate_interactable = TV; 
						roommate_destination = new Vector2(5f,3f);
						break;
					case 6: 
						roommate_interactable = GUITAR; 
						roommate_destination = new Vector2(4f,9f);
						break;
					}
				}while(roommate_interactable == old_roomie_int);
				next_step = movement_speed = 15;
				move_state = ROOMMATE_ACTING;
				// In dave_mode the roommate jumps straight to the destination, so a move adds 15
				// ticks of noise and a teleport sound.
				if(dave_mode && roommate_destination!=roommate_position){
					noise_for+=15;
					sounds.play("Dave Teleport "+Random.Range(1,5),1f);
					movement_speed = 40;
				}
				break;
				
			case ROOMMATE_ACTING:
				if(InputHandler.mouse_down[0] || InputHandler.active_pad.a_down){
					movement_speed = 3;
					if(next_step > 3)
						next_step = movement_speed;
				}
				if((--next_step) < NONE){
					next_step = movement_speed;
					Vector2 old_position = roommate_position;
					if(dave_mode){
						roommate_position = roommate_destination;
					}else{
						roommate_position = findStepTowards(roommate_position,roommate_destination);
					}
					// Entering RM_BEDROOM while the player is in it raises suspicion in normal
					// mode by 10 times the count: 10, then 20, then 30.
					if(rooms[(int)old_position.x,(int)old_position.y,1] != RM_BEDROOM && rooms[(int)roommate_position.x,(int)roommate_position.y,1] == RM_BEDROOM
						&& rooms[(int)you_position.x,(int)you_position.y,1] == RM_BEDROOM){
						if((++roommate_seen_in_room) < 2){
							ui_controller.openDialog((string)misc_text["in_room1"]);
						}else{
							ui_controller.openDialog((string)misc_text["in_room2"]);
						}
						if(!dave_mode){
							state["suspicion"] += roommate_seen_in_room*10;
						}
					}

					// Leaving it while the player is inside (normal mode only) adds 5 times its
					// own count: 5, then 10, then 15.
					if(rooms[(int)old_position.x,(int)old_position.y,1] == RM_BEDROOM && rooms[(int)roommate_position.x,(int)roommate_position.y,1] != RM_BEDROOM
						&& rooms[(int)you_position.x,(int)you_position.y,1] == RM_BEDROOM && !dave_mode){
						if((++roommate_seen_leaving_room) < 2){
							ui_controller.openDialog((string)misc_text["leaving_room1"]);
						}else{
							ui_controller.openDialog((string)misc_text["leaving_room2"]);
						}

						state["suspicion"] += roommate_seen_leaving_room*5;
					}
					if(!dave_mode){
						sounds.play("step "+Random.Range(NONE,4),0.4f,InputHandler.rand(0.8f,1.2f));
					}
					// Arrival restamps the roommate's footprint, fires its reaction, hands the
					// turn back and moves the clock on a quarter-hour.
					if(roommate_position == roommate_destination){
						updateInteractables();
						if(roommate_interactable != NONE){
							fireEvent(roommate_interactable,true);
						}
						move_state = YOU_MOVE;
						clock_time ++;
					}
				}
				break;
			}
			
			// Clears the map area of the UI grid and, if an object is targeted, boxes its name
			// centred over the object.
			if(!ui_controller.active){
				ui_controller.ui_renderer.clearRect(0, 0, 56, 45, 0, 16);

				if(you_interactable != NONE){
					Vect2f pos = object_centers[you_interactable];
					Vect2f screen_space = house_renderer.positionAtTile(pos);
					Vect2i centerer = ui_controller.ui_renderer.tileAtPosition(screen_space);
					string name = object_names[you_interactable];
					// Centres the name by shifting left half its length, then clamps so the box
					// stays within columns 0-54 and rows 0-41; Television (10 letters) centred at
					// x 30 starts at 25.
					Vect2i text_pos = centerer+new Vect2i(-name.Length/2,NONE);
					if(text_pos.x < 2) text_pos.x = 2;
					if(text_pos.x+name.Length+2 > 55) text_pos.x = 55-name.Length-2;
					if(text_pos.y < 2) text_pos.y = 2;
					if(text_pos.y > 39) text_pos.y = 39;
					
					ui_controller.drawRect(text_pos.x-2,text_pos.y-2,text_pos.x+name.Length+1,text_pos.y+2);
					ui_controller.drawText(text_pos.x, text_pos.y, name, NONE, 15);
				}
			}
			// Clamping comes after every change in the tick, so the >= 100 tests in checkWinState
			// never see more than 100.
			if(state["annoyance"]>100)state["annoyance"] = 100;
			if(state["suspicion"]>100)state["suspicion"] = 100;
		}
	}
}
