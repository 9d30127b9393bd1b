// Stand-in for UnityEngine.ParticleSystem. Nothing moves or is drawn: the system counts the particles emitted
// (particleCount) and whether it is playing.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public int particleCount { get; private set; }
        public bool isPlaying { get; private set; } = true;
        public float startSpeed { get; set; } = 5;
        public float startSize { get; set; } = 1;
        public float startLifetime { get; set; } = 5;

        public void Emit(int count) { particleCount += count; }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { particleCount++; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Simulate(float t, bool withChildren, bool restart) { }
    }
}
