// Stand-in for Unity's built-in components (Transform, renderers, colliders, terrain collider, joint, particle
// system) and the inspector attributes, with only the members this project calls. They hold state; nothing renders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 p = position; Quaternion r = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Position and rotation only: this stub has no scale, while Unity's TransformPoint and
        /// InverseTransformPoint also apply the transform's lossy scale.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;
        public Vector3 InverseTransformPoint(Vector3 point) => Quaternion.Inverse(rotation) * (point - position);
    }

    public class Mesh : Object { public Bounds bounds { get; set; } }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }
    public class MeshRenderer : Behaviour { }
    public class Collider : Component { }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
    }

    public class TerrainData : Object
    {
        public int heightmapResolution { get; set; }
        internal float[,] heights;
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights == null ? 0 : heights[yBase + y, xBase + x];
            return result;
        }
    }

    public class TerrainCollider : Collider { public TerrainData terrainData { get; set; } }

    public class ConfigurableJoint : Component
    {
        public Quaternion targetRotation { get; set; }
        public Vector3 targetPosition { get; set; }
    }

    public class ParticleSystem : Component
    {
        public struct EmitParams { public Vector3 position { get; set; } }
        public bool isEmitting { get; private set; }
        public int particleCount { get; private set; }
        /// <summary>
        /// Emit ignores the given position and only adds count to particleCount, which nothing
        /// lowers; in Unity, particles expire and particleCount falls back.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => particleCount += count;
        public void Play() => isEmitting = true;
        public void Stop() => isEmitting = false;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    /// <summary>AddComponent adds the required components first, as Unity does.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId { public uint Value; }

    /// <summary>isLocalPlayer is set by the host, as the network would when the player's object spawns.</summary>
    public class NetworkIdentity : Behaviour
    {
        public bool isLocalPlayer { get; set; }
        static uint next;
        NetworkInstanceId? id;
        /// <summary>
        /// The id comes from a process-wide counter on first read, so each identity gets the next
        /// number whether or not it was spawned; in Unity, the server assigns netId when the object
        /// spawns.
        /// </summary>
        public NetworkInstanceId netId => id ??= new NetworkInstanceId { Value = ++next };
    }

    /// <summary>A message delivered within the process: it carries the sent message object itself.</summary>
    public class NetworkMessage
    {
        public object message;
        public TMsg ReadMessage<TMsg>() => (TMsg)message;
    }

    public static class ClientScene
    {
        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            Array.Find(Object.FindObjectsOfType<NetworkIdentity>(), n => n.netId.Value == netId.Value)?.gameObject;
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    internal class Namespace { }
}
