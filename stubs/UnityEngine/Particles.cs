// Stand-in for UnityEngine's ParticleSystem (its modules, MinMaxCurve, MinMaxGradient) and ParticleSystemRenderer: holds settings, play state and a count of particles emitted; nothing is simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public partial class ParticleSystemRenderer : Renderer { }

    public partial class ParticleSystem : Component
    {
        /// <summary>The settings the modules read and write (modules are views onto one system, as in the engine).</summary>
        internal sealed class Settings
        {
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public MinMaxCurve startSize = new MinMaxCurve(1f), startSpeed = new MinMaxCurve(5f), gravityModifier = new MinMaxCurve(0f);
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f), rateOverDistance = new MinMaxCurve(0f);
            public bool emissionEnabled = true;
            public MinMaxGradient colorOverLifetime = new MinMaxGradient(new Gradient()), trailColorOverLifetime = new MinMaxGradient(Color.white);
        }

        internal Settings settings = new Settings();
        bool playing;

        /// <summary>How many particles Emit has made (nothing simulates them, so none die).</summary>
        public int particleCount { get; private set; }
        public bool isPlaying => playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var p in Family(withChildren)) p.playing = true; }
        public void Stop() => Stop(true);
        public void Stop(bool withChildren) { foreach (var p in Family(withChildren)) p.playing = false; }
        /// <summary>
        /// Only raises the count, and a count of zero or less is ignored; Unity's Emit spawns real
        /// particles that age and die, so there particleCount falls again over time.
        /// </summary>
        public void Emit(int count) { if (count > 0) particleCount += count; }

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        /// <summary>The old direct setting: the start size of new particles.</summary>
        public float startSize { get => settings.startSize.constant; set => settings.startSize = new MinMaxCurve(value); }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public TrailModule trails => new TrailModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient startColor { get => ps.settings.startColor; set => ps.settings.startColor = value; }
            public MinMaxCurve startSize { get => ps.settings.startSize; set => ps.settings.startSize = value; }
            public float startSpeedMultiplier { get => ps.settings.startSpeed.constant; set => ps.settings.startSpeed.constant = value; }
            public float gravityModifierMultiplier { get => ps.settings.gravityModifier.constant; set => ps.settings.gravityModifier.constant = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve rateOverTime { get => ps.settings.rateOverTime; set => ps.settings.rateOverTime = value; }
            public bool enabled { get => ps.settings.emissionEnabled; set => ps.settings.emissionEnabled = value; }
            public float rateOverTimeMultiplier { get => ps.settings.rateOverTime.constant; set => ps.settings.rateOverTime.constant = value; }
            public float rateOverDistanceMultiplier { get => ps.settings.rateOverDistance.constant; set => ps.settings.rateOverDistance.constant = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient color { get => ps.settings.colorOverLifetime; set => ps.settings.colorOverLifetime = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem ps;
            internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxGradient colorOverLifetime { get => ps.settings.trailColorOverLifetime; set => ps.settings.trailColorOverLifetime = value; }
        }

        /// <summary>
        /// Holds only a constant; Unity's MinMaxCurve also has curve, two-curve and
        /// random-between-two-constants modes, none of which exist here.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color color;
            public Gradient gradient, gradientMin, gradientMax;
            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }
}
