using System;
using System.Collections.Generic;
using UnityEngine;

namespace LANDAREL {
	// An amount of one resource, as a price.
	[Serializable]
	public struct ResourceCost {
		public Stockpile.Resource res_type;
		public int count;

		public ResourceCost(Stockpile.Resource res_type, int count) {
			this.res_type = res_type;
			this.count = count;
		}

		public Stockpile.ResourceDef Resource {
			get { return Stockpile.resource_types[(int)res_type]; }
		}

		// "5 Wood", in red when the player can't afford it.
		public string FormatCostWithHighlight(Player player) {
			string text = string.Format("{0} {1}", count, Resource.plural);
			if (player != null && player.CanAfford(this) != null) {
				return "<color=#ff4040>" + text + "</color>";
			}
			return text;
		}
	}

	// The cost of the nth instance of something: the list's entries in turn, the last one repeating.
	[Serializable]
	public class ResourceCostTrack {
		public List<ResourceCost> costs = new List<ResourceCost>();

		public ResourceCost Get(int nth_instance) {
			return costs[Mathf.Clamp(nth_instance, 0, costs.Count - 1)];
		}
	}

	[Serializable]
	public struct BuildingUpgrade {
		public int upgrade_id;
		public ResourceCost cost;
		public int pop_cap_bonus;
	}
}
