/*
 * Groups several entity types, each driven by touchedBy when something bumps it and by tick each
 * update. There is a light switch, room-flag markers, a gem-eating well that replies with
 * fortunes, linked-segment centipedes, bricks that move together when pushed, pathfinding police,
 * and the Enemy base class with a turn-based variant. Short counters such as press_timeout, wait
 * and push_timeout pace repeated touches and delayed effects. Throughout,
 * PermaState.used_second_door selects the "IRL" variant of each sound name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TXTWorld
{
	public class LightSwitch : TXTEntity
	{
		int press_timeout = 0;

		public LightSwitch(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{

		}

		/// <summary>
		/// press_timeout is counted down here, so one flip locks the switch for 5 ticks.
		/// </summary>
		public override void tick()
		{
			base.tick();
			if (press_timeout > 0)
			{
				press_timeout--;
			}
		}

		public override void touchedBy(TXTEntity e)
		{
			if (e is Player && press_timeout == 0)
			{
				press_timeout = 5;
				room.txt.setMessage("You flip the light switch.");
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("tock IRL");
				}
				else
				{
					room.txt.sounds.play("shrubdie");
				}
				room.dark = !room.dark;
				if (room.dark)
				{
					// The switch colour reflects the new state: 9 while dark and 1 while lit.
					this.fgc = 9;
				}
				else
				{
					this.fgc = 1;
				}
				(e as Player).eat_bump = true;
			}
		}
	}

	/// <summary>
	/// Exists only while the room loads. Its foreground colour picks one room flag to turn on, and
	/// the entity marks itself for removal right away. Colours 6, 7, 9 and 13, and any above 15,
	/// set nothing.
	/// </summary>
	public class RoomAttribute : TXTEntity
	{
		public RoomAttribute(Vect2i location, Room room, int chr, int fgc, int bgc)
		{
			chr = 0;
			this.remove = true;
			if (fgc == 1)
			{
				room.warren_robinett = true;
			}
			if (fgc == 2)
			{
				room.gravity = true;
			}
			if (fgc == 3)
			{
				room.turn_based = true;
			}
			if (fgc == 4)
			{
				room.poop_bucket = true;
			}
			if (fgc == 5)
			{
				room.blimp = true;
			}
			if (fgc == 8)
			{
				room.dark = true;
			}
			if (fgc == 10)
			{
				room.gauntlet_snake = true;
			}
			if (fgc == 11)
			{
				room.gauntlet_bombs = true;
			}
			if (fgc == 12)
			{
				room.gauntlet_stealth = true;
			}
			if (fgc == 14)
			{
				room.gauntlet_icy = true;
			}
			if (fgc == 15)
			{
				room.gauntlet_autosword = true;
			}
		}
	}

	public class Well : TXTEntity
	{
		/// <summary>
		/// fortunes holds the sayings for this instance. The three static fields are shared by
		/// every Well, so the countdown, scan centre and jackpot count follow the last one built.
		/// </summary>
		public List<string> fortunes;
		/// <summary>
		/// wait is set to 336 after a throw and counts down in tick. The fortune appears when it
		/// reaches 168, and new throws are refused until it reaches 0.
		/// </summary>
		public static int wait = 0;
		public static Vect2i well_position;
		public static int jackpot_at;

		public Well(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{
			List<string> ptr = new List<string>();
			ptr.Add("Slipgates may become unstable and collapse if pierced.");
			ptr.Add("Antimatter is overkill for making toast.");
			ptr.Add("Hoarse after the performance? Try hot tea and honey.");
			ptr.Add("Warm up by singing a scale or a solfege.");
			ptr.Add("For max power, sing from the diaphragm, not the chest.");
			ptr.Add("Promote many pawns to deploy many queens.");
			ptr.Add("A shield will not block a dragon's magical flame.");
			ptr.Add("A dragon's most vulnerable time is dinner time.");
			ptr.Add("A fish is only named at the instant of its demise.");
			ptr.Add("Autocorrect Skates have no effect on venial sins.");
			ptr.Add("Gate patterns modulate the amplitude of a held note.");
			ptr.Add("Todd's toothpaste is extremely corrosive.");
			ptr.Add("Phil is capable of more than you realize.");
			ptr.Add("You can't take off skates while holding a bridge.");
			ptr.Add("If Dave confronts you about his dolls, deny everything.");
			ptr.Add("There are many ways to lift a bridge.");
			ptr.Add("Sword-jumping is a 'key' technique.");
			ptr.Add("Before looting that chest, observe the chain.");
			ptr.Add("They say that a razor can shave in any direction.");
			ptr.Add("Candles produce more than just light.");
			ptr.Add("Snakes need to be steered well in advance.");
			ptr.Add("Not all that glitters is gold. Yellow things, though...");
			ptr.Add("The Orange Man looks hauntingly familiar...");
			ptr.Add("Explosions are a risk that a fish takes.");
			ptr.Add("A stained glass window is truly a treasure.");
			ptr.Add("Keep track of invisible eggs with a dry erase marker.");
			ptr.Add("Watch the skeleton's feet.");
			ptr.Add("Frogs have no idea what other animals like to eat.");
			ptr.Add("Fertilize tips for directed growth.");
			ptr.Add("If orbs cost too much, you can demolish an old one.");
			ptr.Add("Don't build all your houses in one place.");
			ptr.Add("Plants can shade their own lower leaves.");
			ptr.Add("Underground plants let you build rest stops.");
			ptr.Add("Double jumping is physically impossible.");
			ptr.Add("If you lived in Jixandlia, you'd be home now.");
			ptr.Add("A crystal plate mail will not rust.");
			ptr.Add("A dragon is just a snake that ate a scroll of fire.");
			ptr.Add("Shopkeepers can't tell identical twins apart.");
			ptr.Add("Using a morning star in the evening has no effect.");
			ptr.Add("There are no centipedes in the UNIX version.");
			ptr.Add("To a full belly, all food is bad.");
			ptr.Add("Acid blobs should be attacked bare-handed.");
			ptr.Add("When dealing with crocodiles, respect is 'key.'");
			ptr.Add("TXT World reps will never ask for your password.");
			ptr.Add("Linda keeps the key to the gun-safe on her belt.");
			ptr.Add("Robots can digest anything.");
			ptr.Add("Try shooting explosives for extra range.");
			ptr.Add("Boomerangs won't leave the color they're thrown from.");
			ptr.Add("You think TXT World is cool? Just wait for PDF World!");
			ptr.Add("Mahogany is the least-porous cultivar of tomato.");
			ptr.Add("It's said Ragnasaurth's bones hold a terrible secret.");
			ptr.Add("Crystal lizards don't respawn, so act fast!");
			ptr.Add("Reveal invisible enemies by casting Spectral Sight.");
			ptr.Add("Being polite to your party will get you invited back!");
			ptr.Add("Jamestown was founded on May 14th, 1607.");
			ptr.Add("An elephant's trunk contains over 40,000 muscles.");
			ptr.Add("There are 336 dimples on a regulation golf ball.");
			ptr.Add("Long notes are worth more the longer you hold them.");
			ptr.Add("Stuck on a song? Try getting 5 stars on an easier one.");
			ptr.Add("Check out the Company Store for new outfits and styles.");
			ptr.Add("Remember to take proper care of your teeth!");
			ptr.Add("Cars that are on fire are about to explode.");
			ptr.Add("Trick continuously to rack up a massive combo!");
			ptr.Add("Oberon won't let you near the Serpent of Chaos.");
			ptr.Add("Melee the dog before it bites you.");
			ptr.Add("Loading a new ammo type replaces your existing gun.");
			ptr.Add("Your dreams reflect memories of your simulated life.");
			ptr.Add("Your father can't hear you above the wind.");
			ptr.Add("The macaw is a political animal (so to speak).");
			ptr.Add("You can recline other people's seats.");
			ptr.Add("Monica wants you to think that there's only one gun.");
			ptr.Add("Did you find the ladder in the rose garden?");
			ptr.Add("Match a girl's skirt length and she will like you!");
			ptr.Add("Watch out for popular girls sneaking up on you!");
			ptr.Add("Harvesting during a Hunter's Moon yields bonus grain.");
			ptr.Add("You can distract the belching judges with nega-bees.");
			ptr.Add("Try using the handbrake for more precise drift control.");
			ptr.Add("Use a Jake Brake on steep grades to avoid overheating.");
			ptr.Add("Ringing a Chaos Orb opens a slipgate back to Vault F.");
			ptr.Add("Keep spices in a cool, dark place, not above your oven.");
			ptr.Add("Don't crowd the pan.");
			ptr.Add("Keep basil fresh by putting the stems in water.");
			ptr.Add("Don't dress the salad until you're ready to eat it.");
			ptr.Add("Bomb hover to avoid Kaepora Gaebora's trigger volume.");
			ptr.Add("Backwards longjumps can traverse the Endless Staircase.");
			ptr.Add("In a hurry? Grenade boost up from the gold key.");
			ptr.Add("Nobody in Times Square has peed in the last six hours.");
			ptr.Add("Use the Mips Clip to pass through the basement door.");
			ptr.Add("When rolling out of a dive, watch out for dust frames.");
			ptr.Add("Touch the bell when it's time to cash in your combo!");
			ptr.Add("Shouting near a souffle will cause it to worry.");
			ptr.Add("Does that graffiti still say I'm a liar? It's the liar!");
			ptr.Add("Starting with 'I,' not 'You,' will avoid defensiveness.");
			ptr.Add("Cybernetic face implants might lower your charisma.");
			ptr.Add("To avoid foam buildup, pour down the side of the mug.");
			ptr.Add("Never marry someone you can't fart in front of.");
			ptr.Add("Feelings might not be caused by what they're about.");
			ptr.Add("Different things make different people feel loved.");
			ptr.Add("If you're hungry for nothing in particular, try water.");
			ptr.Add("Dysfunctional coping mechanisms still help you cope.");
			ptr.Add("Introspect mornings to avoid racing thoughts at night.");
			ptr.Add("Try reframing the issue.");
			ptr.Add("Make your beliefs pay rent if they want to stay.");
			ptr.Add("The best compliments are specific, descriptive praise.");
			ptr.Add("Try breaking the problem down into smaller pieces.");
			ptr.Add("Valid emotions don't imply acceptable behavior.");
			ptr.Add("Emotions are things you have, not things you are.");
			ptr.Add("The best workout plan is one that you can stick to.");
			ptr.Add("Real apologies accept responsibility and offer change.");
			this.fortunes = ptr;
			well_position = location;
			// The jackpot fires on the throw that finds exactly this many water cells nearby.
			Well.jackpot_at = InputHandler.rand(2, 5);
		}

		public override void touchedBy(TXTEntity e)
		{
			Player p = e as Player;
			if (p == null) return;
			// A touch while the fortune is pending, at 169 to 251, jumps wait to 169, so the
			// fortune shows on the next tick.
			if (wait > 168 && wait < 252)
			{
				wait = 169; //feed the hint fish
				p.eat_bump = true;
				return;
			}
			if (wait > 0) return;

			if (p.gems == 0)
			{
				room.txt.setMessage("You don't have any gems!");
				wait = 0;
				return;
			}

			int seen_water = 0;
			Vect2i last_water = Vect2i.zero;
			// Scans the 10×10 box from position-5 to position+4 on both axes. last_water ends up
			// as the last water cell in x-then-y order.
			for (int x = Well.well_position.x - 5; x < Well.well_position.x + 5; x++)
			{
				for (int y = Well.well_position.y - 5; y < Well.well_position.y + 5; y++)
				{
					if (room.isWater(new Vect2i(x, y)))
					{
						last_water = new Vect2i(x, y);
						seen_water++;
					}
				}
			}
			if (seen_water == 0)
			{
				room.txt.setMessage("The hint fish can't talk with gems in its mouth!", true);
				if (!PermaState.hint_fish_known)
				{
					PermaState.hint_fish_known = true;
					PermaState.save(true);
				}
				wait = 0;
				return;
			}

			p.eat_bump = true;
			// Each throw turns one water cell into a fireproof gem, so the count of nearby water
			// drops by one per throw. With 6 water cells and jackpot_at 3, throws see 6, 5 and 4,
			// and the fourth throw sees 3 and hits the jackpot.
			room.definition[last_water.x, last_water.y, 0] = 32;
			Gem g = new Gem(last_water, room, 4, InputHandler.rand(9, 14), 0);
			g.fireproof = true;
			room.addEntity(g);

			if (seen_water == Well.jackpot_at)
			{
				// A jackpot adds 12 gems, capped at max_gems, and takes none.
				p.gems += 12;
				if (p.gems > PermaState.max_gems)
				{
					p.gems = PermaState.max_gems;
				}
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("jackpot IRL");
				}
				else
				{
					room.txt.sounds.play("jackpot");
				}
				room.txt.setMessage("Jackpot! Gems spill out of the well!",true);
				this.spill();
				Well.wait = 336;
				if (PermaState.hint_fish_known)
				{
					if (Conductor.tips.addTip("How does the hint fish know all this stuff anyway? He lives in a well!", 8.0f, true, "annoyed"))
					{
						// tipClosed unsubscribes itself, so this handler runs once per tip.
						Conductor.tips.nf.OnNoteClosed += this.tipClosed;
					}
				}
			}
			else
			{
				p.gems--;
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("splash IRL");
				}
				else
				{
					room.txt.sounds.play("splash");
				}
				room.txt.setMessage("You throw a gem into the well. A voice says:",true);
				Well.wait = 336;
			}
		}

		public void tipClosed()
		{
			Conductor.tips.nf.OnNoteClosed -= this.tipClosed;
			// Only in the gorilla grove, a fuse fires 1.5 later. It speaks the fish's line and
			// clears wait, which unblocks the well early.
			if (room.txt.rooms[room.txt.current_room.x, room.txt.current_room.y] == room.txt.gorilla_grove)
			{
				room.txt.fuses.addFuse(new States.Fuse(1.5f, delegate(States.Fuse me)
				{
					if (PermaState.used_second_door)
					{
						room.txt.sounds.play("hintfish IRL " + InputHandler.rand(1, 5));
					}
					else
					{
						room.txt.sounds.play("hintfish");
					}
					Well.wait = 0;
					room.txt.setMessage("\"The hint fish is fully accredited.\"", true);
				}));
				Conductor.tips.addTip("He's talking to the gorillas, isn't he? He's just giving you second-hand gorilla gossip.", 9.0f, true, "annoyed");
			}
		}

		public void spill()
		{ // spill ugly grey gems
			// Sprays gems outward from the ring just outside the 5×5 block from (x-4, y-4) to (x,
			// y): right and left for each row, up and down for each column, with 1 to 3 gems per
			// spurt.
			for (int yy = Well.well_position.y - 4; yy <= Well.well_position.y; yy++)
			{
				this.gemSpurt(new Vect2i(Well.well_position.x + 1, yy), new Vect2i(1, 0), InputHandler.rand(1, 3));
				this.gemSpurt(new Vect2i(Well.well_position.x - 5, yy), new Vect2i(-1, 0), InputHandler.rand(1, 3));
			}
			for (int xx = Well.well_position.x - 4; xx <= Well.well_position.x; xx++)
			{
				this.gemSpurt(new Vect2i(xx, Well.well_position.y - 5), new Vect2i(0, -1), InputHandler.rand(1, 3));
				this.gemSpurt(new Vect2i(xx, Well.well_position.y + 1), new Vect2i(0, 1), InputHandler.rand(1, 3));
			}
		}

		public void gemSpurt(Vect2i start, Vect2i dir, int amt)
		{
			for (int i = 0; i < amt; i++)
			{
				Vect2i loc = start + dir * i;
				// Stops at the first solid or occupied cell, so a spurt never skips over an
				// obstacle.
				if (this.room.solidAt(loc, false, true) || this.room.entitiesAt(loc).Count != 0)
				{
					return;
				}
				Gem g = new Gem(loc, this.room, 4, InputHandler.rand(9, 14), 0);
				this.room.addEntity(g);
			}
		}

		public override void tick()
		{
			if (Well.wait > 0)
			{
				Well.wait--;
				// The fortune comes from Tools.randOfExhausted under the "fortunes" key, halfway
				// through the 336-tick wait.
				if (Well.wait == 168)
				{
					this.room.txt.setMessage("\"" + Tools.randOfExhausted<string>("fortunes", 0.9f, this.fortunes) + "\"", true);
					if (PermaState.used_second_door)
					{
						this.room.txt.sounds.play("hintfish IRL " + InputHandler.rand(1, 5));
					}
					else
					{
						this.room.txt.sounds.play("hintfish");
					}
				}
			}
		}
	}

	public class Centipede : Enemy
	{
		/// <summary>
		/// Segments form a doubly linked chain. The head has a null leader and character 233, and
		/// body segments use 79.
		/// </summary>
		public Centipede leader;
		public Centipede follower;
		public Centipede(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{
			this.frames_per_tick = 20;
			this.fgc = InputHandler.rand(9, 15);
		}

		public override void initialize()
		{
			// Only heads grow a body. Each of the 6 tries takes a random step and adds a segment
			// only if the cell is free, so a head gets 0 to 6 segments.
			if (this.chr == 79) // not a head
			{
				return;
			}
			Vect2i loc = this.location;
			Centipede last = this;
			for (int i = 0; i < 6; i++)
			{
				Vect2i ch = Vect2i.randNSEW();
				if (!this.room.solidAt(loc + ch, false, true) && this.room.entitiesAt(loc + ch).Count == 0)
				{
					loc += ch;
					Centipede latter = new Centipede(loc, room, 79, this.fgc, this.bgc); // make a centipede
					latter.leader = last;
					last.follower = latter;
					last = latter;
					this.room.addEntity(latter);
					// Each segment is added and flushed before the next step's free-cell check.
					this.room.addRemoveEntities();
				}
			}
		}

		public override void tick()
		{
			base.tick();
			// Only the head chooses moves, and the body is dragged along below.
			if (this.leader != null)
			{
				return;
			}

			Vect2i ch = Vect2i.randNSEW();
			int trying = 0;
			// Tries a random direction, then its clockwise turns. It accepts an empty cell or one
			// whose first entity is the player.
			for (; trying < 4; trying++)
			{
				List<TXTEntity> eap = this.room.entitiesAt(this.location + ch);
				if (this.canMove(ch, false) && (eap.Count == 0 || eap[0] is Player))
				{
					break;
				}
				ch = ch.cw();
			}
			if (trying == 4) // we couldn't find a place to move (including willing to eat You)
			{
				// When boxed in, the chain reverses so the tail leads from the next tick on.
				this.reverse();
				return;
			}

			Vect2i old_pos = this.location;
			this.moveBy(ch, false);
			// Each follower takes the previous cell of the segment ahead, giving snake-like
			// motion. Followers are placed directly, not through moveBy.
			for (Centipede follower = this.follower; follower != null; follower = follower.follower)
			{
				Vect2i f_old_loc = follower.location;
				follower.location = old_pos;
				old_pos = f_old_loc;
			}
		}

		public override void sword(TXTEntity e)
		{
			base.sword(e);
			if (e is Player)
			{
				(e as Player).score++;
			}
			if (this.follower != null)
			{
				// A killed segment splits the chain in two: its follower becomes a new head, and
				// its leader loses its tail.
				this.follower.chr = 233;
				this.follower.leader = null;
			}
			if (this.leader != null)
			{
				this.leader.follower = null;
			}
		}

		private void reverse()
		{ // go all the way back and reverse the head mark
			Centipede pp = this;
			// Walks from the head along the old follower links, swapping both links on every
			// segment. The old tail ends with a null leader and becomes the head, marked 233. With
			// head H, body B and tail T, afterwards T leads B and B leads H.
			pp.chr = 79;
			while (pp != null)
			{
				Centipede t = pp.leader;
				pp.leader = pp.follower;
				pp.follower = t;
				if (pp.leader == null)
				{
					pp.chr = 233;
				}
				pp = pp.leader;
			}
		}
	}

	public class PushBrick : TXTEntity
	{
		private Vect2i origin;
		Vect2i push_dir;
		int push_timeout;
		int moved;

		public PushBrick(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{
			this.is_edible = true;
			this.origin = location;
			// Copies the grid cell's look into the entity and blanks the cell, so the brick exists
			// only as an entity from here on.
			this.chr = room.definition[location.x, location.y, GridRenderer.CHARACTER];
			this.fgc = room.definition[location.x, location.y, GridRenderer.FGC];
			this.bgc = room.definition[location.x, location.y, GridRenderer.BGC];
			room.definition[location.x, location.y, GridRenderer.CHARACTER] = 32;
			room.definition[location.x, location.y, GridRenderer.FGC] = 7;
			room.definition[location.x, location.y, GridRenderer.BGC] = 0;
		}

		public override void reset()
		{
			base.reset();
			this.location = origin;
			push_dir = Vect2i.zero;
			push_timeout = 0;
			moved = 0;
		}

		public override void touchedBy(TXTEntity e)
		{
			if (e is Player)
			{
				if (push_dir == Vect2i.zero && moved == 0)
				{
					// The push direction points from the player to the brick, away from the
					// player. It stays set until reset, so each brick accepts only one push.
					push_dir = this.location - (e as Player).location;
					push_timeout = 3;
					if (PermaState.used_second_door)
					{
						room.txt.sounds.play("secret IRL");
					}
					else
					{
						room.txt.sounds.play("secret");
					}
					(e as Player).eat_bump = true;
				}
			}
		}

		public override void tick()
		{
			// A cell burning above 50 destroys the brick.
			if (room.definition[location.x, location.y, GridRenderer.IS_ON_FIRE] > 50)
			{
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("crash IRL");
				}
				else
				{
					room.txt.sounds.play("crash");
				}
				this.remove = true;
				return;
			}
			if (push_dir == Vect2i.zero)
			{
				return;
			}
			// Vertical pushes move one cell, and horizontal pushes move two.
			if (push_dir.x == 0 && moved > 0)
			{
				return;
			}
			if (moved > 1) return;
			// The first move comes on the fourth tick after the push, as the timer goes 3, 2, 1, 0
			// and then -1. Every PushBrick in the room moves together, and each one's moved count
			// rises, so none of them accepts a touch afterwards.
			if ((push_timeout -= 1) < 0)
			{
				var bricks = room.findEntities<PushBrick>();
				foreach (PushBrick pb in bricks)
				{
					pb.location += push_dir;
					pb.moved += 1;
				}
				push_timeout = 3;
			}
		}
	}

	public class Police : LightSource
	{
		public int arresting;
		public int dying;
		public int walk_timeout;
		public bool walking;
		public int time;
		public int[,] distance_to_player;
		public int[,] distance_to_destination;

		public Police(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{
			this.light_radius = 2.5f;
		}

		public override bool blockedBy(TXTEntity e)
		{
			return true;
		}

		/// <summary>
		/// Points this officer at a chosen cell for 20 ticks of directed walking.
		/// </summary>
		public void search(Vect2i where)
		{
			bool[,] solids = this.room.buildSolidField(true, this); // true->can_walk_on_pass
			this.distance_to_destination = this.room.buildDistanceField(where, solids);
			this.walk_timeout = 20;
		}

		public override void tick()
		{
			if (dying > 0)
			{
				// While dying, the officer cycles its glyph and colour, slows as frames_per_tick
				// grows and staggers one random step per tick. After 20 ticks it removes itself
				// and leaves character 0xB1 in the grid.
				dying++;
				switch (dying % 3)
				{
					case 0:
						this.chr = 0x8F;
						break;
					case 1:
						this.chr = 0x8E;
						break;
					case 2:
						this.chr = 0x41;
						break;
				}
				this.fgc = dying % 15;
				this.frames_per_tick = dying + 2;
				if (dying > 20)
				{
					if (PermaState.used_second_door)
					{
						room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5));
					}
					else
					{
						room.txt.sounds.play("die");
					}
					this.remove = true;
					this.room.definition[location.x, location.y, GridRenderer.CHARACTER] = 0xB1;
					this.room.definition[location.x, location.y, GridRenderer.FGC] = 1;
					this.room.definition[location.x, location.y, GridRenderer.BGC] = 0;
				}
				// stagger
				this.moveBy(Tools.randOf<Vect2i>(TXTEntity.NSEW), false);
				return;
			}

			Player p = this.room.findEntity<Player>();
			Flame f = this.room.findEntity<Flame>();
			// Any flame in the room frees the player and starts this officer's death.
			if (f != null)
			{ // Save the day.
				p.arrested = false; // release!
				dying = 1;
				frames_per_tick = 2;
				return;
			}
			bool[,] solids = this.room.buildSolidField(true, this); // true->can_walk_on_pass
			// The distance field is rebuilt every tick. The code treats -1 as unreachable.
			this.distance_to_player = this.room.buildDistanceField(p.location, solids);
			if (this.arresting > 0)
			{
				this.arresting++;
				switch (this.arresting % 3)
				{
					case 0:
						this.chr = 0x8F;
						this.fgc = (int)ConsoleColor.White;
						break;
					case 1:
						this.chr = 0x8E;
						this.fgc = (int)ConsoleColor.Red;
						break;
					case 2:
						this.chr = 0x41;
						this.fgc = (int)ConsoleColor.Blue;
						break;
				}
				int my_dist = this.distance_to_player[this.location.x, this.location.y];
				// Arrival within one step holds the player, but jail only comes once the chase has
				// lasted 30 ticks.
				if (my_dist <= 1)
				{ // The Police have arrived.
					p.arrested = true;
					if (this.arresting >= 30)
					{
						p.resetLocation(this.room.jail_pos);
						this.distance_to_player = this.room.buildDistanceField(p.location, solids);
						// An officer within 14 steps of the jail goes back to its start. Every
						// officer then stops arresting and returns to patrol colours.
						if (this.distance_to_player[this.location.x, this.location.y] >= 0 && this.distance_to_player[this.location.x, this.location.y] < 15)
						{
							this.location = this.original_location;
						}
						var ps = this.room.findEntities<Police>();
						foreach (Police cop in ps)
						{
							cop.arresting = 0;
							cop.fgc = 9;
							cop.chr = 0x8E;
							cop.frames_per_tick = 10;
							p.arrested = false;
						}
					}
				}
				else
				{ // The police are still walking
					// Steps to the first neighbour one closer to the player, checked in NSEW
					// order.
					for (int i = 0; i < 4; i++)
					{
						Vect2i ch = this.location + TXTEntity.NSEW[i];
						if (this.distance_to_player[ch.x, ch.y] == my_dist - 1)
						{ // we can walk this way!
							this.moveBy(TXTEntity.NSEW[i], false);
							break;
						}
					}
				}
			}
			else
			{ // not arresting.
				this.time++;
				if (time % 5 == 0)
				{
					if (this.fgc == 9)
					{
						this.fgc = 12;
					}
					else
					{
						this.fgc = 9;
					}
				}
				int my_dist = this.distance_to_player[this.location.x, this.location.y];
				// With light_radius 2.5, the player is spotted at a walking distance of 5 or less.
				if (my_dist >= 0 && my_dist <= this.light_radius * 2)
				{ // Player spotted! Run, you foolish mortal!
					if (PermaState.used_second_door)
					{
						room.txt.sounds.play("siren IRL");
					}
					else
					{
						room.txt.sounds.play("siren");
					}
					room.txt.setMessage("\"You're under arrest!\"");
					this.arresting = 1;
					this.frames_per_tick = 2;
				}

				// Directed walking lasts while walk_timeout stays positive and a destination field
				// exists. An occupied next cell ends it early.
				this.walk_timeout--;
				if (this.walk_timeout > 0 && this.distance_to_destination != null)
				{ // walk to a more interesting place
					int my_dest_dist = this.distance_to_destination[this.location.x, this.location.y];
					for (int i = 0; i < 4; i++)
					{
						Vect2i ch = this.location + TXTEntity.NSEW[i];
						if (this.distance_to_destination[ch.x, ch.y] == my_dest_dist - 1)
						{ // walk this way
							if (this.room.entitiesAt(this.location + TXTEntity.NSEW[i]).Count > 0)
							{
								this.walk_timeout = 0; // stop and think again.
							}
							else
							{
								this.moveBy(TXTEntity.NSEW[i], false);
							}
							break;
						}
					}
				}
				else
				{ // wander to a random location.
					// walk_timeout drops twice per idle tick. A new wander target is chosen once
					// it passes -20: a random offset of 5 to 10 on each axis with random signs,
					// clamped to the room. It is retried until reachable.
					this.walk_timeout--;
					if (this.walk_timeout < -20)
					{
						int trying = 0;
						do
						{
							int diffx = InputHandler.rand(5, 10);
							int diffy = InputHandler.rand(5, 10);
							if (InputHandler.rand(1f) < 0.5f)
							{
								diffx = -diffx;
							}
							if (InputHandler.rand(1f) < 0.5f)
							{
								diffy = -diffy;
							}
							Vect2i dest = new Vect2i(Tools.clamp(this.location.x + diffx, 0, 58), Tools.clamp(this.location.y + diffy, 0, 21));
							this.distance_to_destination = this.room.buildDistanceField(dest, solids);

							// After 50 unreachable targets, the officer jumps back to its original
							// location.
							if (++trying > 50) // wander off through a portal
							{
								this.location = this.original_location;
								return;
							}
						} while (this.distance_to_destination[this.location.x, this.location.y] == -1);
						this.walk_timeout = InputHandler.rand(10, 15);
					} // idle
				}
			}
		}
	}

	public class Enemy : TXTEntity
	{
		public Generator generator;

		public Enemy(Vect2i location, Room room, int chr, int fgc, int bgc)
			: base(location, room, chr, fgc, bgc)
		{
			this.is_edible = true;
		}

		public override void touchedBy(TXTEntity e)
		{
			this.touched(e);
		}

		public override void touched(TXTEntity e)
		{
			// remove doubles as the already-dead flag, so repeated touches or hits do nothing.
			if (this.remove)
			{
				return;
			}
			if (e is Player)
			{
				// In snake mode the player eats the enemy and counts it. Otherwise the touch sends
				// the player back with resetLocation.
				if (this.room.txt.snake_mode)
				{
					sword(e);
					(e as Player).snake_wall_count++;
				}
				else
				{
					(e as Player).resetLocation();
				}
			}
		}

		public override bool blockedBy(TXTEntity e)
		{
			return true;
		}

		public override void sword(TXTEntity e)
		{
			if (this.remove)
			{
				return;
			}
			this.remove = true;
			if (this.room.txt.snake_mode)
			{
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("eat IRL " + InputHandler.rand(1, 4));
				}
				else
				{
					room.txt.sounds.play("eat");
				}
			}
			else
			{
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("die IRL " + InputHandler.rand(1, 5));
				}
				else
				{
					room.txt.sounds.play("smiledie");
				}
			}
			// Enemies with no generator, or from a type 4 generator, give the player 2 extra
			// points.
			if (this.generator == null || this.generator.type == 4)
			{ // This is a gun bonus.
				this.room.findEntity<Player>().score += 2;
			}
		}

		/// <summary>
		/// A plain Enemy never moves on its own.
		/// </summary>
		public override void tick()
		{
		}
	}
	public class TurnBasedEnemy : Enemy
	{
		public TurnBasedEnemy(Vect2i location, Room room, int chr, int fgc, int bgc) 
			: base(location, room, chr, fgc, bgc)
		{
			this.frames_per_tick = 5;
		}

		public override void tick()
		{
			// Acts only on turn-based update frames. Subclasses put their behaviour in
			// turnBasedTick, which does nothing here.
			if (room.turn_based_tick)
			{
				turnBasedTick();
			}
		}

		public virtual void turnBasedTick()
		{ 

		}
	}
}
