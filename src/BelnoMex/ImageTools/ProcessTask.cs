/*
 * Settings for an image processing job: whether to keep transparency and the target resolution.
 */
using System;
using UnityEngine;

namespace BelnoMex.ImageTools
{
    public struct ProcessTask
    {
        public Boolean withTransparency;
        public Vector2 targetResolution;
    }
}
