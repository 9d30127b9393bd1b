/*
 * Implements a button entity that acts either as a clock-setting control or as the time-machine
 * trigger, depending on its foreground colour. touchedBy debounces presses with press_timeout,
 * which tick counts down. Clock buttons edit the player's clock state through clockControls and
 * then call redraw, which writes formatTime text into the room grid. The time-machine button
 * starts time_machine_timer instead; tick then slides the button right each step while renderTo
 * copies a widening slice of the utility room. After 21 steps, tick saves a permanent flag and
 * removes the button.
 */
namespace TXTWorld
{
	public class Button : TXTEntity
	{
		int press_timeout = 0;
		int time_machine_timer = -1;

		public Button(Vect2i location, Room room, int chr, int fgc, int bgc)
			:base(location, room, chr, fgc, bgc)
		{
		}

		/// <summary>
		/// t is minutes since midnight and the result is always seven characters wide; blink 1, 2
		/// or 3 blanks the hours, minutes or AM/PM. For example, t=750 gives h=12, m=30, PM, so the
		/// result is "12:30PM"; t=0 gives h=0, so it shows "12:00AM".
		/// </summary>
		public static string formatTime(int t, int blink)
		{
			int h = t / 60;
			int m = t % 60;
			bool pm = h > 11;
			if (h > 12) h -= 12;
			string ret;
			if (blink == 1)
			{
				ret = "  ";
			}
			else if (h == 0)
			{
				ret = "12";
			}
			else if (h < 10)
			{
				ret = " " + h.ToString();
			}
			else
			{
				ret = h.ToString();
			}
			ret += ":";
			if (blink == 2)
			{
				ret += "  ";
			}
			else
			{
				if (m < 10)
				{
					ret += "0";
				}
				ret += m.ToString();
			}
			if (blink == 3)
			{
				ret += "  ";
			}
			else
			{
				ret += pm ? "PM" : "AM";
			}
			return ret;
		}

		public void redraw(Player p, int offset=0)
		{
			int blink = 0;
			// Clock modes 1 to 3 select the fields of the time line. Only the chosen field is
			// blanked, and only while clock_blink is at least 4.
			if (p.clock_blink >= 4 && p.clock_mode > 0 && p.clock_mode < 4)
			{
				blink = p.clock_mode;
			}
			string s = formatTime(p.clock_time, blink);
			// offset moves the text left by that many columns; touchedBy picks the offset from
			// which button was pressed.
			int x = this.location.x - 2 + offset;
			foreach (char ch in s)
			{
				room.definition[x++, this.location.y + 1, GridRenderer.CHARACTER] = (byte)ch;
			}
			blink = 0;
			if (p.clock_blink >= 4 && p.clock_mode > 3)
			{
				blink = p.clock_mode - 3;
			}
			s = formatTime(p.clock_alarm, blink);
			x = this.location.x - 2 + offset;
			foreach (char ch in s)
			{
				room.definition[x++, this.location.y + 2, GridRenderer.CHARACTER] = (byte)ch;
			}
			// The character after the alarm text is 46 while the alarm is on and 32 while it is
			// off.
			room.definition[x++, this.location.y + 2, GridRenderer.CHARACTER] = p.alarm_on ? (byte)46 : (byte)32;
		}

		public override void renderTo(GridRenderer gr)
		{
			if (time_machine_timer >= 0)
			{
				int start_x = 15;
				// x starts at column 46 and shifts right by one per step, stopping at 59. The
				// width starts at 13 and grows after step 13. For example, step 16 draws 16
				// columns from x=59.
				int basy = Tools.min(46 + time_machine_timer, 59);
				int amt = 13 + Tools.max(time_machine_timer - 13, 0);
				for (int y = 0; y < 4; y++)
				{
					for (int x = 0; x < amt; x++)
					{
						int safex = x;
						// The last column always copies source column 20, while the rest copy
						// columns 0 onward.
						if (x == amt - 1)
						{
							safex = 20;
						}
						char ch = (char)room.txt.utility_room.definition[safex, y + 18, GridRenderer.CHARACTER];
						gr.writeChar(new Vect2i(x + basy, y + start_x), ch, room.txt.utility_room.definition[safex, y + 18, GridRenderer.FGC], room.txt.utility_room.definition[safex, y + 18, GridRenderer.BGC]);
					}
				}
			}
			// Once the sliding button reaches column 59, only the copied overlay is drawn.
			if (this.location.x < 59)
			{
				base.renderTo(gr);
			}
		}

