// Stand-in for the Video Glitches image effects (Asset Store): camera effects that are switched on and off.
// Nothing is drawn; an effect keeps only whether it is enabled (its MonoBehaviour's `enabled`).
using UnityEngine;

namespace VideoGlitches
{
    public class ImageEffectBase : MonoBehaviour
    {
    }

    public class VideoGlitchBrokenScreen : ImageEffectBase
    {
    }
}
