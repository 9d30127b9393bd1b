using UnityEngine;

namespace LANDAREL {
	// A component whose fields go into a save file. The key tells apart several components of one type on an object.
	public interface SaveableMonoBehaviour {
		int component_key { get; }
	}

	// Gets the "ContactStart" message from FallingBody when it lands on something.
	public interface ContactListener {
		void ContactStart(Contact contact);
	}

	// Something creatures path to; the frame of the last failed path marks it unreachable for a while.
	public interface PathAccessible {
		int LastPathFailFrame { get; set; }
	}

	// Something the details sidebar can show.
	public interface SidebarInspectable {
		string PanelName { get; }
		void UpdateSidebar(DetailsSidebar bar);
	}

	// One way a creature gets around (flying, hopping, digging).
	public interface CreatureMovement {
		void Init(Creature owner);
		bool SeekDestination { get; set; }
		Vector3 Destination { get; }
		bool AtDestination { get; }
		bool SetDestination(LocationRef loc);
		void Detach();
		void DirectMove(Vector2 local_to_target);
	}

	public delegate void DestroyCallback(GameObject obj);

	// Rich-text colours for the notification and status texts.
	public static class NoteColor {
		public const string YELLOW = "<color=#ffe14d>";
		public const string FOOD = "<color=#ff9c4d>";
		public const string CRYSTAL = "<color=#7fe5ff>";
		public const string GREEN = "<color=#8fe04a>";
		public const string END = "</color>";
	}
}
