public static class ObjectUtil
{
    /// <summary>
    /// Null for C# and for Unity, whose destroyed objects compare equal to null.
    /// </summary>
    public static bool IsNull(object obj)
    {
        return obj == null || (obj is UnityEngine.Object unityObject && !unityObject);
    }

    public static bool IsNotNull(object obj)
    {
        return !IsNull(obj);
    }
}
