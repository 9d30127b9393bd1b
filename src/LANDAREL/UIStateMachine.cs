/*
 * Keeps the UIMode components on this object as named states, switched so that normally one is
 * enabled. Start collects every UIMode under its mode_name and enables the one named "default".
 * SetState first asks the target's CanEnter. If CanEnter returns a message, it flashes that
 * message instead of switching. ForceSetState skips the check.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace LANDAREL
{
	[AddComponentMenu("LandaRel/UI/UI State Machine")]
	public class UIStateMachine : MonoBehaviour
	{
		Dictionary<string, UIMode> states = new Dictionary<string, UIMode>();

		void Start()
		{
			var behaviors = GetComponents<MonoBehaviour>();
			foreach(var behavior in behaviors)
			{
				var mode = behavior as UIMode;
				// A later component with the same mode_name replaces an earlier one in the
				// dictionary.
				if (mode != null)
					states[mode.mode_name] = mode;
			}
			ForceSetState("default");
		}

		public void DisableAll()
		{
			foreach (var tide in states)
			{
				tide.Value.enabled = false;
			}
		}

		/// <summary>
		/// The current state is found by scanning for an enabled mode rather than being stored, so
		/// enabling a mode directly also changes it.
		/// </summary>
		public UIMode GetCurrentState()
		{
			foreach (var tide in states)
			{
				if (tide.Value.enabled == true)
					return tide.Value;
			}
			return null;
		}

		public UIMode GetState(string name)
		{
			// The dictionary indexer throws KeyNotFoundException for an unknown name.
			return states[name];
		}

		public void ForceSetState(string name)
		{
			foreach (var state in states)
			{
				if(state.Key != name)
				{
					// The other modes are disabled before the target is enabled. That way
					// UIMode.OnDisable hiding the shared panels runs before the new mode's
					// OnEnable shows them again.
					state.Value.enabled = false;
				}
			}
			states[name].enabled = true;
		}

		public void SetState(string name)
		{
			var choice = GetState(name);
			SetState(choice);
		}

		public void SetState(UIMode mode)
		{
			string fail = mode.CanEnter();
			if (fail == null)
			{
				ForceSetState(mode.mode_name);
			}
			else
			{
				var igame = InGame.Instance;
				igame.FlashError(fail);
			}
		}
	}
}
