/*
 * Plays a SpriteFlipbook on a SpriteRenderer, advancing play time at a rate that wavers
 * sinusoidally. It picks the frame from the fraction of the loop elapsed, and fires the flipbook's
 * sound once when playback crosses into its sound frame.
 */
using LANDAREL;

using UnityEngine;

namespace LANDAREL
{
  [AddComponentMenu("LandaRel/Sprite Flipbook Animator")]
  public class SpriteFlipbookAnimator : MonoBehaviour
  {
    public SpriteFlipbook anim;
    public SpriteRenderer target_renderer;
    public float play_time = 0;
    private float rate_waver_phase = 0;
    private int last_frame_num = 0;
    public bool looping = true;

    public bool AtEnd
    {
      get { return play_time >= anim.loop_time; }
    }

    public void Reset()
    {
      play_time = 0;
      rate_waver_phase = Random.Range(0, 2 * Mathf.PI);
    }

    private float Rate
    {
      // With amplitude 0.2, the rate swings between 0.8 and 1.2 times real time.
      get { return 1 + Mathf.Sin(rate_waver_phase) * anim.rate_waver_amplitude; }
    }

    void Update()
    {
      float prev_frame = play_time;
      rate_waver_phase += anim.rate_waver_freq * Time.deltaTime;
      play_time += Time.deltaTime * Rate;
      if (looping)
      {
        // Wrapping keeps play_time inside [0, loop_time). Without looping it keeps growing, the
        // block below is skipped, and the last frame drawn stays on screen.
        play_time = Mathf.Repeat(play_time, anim.loop_time);
      }

      if (play_time < anim.loop_time)
      {
        // For example, play_time 0.5 with loop_time 2 and 8 frames gives floor(0.25 × 8) = frame
        // 2.
        int this_frame_num = Mathf.FloorToInt(play_time / anim.loop_time * anim.frames.Length);
        target_renderer.sprite = anim.frames[this_frame_num];
        // Comparing against the previous frame makes the sound play on the crossing frame only,
        // not on every frame after it.
        if (anim.sfx_trigger != null && anim.sfx_trigger.Length > 0 &&
            this_frame_num >= anim.sfx_frame && last_frame_num < anim.sfx_frame)
        {
          DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtVector3AndForget(anim.sfx_trigger, transform.position);
        }
        last_frame_num = this_frame_num;
      }
    }
  }
}
