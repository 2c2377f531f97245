// Does the host's part in the tests, as the example does: scenes, prefab fields and AGX constraints.
using System;
using System.Linq;
using System.Reflection;
using AGXUnity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does in code the wiring a prefab would do. Set and Get reach serialized fields by name,
/// Constraint builds a controlled joint object, and the remaining extensions read native AGX
/// objects back.
/// </summary>
static class Host
{
    /// <summary>Sets a serialized field, as a prefab does.</summary>
    public static T Set<T>(this T component, string field, object value)
    {
        // Returning the component typed as T lets calls chain. A null component throws on GetType,
        // and an unknown field throws from Field.
        Field(component.GetType(), field).SetValue(component, value);
        return component;
    }

    /// <summary>
    /// The cast throws if the stored value is not a TValue; a value type such as bool is unboxed
    /// from the field value.
    /// </summary>
    public static TValue Get<TValue>(this object component, string field) => (TValue)Field(component.GetType(), field).GetValue(component);

    static FieldInfo Field(Type type, string field)
    {
        // Type.GetField does not return private fields declared on a base class, so each level is
        // searched with DeclaredOnly. The search starts at the runtime type and walks up to
        // object, and the most derived match wins.
        for (; type != null; type = type.BaseType)
            if (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo info)
                return info;
        // The exception message is only the field name.
        throw new ArgumentException(field);
    }

    /// <summary>
    /// Each constraint sits on its own child object of parent. It gets one target-speed controller,
    /// lockControllers lock controllers and one range controller. Steer joints pass 2 so a test can
    /// index the second lock.
    /// </summary>
    public static Constraint Constraint(Transform parent, string name, ConstraintType type = ConstraintType.Hinge, int lockControllers = 1)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        var constraint = go.AddComponent<Constraint>();
        constraint.Type = type;
        go.AddComponent<TargetSpeedController>();
        for (int i = 0; i < lockControllers; i++) go.AddComponent<LockController>();
        go.AddComponent<RangeController>();
        return constraint;
    }

    /// <summary>A bucket of a machine's shovel descriptor, with its detector on the terrain, sand mounds and emptying point.</summary>
    public static ShovelParameters ShovelParameters(Transform machine, int id, AGXUnity.Model.DeformableTerrain terrain)
    {
        // For id 2 this makes "Bucket2" under the machine, holding both the detector and the
        // shovel it points to.
        var bucket = new GameObject("Bucket" + id);
        bucket.transform.SetParent(machine);
        var detector = bucket.AddComponent<ShovelParticlesDetector>();
        detector.terrain = terrain;
        detector.shovel = bucket.AddComponent<AGXUnity.Model.DeformableTerrainShovel>();
        // The descriptor reuses the detector's shovel as deformableTerrainShovel. The seven sand
        // mounds, the emptying generator and SandAmount are created at the scene root, not under
        // the machine.
        return new ShovelParameters
        {
            ID = id,
            detector = detector,
            shovelLoadParameters = new ShovelLoadParameters { maxLoadWeight = 1000 },
            sandMounds = System.Linq.Enumerable.Range(0, 7).Select(i => new GameObject("SandMound" + i)).ToArray(),
            emptying = new GameObject("Emptying").AddComponent<EmptyingParticleGenerator>(),
            SandAmountGO = new GameObject("SandAmount"),
            deformableTerrainShovel = detector.shovel,
        };
    }

    /// <summary>
    /// Casts the AGX object behind the component; the tests use it on hinges and prismatics.
    /// </summary>
    public static agx.Constraint1DOF Native(this Constraint constraint) => (agx.Constraint1DOF)constraint.Native;
    /// <summary>
    /// Speed reads the target speed that the code under test left on the joint's
    /// TargetSpeedController.
    /// </summary>
    public static float Speed(this Constraint constraint) => constraint.GetController<TargetSpeedController>().Speed;
    public static LockController Lock(this Constraint constraint) => constraint.GetController<LockController>();

    /// <summary>
    /// Reads the drive train's private engine field by name.
    /// </summary>
    public static agxDriveTrain.CombustionEngine CombustionEngine(this DriveTrainController driveTrain) =>
        driveTrain.Get<agxDriveTrain.CombustionEngine>("_combustionEngine");

    /// <summary>A drive train as its prefab sets it: engine settings and its RPM range.</summary>
    public static T Prefab<T>(this T driveTrain) where T : DriveTrainController =>
        driveTrain.Set("_parameters", new CombustionParametersScriptableObject()).Set("_minRPM", 800f).Set("_maxRPM", 2200f);
}

