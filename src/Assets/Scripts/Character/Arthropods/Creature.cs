/*
 * Runs a creature's task loop. Start builds a priority-ordered task list with
 * ConstructDefaultTasks, and on the creature's assigned periodic batch it scores those tasks and
 * applies the best valid one. While a task is current, FixedUpdate advances it every physics step
 * until it errors or finishes; while idle, control goes to the base class. The registered mover is
 * detached whenever a new task is applied.
 */
using UnityEngine;
using System.Text;

namespace LANDAREL {
[AddComponentMenu("LandaRel/Character/Creature")]
public class Creature : PeriodicSimulation, SidebarInspectable {
	static int next_instance_batch = 0;

	[HideInInspector]
	public CreatureMovement mover;

	[HideInInspector]
	public SpriteFlipbookAnimator animator;
	protected SpriteRenderer char_renderer;

	public Task current;
	protected Task[] tasks_by_priority = new Task[0];

	[HideInInspector]
	public int hp;
	public int hp_max;
	private int instance_batch;
	protected int num_failed_task_searches;

	public virtual Player Owner { get { return null; } set { } }

	protected virtual float TaskSearchRadius {
		get {
			return float.MaxValue;
		}
	}

	protected virtual Task[] ConstructDefaultTasks()
	{
		return new Task[]{
			new IdleBunnyTask(this)
		};
	}

	public override void Start()
	{
		base.Start();
		// Spreads creatures over update_every_nth_obj batches. The counter is incremented, then
		// wrapped, so with 4 batches successive creatures get 1, 2, 3, 0, 1 and so on;
		// PeriodicUpdate only re-plans a creature when its batch comes up.
		next_instance_batch = (next_instance_batch = next_instance_batch + 1) % update_every_nth_obj;
		instance_batch = next_instance_batch;

		animator = GetComponentInChildren<SpriteFlipbookAnimator>();
		char_renderer = transform.FindChild("charsprite").GetComponent<SpriteRenderer>();

		hp = hp_max;

		foreach (CreatureMovement mover in GetComponents<CreatureMovement>())
			mover.Init(this);

		tasks_by_priority = ConstructDefaultTasks();
	}

	public virtual void OnDeath()
	{
		RemoveTask();
	}

	protected virtual void OnDestroy()
	{

	}

	/// <summary>
	/// Lower scores win. The running best starts at TaskSearchRadius and is passed to each task as
	/// a cutoff. A task replaces the best only if it is valid and strictly lower, so ties go to the
	/// earlier entry, and null is returned when nothing beats the radius.
	/// </summary>
	Task GetBestTask()
	{
		float best_util = TaskSearchRadius;
		Task best = null;

		for (int i = 0; i < tasks_by_priority.Length; i += 1) {
			float util = tasks_by_priority[i].FindBestUtilScore(best_util);
			if (tasks_by_priority[i].IsValid && util < best_util) {
				best_util = util;
				best = tasks_by_priority[i];
			}
		}

		return best;
	}

	public string LogTaskScores() {
		StringBuilder sb = new StringBuilder(100);
		// Scores freshly constructed tasks with no cutoff, so the output never touches the live
		// task list.
		foreach (Task t in ConstructDefaultTasks()) {
			float util = t.FindBestUtilScore(float.MaxValue);
			if (t.IsValid) {
				sb.AppendFormat("{0}\n\t\t\t\t\t{1}\n", t.description, util);
			} else {
				sb.AppendFormat("{0}   ----\n", t.description);
			}
		}

		return sb.ToString();
	}

	public T GetFirstTaskOfType<T>() where T : Task
	{
		for (int i = 0; i < tasks_by_priority.Length; i += 1) {
			if (tasks_by_priority[i] is T)
				return tasks_by_priority[i] as T;
		}

		return null;
	}

	/// <summary>
	/// Runs the new task once with zero elapsed time, so a task that errors or finishes at once is
	/// cleared straight away.
	/// </summary>
	public void ApplyNewTask(Task next)
	{
		current = next;
		mover.Detach();
		if (current != null)
			UpdateTask(0f);
	}

	public void RemoveTask()
	{
		if (current != null)
			current.CleanUp();
		current = null;
	}

	public bool Alive { get { return GetCauseOfDeath == null; } }
	public virtual string GetCauseOfDeath {
		get {
			// Only negative hp counts as death; hp of exactly 0 is still alive.
			if (hp < 0)
				return "Injured";
			return null;
		}
	}

	public virtual string Details { get { return current != null ? current.description : "Resting"; } }
	public bool IsIdle { get { return current == null; } }

	protected virtual void UpdateTask(float seconds) {
		// A null error lets the task continue; an empty string drops it silently, and any other
		// text is logged first.
		string err = current.GetError();
		if (err != null) {
			if (err != string.Empty)
				Debug.Log(err);
			RemoveTask();
			return;
		}

		bool done = current.Update(seconds);
		if (done)
			RemoveTask();
	}

	protected override void FixedUpdate()
	{
		if (!IsIdle) {
			UpdateTask(Time.fixedDeltaTime);
		} else {
			base.FixedUpdate();
		}
	}

	protected override void PeriodicUpdate(int update_nth_batch, int num_batches)
	{
		if (instance_batch == update_nth_batch) {
			Task next = GetBestTask();
			if (next == null) {
				num_failed_task_searches += 1;
			} else {
				num_failed_task_searches = 0;
			}
			ApplyNewTask(next);
		}
	}

	public string PanelName { get { return "pnl_creature_detail"; } }
	public virtual void UpdateSidebar(DetailsSidebar bar)
	{
		bar.txts["txt_creature_name"].text = gameObject.name;
		bar.SetMeter("pnl_creature_detail/health_meter", hp, hp_max);

		// Hunger and sleep meters apply only to Worker creatures and are hidden for others.
		Worker w = this as Worker;
		if (w != null) {
			bar.SetMeter("pnl_creature_detail/hunger_meter", w.hunger_seconds, w.hunger_max);
			bar.SetMeter("pnl_creature_detail/sleep_meter", w.wake_seconds, w.wake_max);
		} else {
			bar.UnsetMeter("pnl_creature_detail/hunger_meter");
			bar.UnsetMeter("pnl_creature_detail/sleep_meter");
		}

		DigMovement dig = GetComponent<DigMovement>();
		if (dig != null) {
			bar.SetMeter("pnl_creature_detail/dig_meter", dig.dig_cells_remaining, dig.dig_cells_max);
		} else {
			bar.UnsetMeter("pnl_creature_detail/dig_meter");
		}
		
		bar.txts["txt_creature_details"].text = Details;
	}
}
}
