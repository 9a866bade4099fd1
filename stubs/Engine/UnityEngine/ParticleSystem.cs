// Stand-in for Unity's UnityEngine.ParticleSystem: no particles, but it plays for its duration (scaled by simulation speed) and then stops.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>
        /// Unity's defaults are 5 s, looping and playing on awake; here the system lasts 1 s, does
        /// not loop, and nothing plays before Play.
        /// </summary>
        float duration = 1f, simulationSpeed = 1f, elapsed;
        bool loop;
        MinMaxGradient startColor = new MinMaxGradient(Color.white);
        System.Func<bool> tick;

        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public bool isStopped => !isPlaying && !isPaused;
        public float time => elapsed;
        public MainModule main => new MainModule(this);

        public void Play()
        {
            if (!isPaused) elapsed = 0f;
            isPlaying = true;
            isPaused = false;
            FrameClock.Add(tick ??= Tick);
        }
        public void Pause() { if (isPlaying) { isPlaying = false; isPaused = true; } }
        public void Stop() { isPlaying = isPaused = false; elapsed = 0f; }

        bool Tick()
        {
            if (this == null || !isPlaying) return false;
            elapsed += Time.deltaTime * simulationSpeed;
            if (elapsed < duration) return true;
            if (loop) { elapsed %= duration; return true; }
            // Stops at the end of the duration, where Unity keeps playing until the emitted
            // particles die.
            Stop();
            return false;
        }

        // As in Unity, the module is a handle: setting its properties changes the particle system.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float simulationSpeed { get => ps.simulationSpeed; set => ps.simulationSpeed = value; }
            public MinMaxGradient startColor { get => ps.startColor; set => ps.startColor = value; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }
    }
}
