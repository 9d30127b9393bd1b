/*
 * Coroutine wait that ends after real seconds pass, whatever Time.timeScale is.
 */
using UnityEngine;

public class WaitForSecondsRealtime : CustomYieldInstruction {

    private float wait_time;

    /// <summary>
    /// The deadline is fixed when this is constructed.
    /// </summary>
    public WaitForSecondsRealtime(float seconds) { wait_time = Time.realtimeSinceStartup + seconds; }

    public override bool keepWaiting { get { return Time.realtimeSinceStartup < wait_time; } }
}
