// Stand-in for what Unity draws: renderers, textures and particle systems keep their settings
// and draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Texture2D : Object
    {
    }

    public class ParticleSystem : Component
    {
        private float _duration = 5f, _startLifetime = 5f;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;
            internal MainModule(ParticleSystem system) { _system = system; }

            public float duration
            {
                get => _system._duration;
                set => _system._duration = value;
            }

            public MinMaxCurve startLifetime
            {
                get => _system._startLifetime;
                set => _system._startLifetime = value.constant;
            }
        }

        /// <summary>
        /// Holds a constant only; Unity's MinMaxCurve also holds curves and ranges.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }
    }
}
