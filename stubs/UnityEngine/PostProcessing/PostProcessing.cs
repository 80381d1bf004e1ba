// Stand-in for UnityEngine.PostProcessing (v1: PostProcessingBehaviour, PostProcessingProfile and the models it holds): data holders; no image effect runs.
namespace UnityEngine.PostProcessing
{
    public partial class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public partial class PostProcessingProfile : ScriptableObject
    {
        public AntialiasingModel antialiasing = new AntialiasingModel();
        public BloomModel bloom = new BloomModel();
        public MotionBlurModel motionBlur = new MotionBlurModel();
    }

    public abstract partial class PostProcessingModel
    {
        public bool enabled;
    }

    public partial class AntialiasingModel : PostProcessingModel
    {
        public enum Method { Fxaa, Taa }
        public enum FxaaPreset { ExtremePerformance, Performance, Default, Quality, ExtremeQuality }
        public struct FxaaSettings { public FxaaPreset preset; }
        public struct Settings { public Method method; public FxaaSettings fxaaSettings; }
        /// <summary>
        /// Settings start zeroed in this stub, while the package starts each model at its default
        /// settings.
        /// </summary>
        public Settings settings;
    }

    public partial class BloomModel : PostProcessingModel
    {
        public struct BloomSettings { public float intensity; }
        public struct Settings { public BloomSettings bloom; }
        public Settings settings;
    }

    public partial class MotionBlurModel : PostProcessingModel
    {
        public struct Settings { public float frameBlending; }
        public Settings settings;
    }
}
