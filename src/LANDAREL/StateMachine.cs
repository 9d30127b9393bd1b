using UnityEngine;
using System.Collections.Generic;

namespace LANDAREL
{
	/// <summary>
	/// A script meant to cover off the basics for a "Finite State Machine" 
	/// (Useful for, like, the hub area in Mario 64 where the state and behavior
	/// of the player determines almost everything)
	/// </summary>
	[AddComponentMenu("LandaRel/State Machine")]
	public class StateMachine : MonoBehaviour
	{
		/// <summary>
		/// Component type names looked up on this GameObject in Awake; each must resolve to a
		/// Behaviour here or Awake throws on the null.
		/// </summary>
		public string[] state_names;

		/// <summary>
		/// What is the starting state?
		/// </summary>
		public string default_state;
	
		protected Behaviour[] states;

		protected Behaviour default_state_obj;

		public string log_channel = "ui";

		private List<Behaviour> stack = new List<Behaviour>();

		void Awake()
		{
			states = new Behaviour[state_names.Length];

			int i = 0;
			foreach (var state_name in state_names)
			{
				var component = GetComponent(state_name) as Behaviour;
	
				// Only the state named default_state starts enabled; if no name matches,
				// default_state_obj stays null.
				if(state_name == default_state)
				{
					component.enabled = true;
					default_state_obj = component;
				}
				else
				{
					component.enabled = false;
				}
	
				states[i++] = component;
			}
		}

		public void DisableAll()
		{
			foreach(var state_obj in states)
			{
				state_obj.enabled = false;
			}
		}

		/// <summary>
		/// The first enabled entry in state_names order wins; null when none is enabled.
		/// </summary>
		public Behaviour GetCurrentState()
		{
			for(int i = 0; i < states.Length; ++i)
			{
				if(states[i].enabled == true)
					return states[i];
			}
			return null;
		}

		public Behaviour GetState(System.Type type)
		{
			return GetComponent(type) as Behaviour;
		}

		public void SetState(System.Type type)
		{
			SetState(GetState(type));
		}

		public void SetState(Behaviour cc)
		{
			// Resets the stack so the new state is its only entry, and a later PopState falls back
			// to the default.
			stack.Clear();
			stack.Add(cc);
			SetStateInternal(cc);
		}

		/// <summary>
		/// cc is enabled even if it is not in states.
		/// </summary>
		public void SetStateInternal(Behaviour cc)
		{
			foreach (var state in states)
			{
				if(state != cc)
				{
					state.enabled = false;
				}
			}
			cc.enabled = true;
		}

		public void PushState(System.Type type)
		{
			var state = GetState(type);
			stack.Add(state);
			SetStateInternal(state);
		}

		public void PopState()
		{
			// Throws ArgumentOutOfRangeException when the stack is already empty.
			stack.RemoveAt(stack.Count - 1);
			if (stack.Count > 0)
				SetStateInternal( stack[stack.Count - 1] );
			else
				SetDefaultState();
		}

		public void SetDefaultState()
		{
			SetState(default_state_obj);
		}
	}
}
