/*
 * An event asset that holds its texts, its flags and lists of requirements and outcomes, all read
 * against the shared SPAXRIS state dictionary. testRequirements decides whether the event applies,
 * and runOutcomes then applies its changes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SPAXRIS
{
	public class Event : ScriptableObject
	{
		public int id = 0;
		public bool roommate = false;
		public string choice_text;
		public string event_text;
		public string event_special;
		public string trigger_object;
		public bool repeatable = false;
		public bool done = false;
		public List<EventRequirement> requirements;
		public List<EventOutcome> outcomes;
		
		public void runOutcomes()
		{
			SPAXRIS instance = SPAXRIS.instance;
			foreach (var outcome in outcomes)
			{
				outcome.run();
			}
			// After every outcome has run, annoyance and suspicion are clamped into 0..100, so 95
			// followed by an outcome of +10 settles at 100.
			if (instance.state["annoyance"] < 0)
			{
				instance.state["annoyance"] = 0;
			}
			if (instance.state["annoyance"] > 100)
			{
				instance.state["annoyance"] = 100;
			}
			if (instance.state["suspicion"] < 0)
			{
				instance.state["suspicion"] = 0;
			}
			if (instance.state["suspicion"] > 100)
			{
				instance.state["suspicion"] = 100;
			}

		}
		
		public bool testRequirements()
		{
			// The event passes only if every requirement passes, and an empty list returns true.
			foreach (var req in requirements)
			{
				if (req.test())
				{
					continue;
				}
				else
				{
					return false;
				}
			}
			return true;
		}
	}
}
