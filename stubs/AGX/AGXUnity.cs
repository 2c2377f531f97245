// Stand-in for AGXUnity, the Unity integration of AGX Dynamics: ScriptComponent (Initialize() is called once,
// at the component's Start or when GetInitialized is asked first), the Simulation singleton that steps once per
// fixed step and fires its step callbacks, constraints with their controllers as components on the constraint's
// GameObject, rigid bodies, shapes, contact materials and the deformable terrain. Values are stored and read
// back; see Agx.cs for what only a solver would compute. Host-facing: Constraint.Type picks the native kind.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AGXUnity
{
    public class ScriptComponent : MonoBehaviour
    {
        bool initialized;
        protected virtual bool Initialize() => true;

        /// <summary>
        /// Initialize's return value is ignored here, and the component is returned even when it
        /// reports failure; AGXUnity returns null in that case.
        /// </summary>
        public T GetInitialized<T>() where T : ScriptComponent
        {
            if (!initialized) { initialized = true; Initialize(); }
            return this as T;
        }

        internal override void OnEngineStart() => GetInitialized<ScriptComponent>();
        protected virtual void OnDestroy() { }
        public agxSDK.Simulation GetSimulation() => Simulation.Instance.Native;
    }

    public class ScriptAsset : ScriptableObject { }

    public class UniqueGameObject<T> : ScriptComponent where T : ScriptComponent
    {
        static T instance;
        /// <summary>
        /// Fixed at false here, while AGXUnity reports true once the singleton has been destroyed.
        /// </summary>
        public static bool IsDestroyed => false;
        public static bool HasInstance => instance;
        public static T Instance => instance ? instance : instance = new GameObject(typeof(T).Name).AddComponent<T>();
    }

    public class StepCallbackFunctions
    {
        public Action PreStepForward, PostStepForward, SimulationPre, SimulationPost;
    }

    public class Simulation : UniqueGameObject<Simulation>
    {
        public agxSDK.Simulation Native { get; } = new agxSDK.Simulation();
        public StepCallbackFunctions StepCallbacks { get; } = new StepCallbackFunctions();

        void FixedUpdate()
        {
            StepCallbacks.SimulationPre?.Invoke();
            StepCallbacks.PreStepForward?.Invoke();
            StepCallbacks.PostStepForward?.Invoke();
            StepCallbacks.SimulationPost?.Invoke();
            Native.EndStep();
        }
    }

    public struct RangeReal
    {
        public float Min { get; set; }
        public float Max { get; set; }
        public RangeReal(float min, float max) { Min = min; Max = max; }
    }

    public class ElementaryConstraintController : ScriptComponent
    {
        public bool Enable { get; set; }
    }

    public class LockController : ElementaryConstraintController { public float Position { get; set; } }
    public class TargetSpeedController : ElementaryConstraintController
    {
        public float Speed { get; set; }
        public bool LockAtZeroSpeed { get; set; }
    }
    public class RangeController : ElementaryConstraintController
    {
        public RangeReal Range { get; set; } = new RangeReal(float.NegativeInfinity, float.PositiveInfinity);
    }

    public enum ConstraintType { Hinge, Prismatic }

    public class Constraint : ScriptComponent
    {
        public enum ControllerType { Primary, Translational, Rotational }
        agx.Constraint native;
        public ConstraintType Type { get; set; }
        public agx.Constraint Native => native ??= Type == ConstraintType.Hinge ? new agx.Hinge() : new agx.Prismatic();
        public T GetController<T>() where T : ElementaryConstraintController => GetComponent<T>();
        /// <summary>
        /// The type argument is ignored here and the native one-degree-of-freedom angle is
        /// returned; AGXUnity reads the angle of the controller of that type.
        /// </summary>
        public float GetCurrentAngle(ControllerType type = ControllerType.Primary) => (float)((agx.Constraint1DOF)Native).getAngle();

        protected override bool Initialize()
        {
            GetSimulation().add(Native);
            return true;
        }
    }

    public class DefaultAndUserValueReal { public float Value { get; set; } }
    public class MassProperties { public DefaultAndUserValueReal Mass { get; } = new DefaultAndUserValueReal(); }

    public class RigidBody : ScriptComponent
    {
        public agx.RigidBody Native { get; private set; }
        public MassProperties MassProperties { get; } = new MassProperties();

        protected override bool Initialize()
        {
            Native = new agx.RigidBody();
            return true;
        }
        /// <summary>
        /// Before Initialize, Native is null and this getter throws here, whereas AGXUnity returns
        /// the body's stored velocity until a native body exists.
        /// </summary>
        public Vector3 LinearVelocity
        {
            get { var v = Native.getVelocity(); return new Vector3(-(float)v.x, (float)v.y, (float)v.z); }
        }
    }

    public class ContactMaterial : ScriptAsset
    {
        public Vector2 FrictionCoefficients { get; set; }
        public Vector2 SurfaceViscosity { get; set; }
    }

    public class ContactMaterialEntry
    {
        public ContactMaterial ContactMaterial { get; set; }
        public bool IsOriented { get; set; }
        public GameObject ReferenceObject { get; set; }
    }

    public class ContactMaterialManager : ScriptComponent
    {
        public List<ContactMaterialEntry> ContactMaterialEntries { get; } = new List<ContactMaterialEntry>();
    }
}