/// <summary>A 982XE-type wheel loader as its prefab builds it, in test_scene; with a vehicle and ignition key when asked.</summary>
class WheelLoader<TInput, TGearBox> where TInput : MonoBehaviour where TGearBox : VehicleDynamics.XEGearBox
{
    public readonly GameObject Root, Dynamics;
    public readonly TInput Input;
    public readonly WheelLoaderDriveTrain DriveTrain;
    public readonly VehicleDynamics.AGX.WheelLoaderXEController Controller;
    public readonly TGearBox GearBox;
    public readonly VehicleDynamics.HydraulicLock HydraulicLock;
    public readonly VehicleDynamics.IgnitionKey Key;
    /// <summary>
    /// Only the left hinge of each axle is kept; the right ones are created and wired but not
    /// stored.
    /// </summary>
    public readonly Constraint FrontLeft, BackLeft, Boom, Bucket, BoomHinge, BucketHinge, Steer;

    /// <summary>
    /// With vehicle true, a Vehicle and an IgnitionKey are added and the drive train's own ignition
    /// is disabled. Otherwise Key stays null and ignition is enabled directly.
    /// </summary>
    public WheelLoader(bool vehicle = false)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("test_scene");
        Root = new GameObject("WheelLoader");
        Dynamics = new GameObject("Dynamics");
        if (vehicle)
        {
            Root.AddComponent<VehicleDynamics.ComponentBasedModel.Vehicle>();
            Key = Root.AddComponent<VehicleDynamics.IgnitionKey>();
        }
        HydraulicLock = Root.AddComponent<VehicleDynamics.HydraulicLock>();
        Dynamics.transform.SetParent(Root.transform);
        // TInput is the first component on Dynamics, added before the drive train and controller.
        Input = Dynamics.AddComponent<TInput>();
        DriveTrain = Dynamics.AddComponent<WheelLoaderDriveTrain>().Prefab().Set("_middleRpms", 1500f).Set("allowExternalInput", true);
        DriveTrain.IgnitionEnabled = !vehicle;
        Controller = Dynamics.AddComponent<VehicleDynamics.AGX.WheelLoaderXEController>().Set("controllerEnabled", true);
        GearBox = Dynamics.AddComponent<TGearBox>();
        Dynamics.AddComponent<XEThrottle>();
        Dynamics.AddComponent<XEBrakes>();
        // An ExcavatorGearBox is added alongside TGearBox.
        Dynamics.AddComponent<VehicleDynamics.ExcavatorGearBox>();
        var steer = Dynamics.AddComponent<VehicleDynamics.AGX.SteerSingleHingeAGX>();

        DriveTrain.Set("_bodyRigidbody", Dynamics.AddComponent<RigidBody>())
            .Set("_frontLeftHingeGO", FrontLeft = Host.Constraint(Root.transform, "FrontLeft"))
            .Set("_frontRightHingeGO", Host.Constraint(Root.transform, "FrontRight"))
            .Set("_backLeftHingeGO", BackLeft = Host.Constraint(Root.transform, "BackLeft"))
            .Set("_backRightHingeGO", Host.Constraint(Root.transform, "BackRight"));
        Controller.Set("BoomPrismatic", Boom = Host.Constraint(Root.transform, "Boom", ConstraintType.Prismatic))
            .Set("BucketPrismatic", Bucket = Host.Constraint(Root.transform, "Bucket", ConstraintType.Prismatic))
            .Set("_boomHinge", BoomHinge = Host.Constraint(Root.transform, "BoomHinge"))
            .Set("_bucketHinge", BucketHinge = Host.Constraint(Root.transform, "BucketHinge"));
        steer.SteerHinge = Steer = Host.Constraint(Root.transform, "Steer");
    }

    /// <summary>
    /// hinge names a private agx.Hinge field of the drive train, such as "_backLeftBrakeHinge", and
    /// its motor is what the tests read as the brake.
    /// </summary>
    public agx.Motor1D BrakeMotor(string hinge) => DriveTrain.Get<agx.Hinge>(hinge).getMotor1D();
}

static class Output
{
    /// <summary>What the scripts print (Debug.Log, print) while the action runs.</summary>
    public static string Of(Action action)
    {
        // Console.Out is process-wide, so a capture running beside another test would mix their
        // output. The assembly runs its tests one at a time.
        var previous = Console.Out;
        var writer = new System.IO.StringWriter();
        Console.SetOut(writer);
        // The previous writer is restored even when the action throws. The exception then
        // propagates and no text is returned.
        try { action(); }
        finally { Console.SetOut(previous); }
        return writer.ToString();
    }
}
