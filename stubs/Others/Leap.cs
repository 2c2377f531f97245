// Stand-in for Leap Motion's Leap.Unity utilities: only TransformUtil.TransformRotation, which this project calls.
using UnityEngine;

namespace Leap.Unity
{
    public static class TransformUtil
    {
        /// <summary>A rotation local to the transform, expressed in world space.</summary>
        public static Quaternion TransformRotation(this Transform transform, Quaternion rotation) => transform.rotation * rotation;
    }
}
