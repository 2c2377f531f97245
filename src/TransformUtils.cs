/*
 * Helpers for parenting transforms and for turning Euler angles into a rotation.
 */
using UnityEngine;

public static class TransformUtils
{
    public static void AddChildAndResetItsLocalPositionAndRotation(Transform parent, Transform child)
    {
        // With worldPositionStays false the local values are kept and then reset, so the child
        // ends at the parent's origin with the parent's rotation.
        child.SetParent(parent, false);
        child.localPosition = Vector3.zero;
        child.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Euler angles in degrees, as a rotation.
    /// </summary>
    public static Quaternion EulerToQuat(this Vector3 euler)
    {
        var rotation = new Quaternion();
        rotation.eulerAngles = euler;
        return rotation;
    }
}
