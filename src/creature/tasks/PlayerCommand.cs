using UnityEngine;
using System.Collections.Generic;
using ProtoBuf;

namespace LANDAREL {
	[ProtoContract]
	public class PlayerCommand : MonoBehaviour, SaveableMonoBehaviour, PathAccessible, SidebarInspectable {
		public Sprite command_icon;

		[HideInInspector, ProtoMember(10)]
		protected float time_spent = 0;	// time we spent on this. do lots of work all at once

		// Save this becuase it's used in IsComplete which checks whether it was completed previously and deleted
		[HideInInspector, ProtoMember(11)]
		public bool cancelled = false;
		bool unhooked = false;	// no longer listening to its location (destroyed, or the order was destroyed with it: a demolished building)

		[ProtoMember (9)]
		public float duration_seconds = 1; // how much sim seconds to spend at full rate to complete this
		public float ui_meter_min = 0.1f;

		[HideInInspector, ProtoMember (12)]
		public int num_worker_seats = 1; // maybe need to compute this for partial structures, such as half drug lab

		[HideInInspector]
		public int avail_worker_seats = 1; 

		public int max_workers = 1;

		public SpriteFlipbook work_anim;

		[HideInInspector, ProtoMember (14)]
		public LocationRef location;

		protected List<Worker> workers = new List<Worker>(8);

		[ProtoMember (13)]
		protected ByPath<Player> _owner = new ByPath<Player>();
		protected Player owner {
			get {
				return (Player)_owner;
			}
			set {
				_owner.Set (value);
			}
		}
		public string task_class;
		Stockpile stockpile;

		public bool highlight_junction = true;

		public int component_key {
			get {
				return -1;
			}
		}
		
		/// <summary>
		/// Percentage complete 0.0 to 1.0
		/// </summary>
		public float completion {
			get {
				return time_spent / duration_seconds;
			}
		}
		
		public virtual float ui_fill {
			get {
				if (stockpile != null && stockpile.Space > 0) {
					// Fill comes from the work-site pile, rescaled to start at ui_meter_min: count
					// 3, capacity 10, min 0.1 gives 0.3 * 0.9 + 0.1 = 0.37.
					return (float)stockpile.count / stockpile.capacity * (1 - ui_meter_min) + ui_meter_min;
				} else {
					return completion;
				}
			}
		}
		
		public virtual Stockpile.Resource ui_resource {
			get {
				if (stockpile != null && stockpile.Space > 0) {
					return stockpile.resource_type;
				} else {
					// NUM_RESOURCES stands for no resource to show.
					return Stockpile.Resource.NUM_RESOURCES;
				}
			}
		}
		
		public int LastPathFailFrame {
			get;
			set;
		}
		
		public virtual string StartCommand(Player owner, LocationRef location, GameObject arg1 = null) {
			LastPathFailFrame = -1000;	// Don't start with a fail frame
			this.owner = owner;
			this.location = location; 

			// Seats reset to max_workers; avail_worker_seats is copied from this in Start.
			num_worker_seats = max_workers;
			
			return null;
		}


		void Start () {
			avail_worker_seats = num_worker_seats;
			location.OnLocationDestroy += OnLocationDestroy;
			InGame.Instance.RegisterCommand(this);
		}
		
		protected void SeatCountFromDuration(float duration) {
			// One seat per 5 seconds of work, clamped to 1..max_workers: 12 s gives 3, or 2 if
			// max_workers is 2.
			num_worker_seats = Mathf.CeilToInt(duration / 5);
			num_worker_seats = Mathf.Clamp(num_worker_seats, 1, max_workers);
			avail_worker_seats = num_worker_seats;
		}
		
		protected virtual void OnDestroy() {
			// Unsubscribes only while the location still exists and has not been unhooked already.
			if (location != null && !unhooked && location.transform) 
				location.OnLocationDestroy -= OnLocationDestroy;
			unhooked = true;

		}

		

		
		
		// If this command has per-part text
		public virtual bool HasHoverText() {
			return false;
		}
		
		public virtual string GetHoverTextAt(Player player, PlantPart node) {
			return string.Empty;
		}
		