namespace AGXUnity.Collide
{
    public class Shape : ScriptComponent
    {
        agxCollide.Geometry geometry;
        public agxCollide.Geometry NativeGeometry => geometry;

        protected override bool Initialize()
        {
            geometry = new agxCollide.Geometry(name);
            GetSimulation().getSpace().add(geometry);
            return true;
        }
    }

    public class Box : Shape { public Vector3 HalfExtents { get; set; } }
    public class HeightField : Shape { }

    public class CollisionGroupEntry { public string Tag { get; set; } }
    public class CollisionGroups : ScriptComponent { public List<CollisionGroupEntry> Groups { get; } = new List<CollisionGroupEntry>(); }
}

namespace AGXUnity.Model
{
    public class DeformableTerrainMaterial : ScriptAsset { }

    public class DeformableTerrainShovel : ScriptComponent
    {
        public agxTerrain.Shovel Native { get; } = new agxTerrain.Shovel();
    }

    public class DeformableTerrain : ScriptComponent
    {
        readonly agxTerrain.TerrainProperties properties = new agxTerrain.TerrainProperties();
        public agxTerrain.Terrain Native { get; } = new agxTerrain.Terrain();
        public DeformableTerrainMaterial TerrainMaterial { get; set; }
        public agxTerrain.TerrainProperties GetProperties() => properties;
        public agxTerrain.SoilSimulationInterface GetSoilSimulationInterface() => Native.getSoilSimulationInterface();
        public agx.ParticleVector GetParticles() => Native.getSoilSimulationInterface().getGranularBodySystem().getParticles();

        public bool Add(DeformableTerrainShovel shovel)
        {
            Native.add(shovel.Native);
            return true;
        }

        protected override bool Initialize()
        {
            GetSimulation().terrains.Add(Native);
            return true;
        }
    }
}

namespace AGXUnity.Utils
{
    public static class Extensions
    {
        public static agx.Vec3 ToVec3(this Vector3 v) => new agx.Vec3(v.x, v.y, v.z);
        public static agx.Vec3 ToHandedVec3(this Vector3 v) => new agx.Vec3(-v.x, v.y, v.z);
        public static agx.Quat ToHandedQuat(this Quaternion q) => new agx.Quat(q.x, -q.y, -q.z, q.w);

        public static uint To32BitFnv1aHash(this string s)
        {
            uint hash = 2166136261;
            foreach (char c in s) hash = (hash ^ c) * 16777619;
            return hash;
        }

        public static T GetInitializedComponent<T>(this GameObject go) where T : ScriptComponent => go.GetComponent<T>()?.GetInitialized<T>();
    }

    public static class Math
    {
        public static bool EqualsZero(float value, float epsilon = 1.0E-6f) => System.Math.Abs(value) < epsilon;
    }
}

namespace AGXUnity.IO { internal class Namespace { } }
namespace AGXUnity.Util { internal class Namespace { } }
