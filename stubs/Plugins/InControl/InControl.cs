// Stand-in for the InControl input library: named actions bound to keys and pad buttons, read once a frame by
// InputManager (driven by an InControlManager component), which then raises OnUpdate. Values come from the
// stand-in Input, so the runner's keys and pad drive them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InControl
{
    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource, UnknownDeviceBindingSource }

    public class PlayerAction
    {
        public readonly string Name;
        readonly List<KeyCode> keys = new List<KeyCode>();
        bool now, before;
        public PlayerAction(string name, PlayerActionSet owner) { Name = name; owner.actions.Add(this); }
        public void AddDefaultBinding(KeyCode key) { keys.Add(key); }
        public bool IsPressed { get { return now; } }
        public bool WasPressed { get { return now && !before; } }
        public bool WasReleased { get { return !now && before; } }
        /// <summary>
        /// Only 0 or 1, as keys are read as on or off; InControl gives analog values in between for
        /// sticks and triggers.
        /// </summary>
        public float Value { get { return now ? 1 : 0; } }
        public BindingSourceType LastInputType { get; private set; }
        internal void Update()
        {
            before = now;
            var down = keys.Where(Input.GetKey).ToList();
            now = down.Count > 0;
            if (now) LastInputType = down[0] >= KeyCode.JoystickButton0 ? BindingSourceType.DeviceBindingSource : BindingSourceType.KeyBindingSource;
        }
    }

    public class PlayerOneAxisAction
    {
        readonly PlayerAction negative, positive;
        public PlayerOneAxisAction(PlayerAction negative, PlayerAction positive) { this.negative = negative; this.positive = positive; }
        public float Value { get { return positive.Value - negative.Value; } }
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerAction left, right, down, up;
        public PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up) { this.left = left; this.right = right; this.down = down; this.up = up; }
        public Vector2 Value { get { return new Vector2(right.Value - left.Value, up.Value - down.Value); } }
    }

    public abstract class PlayerActionSet
    {
        internal readonly List<PlayerAction> actions = new List<PlayerAction>();
        protected PlayerActionSet() { InputManager.sets.Add(this); }
        protected PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }
        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive) { return new PlayerOneAxisAction(negative, positive); }
        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up) { return new PlayerTwoAxisAction(left, right, down, up); }
        public BindingSourceType LastInputType
        {
            // Reports a type only while some action is held and gives None otherwise, where
            // InControl keeps the type of the last input.
            get { var a = actions.FirstOrDefault(x => x.IsPressed); return a != null ? a.LastInputType : BindingSourceType.None; }
        }
        public void Destroy() { InputManager.sets.Remove(this); }
    }

    public static class InputManager
    {
        internal static readonly List<PlayerActionSet> sets = new List<PlayerActionSet>();
        static ulong tick;
        public static event Action<ulong, float> OnUpdate;
        public static void Update()
        {
            foreach (var set in sets.ToList())
                foreach (var a in set.actions) a.Update();
            OnUpdate?.Invoke(++tick, Time.deltaTime);
        }
    }

    // The component that runs InputManager once a frame, before the scripts read their actions.
    public class InControlManager : MonoBehaviour
    {
        void Update() { InputManager.Update(); }
    }
}
