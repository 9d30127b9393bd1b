using System.Collections.Generic;
using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
	// Something the colony builds: a house (pop_cap_bonus beds), a store, an orb, the wagon.
	[AddComponentMenu("LandaRel/Building")]
	[ProtoContract(SkipConstructor = true)]
	public class Building : MonoBehaviour, PathAccessible, SaveableMonoBehaviour, SidebarInspectable {
		public string UIName = "Building";
		public float build_seconds = 10f;
		public ResourceCostTrack cost_track = new ResourceCostTrack();
		public int pop_cap_bonus = 0;
		public List<BuildingUpgrade> upgrade_track = new List<BuildingUpgrade>();
		public GameObject wreckage_prefab;

		[ProtoMember(1)]
		public List<int> upgrades = new List<int>();
		[ProtoMember(2)]
		public int occupants = 0;
		public bool occupantsSpecified { get { return true; } }

		Player player;

		public int component_key { get { return 0; } }
		public int LastPathFailFrame { get; set; }

		public LocationRef LocRef {
			get {
				var part = GetComponent<PlantPart>();
				if (part != null) {
					return new PlantLocationRef(part, Vector2.zero);
				}
				return new StockpileRef(GetComponent<Stockpile>());	// the building itself: its commands read their Building off location.transform
			}
		}

		public BuildingUpgrade? NextUpgrade {
			get {
				if (upgrades.Count < upgrade_track.Count) {
					return upgrade_track[upgrades.Count];
				}
				return null;
			}
		}

		public ResourceCost GetCost(Player owner) {
			return cost_track.Get(owner.GetInstanceCountFor(gameObject));
		}

		void SetPlayer(Player owner) {
			player = owner;
			var orb = GetComponent<SightOrb>();
			if (orb != null) {
				orb.SetPlayer(owner);
			}
		}

		// Building a prefab is under way: nothing is held back until it is finished.
		public void OnStartBuilding(Player owner) {
		}

		public void OnCancelBuilding(Player owner) {
		}

		// On the new instance: it counts for the player from now on.
		public void OnFinishBuilding(Building prefab, bool from_load) {
			if (player == null) {
				player = InGame.Instance.human_player;
			}
			player.RegisterBuilding(this);
			player.ChangePrefabInstanceCount(gameObject, 1);
			if (!from_load) {
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget("building_done", transform);
			}
		}

		public void OnFinishUpgrade(int upgrade_id) {
			var upgrade = upgrade_track.Find(u => u.upgrade_id == upgrade_id);
			upgrades.Add(upgrade_id);
			if (upgrade.pop_cap_bonus > 0) {
				player.DeregisterBuilding(this);
				pop_cap_bonus += upgrade.pop_cap_bonus;
				player.RegisterBuilding(this);
			}
		}

		public void EvictOccupants() {
			foreach (var worker in FindObjectsOfType<Worker>()) {
				if (worker.CurrentBuilding == this) {
					worker.Evict();
				}
			}
			occupants = 0;
		}

		// Knocked down where it stands: the occupants leave and it drops as wreckage from height y.
		public void BreakIntoWreckage(float y) {
			EvictOccupants();
			if (wreckage_prefab != null) {
				var wreck = Instantiate(wreckage_prefab, new Vector3(transform.position.x, y), Quaternion.identity) as GameObject;
				SaveRoot.Instance.AddSaveable(wreck, "wreckage");
			}
			Destroy(gameObject);
		}

		// The details sidebar's building pane: its name, and its beds when it is a house.
		public string PanelName { get { return "pnl_building_detail"; } }

		public void UpdateSidebar(DetailsSidebar bar) {
			bar.txts["txt_building_name"].text = UIName;
			bar.txts["txt_building_details"].text = pop_cap_bonus > 0 ? string.Format("Beds: {0} / {1}", occupants, pop_cap_bonus) : string.Empty;
		}

		public PlayerCommand GetDemolishCommand() {
			return FindCommand<DemolishCommand>();
		}

		public PlayerCommand GetUpgradeCommand() {
			return FindCommand<UpgradeCommand>();
		}

		PlayerCommand FindCommand<T>() where T : PlayerCommand {
			foreach (var cmd in FindObjectsOfType<T>()) {
				if (cmd.location != null && cmd.location.transform == transform) {
					return cmd;
				}
			}
			return null;
		}

		void OnDestroy() {
			if (player != null) {
				player.DeregisterBuilding(this);
				player.ChangePrefabInstanceCount(gameObject, -1);
			}
		}
	}
}