		public virtual string TaskDescription {
			get {
				return string.Empty;
			}
		}

		public virtual bool Paused {
			get {
				return false;
			}
		}
		
		// A creature would like to join this work, so long as there is a seat available
		public bool CanJoin {
			get {
				return !cancelled && !Paused && avail_worker_seats > 0 && CreaturePath.IsAccessible((PathAccessible)this);
			}
		}
		
		// The creature can join this work *now* because its in its path
		public void Assign(Worker worker) {
			// Seats are not checked here; CanJoin is the gate.
			workers.Add(worker);
			
			avail_worker_seats--;
		}
		
		// The creature has discontinuted working on this command for whatever reason
		public void Unassign(Worker worker) {
			// A seat is returned only if the worker was actually assigned, so a repeated Unassign
			// changes nothing.
			if (workers.Remove(worker))
				avail_worker_seats++;
		}
		
		// For user-facing errors
		public virtual string GetError() {
			return null;
		}

		public virtual Vector2 GetPosition() {
			return location.world_pos;
		}
		
		public bool IsComplete() {
			return completion >= 1;
		}
		
		public virtual void Work(float worker_seconds) {
			time_spent += worker_seconds;
		}
		
		public virtual void CleanUp() {
			// Drop candy bars or carried resources if the command underway is stopped
			if (!IsComplete()) {
				// Each non-empty pile becomes a dropped SOURCE pile with its count, destroyed when
				// emptied, so the resources can be hauled away.
				Stockpile[] piles = GetComponents<Stockpile>();
				for (int i = 0; i < piles.Length; i++ ) {
					if (piles[i].count > 0) {
						GameObject resource = PrefabRegistry.Instance.Get<GameObject>("dropped_inventory_item.prefab");
						GameObject g = (GameObject)GameObject.Instantiate(resource, transform.position, Quaternion.identity);
						SaveRoot.Instance.AddSaveable(g, "cancelwork", null);
						Stockpile s = g.GetComponent<Stockpile>();
						s.resource_type = piles[i].resource_type;
						s.pile_type = Stockpile.PileType.SOURCE;
						s.capacity = piles[i].count;
						s.count = s.capacity;
						s.Owner = owner;
						s.destroy_on_empty = true;
					}
				}
			}

			// Children are detached so they survive Destroy of this object.
			transform.DetachChildren();
			if (!unhooked)
				location.OnLocationDestroy -= OnLocationDestroy;
			Destroy(gameObject);
		}
		
		protected virtual void OnLocationDestroy(GameObject loc) {

			cancelled = true;
			location.OnLocationDestroy -= OnLocationDestroy;
			// Set so CleanUp and OnDestroy do not unsubscribe a second time.
			unhooked = true;
		}
		
		protected Stockpile AddResourcePrerequisite(ResourceCost cost) {
			// Enables the first disabled Stockpile component as a WORK_SITE pile sized to the
			// cost; ui_fill and ui_resource then follow it.
			Stockpile store = null;
			Stockpile[] piles = GetComponents<Stockpile>();
			for (int i = 0; i < piles.Length; i++) {
				if (!piles[i].enabled) {
					store = piles[i];
					store.enabled = true;
					break;
				}
			}

			store.resource_type = cost.res_type;
			store.pile_type = Stockpile.PileType.WORK_SITE;
			store.capacity = cost.count;
			store.Owner = owner;
			store.limited_by_visibility = false;
			stockpile = store;
			
			return store;
		}
		
		/// <summary>
		/// True when every enabled pile is full, and also when none is enabled.
		/// </summary>
		protected bool HaveAllResources() {
			Stockpile[] piles = GetComponents<Stockpile>();
			for (int i = 0; i < piles.Length; i++) {
				if (piles[i].enabled && piles[i].Space > 0)
					return false;
			}
			
			return true;
		}
		
		public string PanelName {
			get {
				return "pnl_worksite_detail";
			}
		}
		
		public void UpdateSidebar(DetailsSidebar bar) {
			bar.txts["txt_worksite_name"].text = gameObject.name;
			bar.txts["txt_worksite_details"].text = string.Empty;
		}
	}
}
