// Stand-in for the Video Glitches image effects (namespace VideoGlitches): components on a camera that are
// switched on and off and given a strength. Nothing is drawn.
using UnityEngine;

namespace VideoGlitches
{
    public class ImageEffectBase : MonoBehaviour { }
    public class VideoGlitchBrokenScreen : ImageEffectBase { }
    public class VideoGlitchSpectrumOffset : ImageEffectBase { public float strength; }
    public class VideoGlitchDigitalNoise : ImageEffectBase { public float threshold; }
}
