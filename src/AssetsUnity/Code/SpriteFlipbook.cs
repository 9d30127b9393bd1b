/*
 * Data asset describing a sprite animation: its frames, loop time, rate variation and sound
 * trigger frame.
 */
using UnityEngine;

namespace LANDAREL
{
	public class SpriteFlipbook : ScriptableObject
	{
		public Texture2D texture;
		public float rate_waver_amplitude = 0;
		public float rate_waver_freq = 0;
		public string sfx_trigger = null;
		public int sfx_frame = 0;
		public float loop_time = 1.0f;
		
		public Sprite[] frames;
	}
}
