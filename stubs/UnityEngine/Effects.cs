// Stand-in for Unity's Animator, ParticleSystem and LineRenderer: they keep their state and count what was asked
// of them (the last state played, the particles emitted, the line's points); nothing is animated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal float time;
        public float normalizedTime { get { return time; } }
    }

    // A state plays for one second of scaled time, so normalizedTime reaches 1 a second after Play.
    public class Animator : Behaviour
    {
        public string current_state;
        float started;
        public readonly List<string> triggers = new List<string>();
        public float speed { get; set; } = 1;
        public void Play(string state) { current_state = state; started = Time.time; }
        public void SetTrigger(string name) { triggers.Add(name); started = Time.time; }
        public void ResetTrigger(string name) { triggers.Remove(name); }
        internal void Restart() { started = Time.time; }   // its state plays again from the start when its object is activated
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo { time = (Time.time - started) * speed }; }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int particleCount { get; private set; }
        public float startSpeed { get; set; } = 5;
        public float startSize { get; set; } = 1;
        public float startLifetime { get; set; } = 5;
        public Color startColor { get; set; } = Color.white;
        public float time { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { particleCount = 0; }
        public void Emit(int count) { particleCount += count; }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { particleCount++; }
        public void Simulate(float t, bool withChildren, bool restart) { time = restart ? t : time + t; isPlaying = false; }   // it is left paused
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public int positionCount { get { return points.Length; } set { System.Array.Resize(ref points, value); } }
        public void SetVertexCount(int n) { positionCount = n; }
        public void SetPosition(int i, Vector3 p) { points[i] = p; }
        public Vector3 GetPosition(int i) { return points[i]; }
        public void SetPositions(Vector3[] ps) { points = (Vector3[])ps.Clone(); }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { }
    }
}