		public override void tick()
		{
			base.tick();

			if (press_timeout > 0) press_timeout--;
			if (time_machine_timer >= 0)
			{
				this.location.x++;
				time_machine_timer++;
				if (time_machine_timer > 20)
				{
					PermaState.found_time_mushyn = true;
					PermaState.save(true);
					this.remove = true;
				}
			}
		}

		public static void clockControls(int fgc, Player p, bool skip_alarm=false)
		{
			p.clock_blink = 0; // avoid the blink state
			// Mode 13 cycles the selected field: 0 to 3 with skip_alarm, otherwise 0 to 6.
			// clock_blink is set to 5 so the new field blinks at once.
			p.clock_mode_timeout = 60;
			if (fgc == 13)
			{
				p.clock_blink = 5;
				p.clock_mode++;
				if (skip_alarm)
				{
					p.clock_mode %= 4;
				}
				else
				{
					p.clock_mode %= 7;
				}
			}
			if (fgc == 4)
			{
				switch (p.clock_mode)
				{
					case 1:
						p.clock_time += 60;
						break;
					case 2:
						p.clock_time += 1;
						break;
					case 3:
						// Adding 720 minutes, half a day, flips AM and PM without changing the
						// shown hour.
						p.clock_time += 720;
						break;
					case 4:
						p.clock_alarm += 60;
						break;
					case 5:
						p.clock_alarm += 1;
						break;
					case 6:
						p.clock_alarm += 720;
						break;
				}
			}
			if (fgc == 3)
			{
				switch (p.clock_mode)
				{
					case 1:
						p.clock_time -= 60;
						break;
					case 2:
						p.clock_time -= 1;
						break;
					case 3:
						p.clock_time -= 720;
						break;
					case 4:
						p.clock_alarm -= 60;
						break;
					case 5:
						p.clock_alarm -= 1;
						break;
					case 6:
						p.clock_alarm -= 720;
						break;
				}
			}
			// C# % keeps the sign, so negatives are wrapped by hand. For example, 30 - 60 = -30,
			// and adding 1440 gives 1410, which is 11:30PM.
			p.clock_time %= 1440;
			p.clock_alarm %= 1440;
			if (p.clock_time < 0) p.clock_time += 1440;
			if (p.clock_alarm < 0) p.clock_alarm += 1440;
		}

		public override void touchedBy(TXTEntity player)
		{
			Player p = player as Player;
			if (press_timeout > 0) // buttons need to relax overtime
			{
				return;
			}
			press_timeout = 2;
			// The plus and minus buttons reset to 1 instead of 2, so holding them repeats faster.
			if (fgc == 4 || fgc == 3) press_timeout = 1; // hold-changers repeat faster
			if (fgc == 12)
			{
				// Presses are ignored once the animation has started.
				if (time_machine_timer >= 0) return;
				// The button sits one column to the right only for the duration of the patch call.
				this.location.x++;
				room.txt.applyTimeMachinePatch();
				this.location.x--;
				time_machine_timer = 0;
				if (PermaState.used_second_door)
				{
					room.txt.sounds.play("tick IRL");
				}
				else
				{
					room.txt.sounds.play("tick");
				}
				p.eat_bump = true;
				this.layer = 2; // overlay
				this.frames_per_tick = 5;
				return;
			}
			// The clock buttons do nothing until the watch has been found.
			if (!PermaState.found_watch)
			{
				room.txt.setMessage("Hm. These controls don't do anything right now.");
				return;
			}
			if (PermaState.used_second_door)
			{
				room.txt.sounds.play("tick IRL");
			}
			else
			{
				room.txt.sounds.play("tick");
			}
			p.eat_bump = true;
			p.clock_blink = 0; // avoid the blink state
			p.clock_mode_timeout = 60;
			if (fgc == 13)
			{
				Button.clockControls(13, p);
			}
			if (fgc == 4)
			{
				Button.clockControls(4, p);
			}
			if (fgc == 3)
			{
				Button.clockControls(3, p);
			}
			if (fgc == 2)
			{
				p.alarm_on = !p.alarm_on;
				// Any toggle permanently records that the alarm was switched, even when it is
				// switched back on.
				PermaState.alarm_off = true;
			}
			int offset = 0;
			if (fgc == 4) offset = -1;
			if (fgc == 3) offset = -2;
			if (fgc == 2) offset = -3;
			this.redraw(p, offset);
		}
	}
}
