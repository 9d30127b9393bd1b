/*
 * Runs a pursuer that waits, enters from the screen edge away from the player and homes in on
 * them, with its closeness driving a visual offset effect and one music channel's level. Each tick
 * counts down the appearance delay, steers and speeds up toward the player's tile position, and
 * computes a proximity value. Coming within 200 units sends the player back through resetLocation
 * and calls reset. reset parks the ghost off-screen and clears the effects, then re-arms glitches
 * and a second music level scaled by rooms seen, or removes the ghost in a room whose
 * LevelEntrance has bgc 15.
 */
using UnityEngine;
using System.Collections.Generic;
using States;
using System;

namespace TXTWorld{

public class Ghost : Entity
{
	public Vect2f location;
	public float velocity = 0.5f;
	public const int appear_wait = 900;
	/// <summary>
	/// Counts down to 0, which triggers the spawn; it then drops to -1, so the spawn runs once per
	/// reset.
	/// </summary>
	public int appear_timeout = appear_wait;
	public TXTWorld txt;
	public Dictionary<string, Sprite> sprites;
	public int time;
	public bool h_flip;
	public float distance_to_player;
	
	public Ghost(TXTWorld txt){
		this.txt = txt;
		this.location = new Vect2f(-1000, -1000);
		this.velocity = 0.5f;
		this.sprites = Tools.loadSpriteSheet<Sprite>("TXTWorld/ghost.png");
		reset();
	}
	
	public void reset(){
		location = new Vect2f(-1000, -1000);
		velocity = 0;
		appear_timeout = appear_wait;
		MusicHandler.fade(1, 0, 0.1f);
		Conductor.spectrumoffset.strength = 0;
		foreach(VideoGlitches.ImageEffectBase glitch in Conductor.glitches){
			glitch.enabled = false;
		}
		
		Room room = txt.rooms[txt.current_room.x, txt.current_room.y];
		LevelEntrance entr = room.findEntity<LevelEntrance>();
		
		if(entr != null){
			if(entr.bgc == 15){
				MusicHandler.stopAll(0.05f);
				foreach(VideoGlitches.ImageEffectBase glitch in Conductor.glitches){
					glitch.enabled = false;
				}
				txt.ghost = null;
				return;
			}
		}
		bool is_vhs = false;
		Shrub shrub = room.findEntity<Shrub>();
		if(shrub != null){
			if(shrub.fgc == 7){
				is_vhs = true;
			}
		}
		
		// Example: 10 rooms seen gives 100/500 = 0.2; 16 or more rooms reach the 0.5 cap.
		float fg_strength = Tools.clamp((Mathf.Pow(txt.rooms_seen.Count, 2f)/500), 0, 0.5f);
		MusicHandler.fade(2, fg_strength, 1f);
		// One random glitch per five rooms seen, e.g. 12 rooms gives 2 passes.
		for(int i=0; i<(txt.rooms_seen.Count)/5; i++){
			int glitch = Tools.randOfExhausted("Gauntlet glitches", .5f, new List<int>() {0, 1, 2, 3});
			// A broken-screen pick plays a sound when enabled, but in a room whose Shrub has fgc 7
			// it is skipped without a retry, so that room gets one fewer glitch.
			if (Conductor.glitches[glitch] is VideoGlitches.VideoGlitchBrokenScreen){
				if(is_vhs) continue;
				txt.sounds.play("crash IRL");
			}
			Conductor.glitches[glitch].enabled = true;
		}
	}
	
	public override void tick()
	{
		time++;
		// Until two rooms have been seen nothing happens, and the appearance countdown does not
		// run.
		if(txt.rooms_seen.Count < 2){
			return;
		}

		if(appear_timeout > 0){
			if((--appear_timeout) > 0){
				return;
			}
		}
		
		Player player = txt.rooms[txt.current_room.x, txt.current_room.y].findEntity<Player>();
		
		
		// Spawns on the far side: a player left of x 40 gets the ghost at x 1580, otherwise at
		// -300, both outside the 0 to 1280 view.
		if(appear_timeout == 0){
			appear_timeout--;
			velocity = 0.05f;
			location = new Vect2f(640, 360);
			if(player.location.x < 40){
				location.x = 1920-340;
			} else {
				location.x = -300;
			}
		}
		
		Vect2f target = txt.text.positionAtTile(new Vect2f(player.location));
		Vect2f distance = target - location;
		this.distance_to_player = distance.length();
		Vect2f dir = distance.normalized();
		location += dir * velocity;
		h_flip = dir.x > 0;
		
		float proximity;
		
		// Off-screen, proximity fades from 0.05 at the edge to 0 at 200 units out, e.g. x 1380
		// gives 0.025; on-screen it runs from 0.6 when touching down to 0.05 at the target's
		// distance from the edge on the ghost's side.
		if(location.x > 1280){
			proximity = Mathf.Max(0, 0.05f - ((location.x - 1280)/200) * 0.05f);
		} else if(location.x < 0){
			proximity = Mathf.Max(0, 0.05f + (location.x/200) * 0.05f);
		} else {
			
			float possible_distance;
			
			if(location.x > target.x){
				possible_distance = (target - new Vect2f(1280, 360)).length();
			} else {
				possible_distance = (target - new Vect2f(0, 360)).length();
			}
			
			proximity = 0.6f - ((distance_to_player / possible_distance) * 0.55f);
			
		}
		
		Conductor.spectrumoffset.strength = proximity;
		MusicHandler.fade(1, Mathf.Min(proximity*5, 1), 1f);
		// Speed grows by 0.05 per tick from the 0.05 spawn speed up to the 0.7 cap.
		velocity += 0.05f;
		if(velocity > 0.7f){
			velocity = 0.7f;
		}
		
		if(location.distance(target) < 200){
			player.resetLocation(null);
			reset();
		}
	}
	
	public override void draw()
	{
		SpritePool spritepool = Conductor.sp;
		Vect2f pos = location - new Vect2f(640, 360);
		float angle = 0.5f;
		Sprite s = sprites["ghost" + (time/10)%7];
		float flip = h_flip ? 1 : -1;
		float scale = 1f;
		float offset = Mathf.Sin(time/15f) * 2;
		// Example: distance 1 gives 0.85 opacity; farther away lowers it only slowly, since
		// distance is raised to the 0.1 power.
		float alpha = 0.5f + (0.35f / Mathf.Pow(distance_to_player, 0.1f));
		
		spritepool.draw(pos, angle, s, flip, scale, offset, 0xffffff, alpha);
	}
	
}
}
