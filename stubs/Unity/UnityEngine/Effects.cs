// Stand-in for UnityEngine's ParticleSystem, Canvas and CanvasGroup: plain state, nothing is drawn.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Color startColor { get; set; }
        }

        /// <summary>Like Unity's module, a handle that reads and writes the particle system's own settings.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public float startSpeedMultiplier
            {
                get => system.startSpeedMultiplier;
                set => system.startSpeedMultiplier = value;
            }
        }

        float startSpeedMultiplier = 1f;

        public MainModule main => new MainModule(this);

        public bool isPlaying { get; private set; }

        /// <summary>Nothing is emitted, so a played system counts as playing until it is stopped.</summary>
        public void Play() => isPlaying = true;

        public void Emit(EmitParams emitParams, int count)
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }

    public class Canvas : Behaviour
    {
    }
}
