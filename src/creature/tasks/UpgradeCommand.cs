/*
 * Upgrades the building at the command's location to its next upgrade. StartCommand resolves the
 * building, takes its build time, checks that the owner can afford the upgrade cost, sets the
 * seats and opens a work-site stockpile for that cost. The command stays paused until the
 * work-site stockpiles are full, and Work applies the upgrade once time_spent passes
 * duration_seconds.
 */
using UnityEngine;
using ProtoBuf;

namespace LANDAREL {
	[AddComponentMenu ("LandaRel/Commands/Upgrade Command")]
	[ProtoContract(SkipConstructor = true)]
	public class UpgradeCommand : PlayerCommand, SaveableMonoBehaviour {
		Building target_building;
		BuildingUpgrade upgrade;

		public UpgradeCommand() {
		}
		
		/// <summary>
		/// Runs after deserialization too, so the target and the upgrade are rebuilt from the
		/// location instead of being saved.
		/// </summary>
		[ProtoAfterDeserialization]
		void Init() {
			target_building = location.transform.GetComponent <Building>(); 
			if (target_building != null && target_building.NextUpgrade.HasValue)
				upgrade = target_building.NextUpgrade.Value;
		}
		
		public override string StartCommand (Player owner, LocationRef location, GameObject arg1 = null)
		{
			base.StartCommand (owner, location, arg1);

			Init();
			string status = GetError();
			if (status != null)
				return status;

			duration_seconds = target_building.build_seconds; // same as anything else
		 
			ResourceCost cost = upgrade.cost;
			status = owner.CanAfford (cost);
			if (status != null)
				return status;

			SeatCountFromDuration (duration_seconds);
			// This enables a disabled Stockpile on this object as a WORK_SITE whose capacity is
			// the cost; haulers fill it.
			AddResourcePrerequisite (cost);

			return null;
		}

		public override void CleanUp ()
		{
			base.CleanUp ();
		}

		public override bool Paused {
			get {
				return !HaveAllResources();
			}
		}

		public override string GetError() {
			// The null check covers a missing component, and the bool check covers a Unity object
			// that has since been destroyed.
			if (target_building == null || !target_building) // Destroyed meanwhile
				return "Building gone";

			if (!target_building.NextUpgrade.HasValue)
				return "No more upgrades";

			return null;
		}

		public override string TaskDescription {
			get {
				return string.Format("Upgrading {0}", target_building.UIName);
			}
		}
		
		void Finish() {
			// Applies the upgrade picked in Init by its id.
			target_building.OnFinishUpgrade (upgrade.upgrade_id);
		}
		
		public override void Work (float worker_seconds)
		{			
			base.Work (worker_seconds);
			
			if (time_spent > duration_seconds) {
				Finish ();
			}
		}

		public override Vector2 GetPosition() {
			return location.world_pos;
		}
	}
}
