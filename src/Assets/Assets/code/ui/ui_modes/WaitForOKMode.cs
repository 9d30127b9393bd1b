using UnityEngine;
using DarkTonic.MasterAudio;


namespace LANDAREL {
/// A UI mode that simply waits for a player to press OK or Cancel on some other gameobject or something.
[AddComponentMenu("LandaRel/UI/Wait for OK Mode")]
public class WaitForOKMode : UIMode {
	private UIStateMachine state_machine;

	public GameObject[] objects_shown;  // A list of objects to show while the state is enabled.

	public string on_ok_mode;
	public string on_cancel_mode;

	public bool pause_game;

	private int old_timescale_idx;

	protected override void OnEnable () {
		base.OnEnable();
		// OnOK and OnCancel need a UIStateMachine on the same GameObject.
		state_machine = GetComponent<UIStateMachine>();

		for (int ii=0; ii < objects_shown.Length; ii++) {
			objects_shown[ii].SetActive(true);
		}

		if (pause_game) {
			// The index is saved before Pause so that OnDisable can restore the previous speed.
			old_timescale_idx = InGame.Instance.timescale_idx;
			InGame.Instance.Pause();
		}
	}

	protected override void OnDisable () {
		base.OnDisable();

		for (int ii=0; ii < objects_shown.Length; ii++) {
			objects_shown[ii].SetActive(false);
		}

		if (pause_game) {
			// pause_game is read on both enable and disable, so it must not change while the mode
			// is enabled.
			InGame.Instance.SetTimescaleIdx(old_timescale_idx);
		}
	}

	public override void OnOK () {
		MasterAudio.PlaySoundAndForget("ui_click");
		state_machine.SetState(on_ok_mode);
	}
	
	public override void OnCancel () {
		MasterAudio.PlaySoundAndForget("ui_close");
		state_machine.ForceSetState(on_cancel_mode);
	}
}

}
