/*
 * Shows, every frame, the Mono heap size plus total reserved memory as a fraction of a configured
 * megabyte cap, and uses it to drive an Image's fill amount and its gradient colour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.Helpers.SystemResources
{
    public class MemoryAllocationIndicator : MonoBehaviour
    {
        [SerializeField]
        private int maxMegabytes;
        [SerializeField]
        private Image fillImage;
        [SerializeField]
        private Gradient gradient;

        private float normalizer;

        private void Awake()
        {
            // The reciprocal of the cap in bytes is computed once; for example, 512 MB gives
            // 1/536870912 per byte.
            normalizer = 1f / (maxMegabytes * 1024f * 1024f);
        }

        private void Update()
        {
            // The sum exceeds 1 when memory passes the cap.
            var currentPercent = ((UnityEngine.Profiling.Profiler.GetMonoHeapSizeLong() + UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong())) * normalizer;
            fillImage.fillAmount = currentPercent;
            fillImage.color = gradient.Evaluate(currentPercent);
        }
    }
}
