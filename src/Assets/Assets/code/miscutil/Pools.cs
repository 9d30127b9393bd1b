using UnityEngine;
using System.Collections.Generic;

namespace LANDAREL {

/// Simple utility class that lets you say e.g.
/// BehaviourPool<FooBehaviour> foo_pool = new BehaviourPool<FooBehaviour>(32);
/// FooComponent foo = foo_pool.Get();
/// ... do stuff ...
/// foo_pool.Dispose(foo)

/// Prealloc count controls the size that's created, Start() will allocate as many as necessary.
/// The idea was to manage polymorphic sets of classes while still using strong typing to store them that way.
public class GameObjectPool {

	public List<GameObject> objs;
	private GameObject proto;
	private Transform parent;

	/// <summary>
	/// Must run before Get. Every preallocated copy starts inactive and parented under parent.
	/// </summary>
	public void Start(GameObject proto, Transform parent, int count = 32) {
		this.proto = proto;
		this.parent = parent;
		this.objs = new List<GameObject>(count);
		for (int ii = 0; ii < count; ii++) {
			var obj = GameObject.Instantiate(proto) as GameObject;
			obj.SetActive(false);
			obj.transform.parent = parent;
			objs.Add(obj);
		}
	}

        /// Tries to find an unused member of the pool, otherwise tries to create a new one.
	public GameObject Get() {
		for (int ii = 0; ii < objs.Count; ii++) {
			// "Unused" means inactive in the hierarchy, so an object under an inactive parent also
			// counts. Get does not activate what it returns; until the caller does, the next Get
			// returns the same object.
			if (!objs[ii].activeInHierarchy) {
				return objs[ii];
			}
		}
		var obj = GameObject.Instantiate(proto) as GameObject;
		objs.Add(obj);
		return obj;
	}

} // class Pool

/// This class is a wrapper around Unity's AddComponent where instead of recreating the component on
/// every use if you put a used instance into a Pool you can reuse that instead.  There's some special
/// message stuff in Unity that makes this tricky, e.g. if you keep a reference to that component alive
/// in a pool it won't get sent to other components unless you call some magic stuff.
public class BehaviourPool<T> where T : Behaviour {
	/// <summary>
	/// The prealloc count is kept only as the free list's capacity, which Start later fills up to.
	/// </summary>
	public BehaviourPool(GameObject owner, int prealloc_count) {
		this.owner = owner;
		this.free_stack = new List<T>(prealloc_count);
		this.used_stack = new List<T>(prealloc_count);
	}

	public void Start() {
		int cc = this.free_stack.Count;
		// Fills from the current count up to capacity. With prealloc 32 and 5 already free, it
		// adds 27.
		for (int ii = cc; ii < this.free_stack.Capacity; ++ii) {
			T newobj = this.owner.AddComponent<T>();
			newobj.enabled = false;
			this.free_stack.Add(newobj);
		}
	}

        /// Tries to find an unused member of the pool, otherwise tries to create a new one.
	public T Get() {
		if (this.free_stack.Count > 0) {
			// Taking from the end avoids shifting the rest of the list.
			T obj = this.free_stack[this.free_stack.Count - 1];
			this.free_stack.RemoveAt(this.free_stack.Count - 1);
			this.used_stack.Add(obj);
			return obj;
		}
		else {
			T obj = this.owner.AddComponent<T>();
			obj.enabled = false; // New polling behaviour is Awake() -> OnStart() -> OnDisable() -> Update*() -> etc. so stop Update() running on first frame
			this.used_stack.Add(obj);
			Util.Log("ui.nags", "Resizing pool {0} from size {1}", this.owner.name, this.free_stack.Capacity);
			return obj;
		}
	}

	/// <summary>
	/// Leaves the component's enabled state as the caller left it; only Clear disables.
	/// </summary>
	public void Dispose(T obj) {
		this.free_stack.Add(obj);
		this.used_stack.Remove(obj);
	}

	/// <summary>
	/// Disables every component handed out and returns it to the free list, so all are available
	/// again.
	/// </summary>
	public void Clear() {
		for (int ii = 0; ii < this.used_stack.Count; ++ii) {
			T obj = this.used_stack[ii];
			obj.enabled = false;
			this.free_stack.Add(this.used_stack[ii]);
		}
		this.used_stack.Clear();
	}

	private GameObject owner;
	private List<T> free_stack;
	private List<T> used_stack;

} // class BehaviourPool
} // namespace LANDAREL
