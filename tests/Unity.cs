// Does the host's part in the tests, as the example does: scenes, prefab fields and AGX constraints.
using System;
using System.Reflection;
using AGXUnity;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Unity
{
    /// <summary>Sets a serialized field, as a prefab does.</summary>
    public static T Set<T>(this T component, string field, object value)
    {
        Field(component.GetType(), field).SetValue(component, value);
        return component;
    }

    public static TValue Get<TValue>(this object component, string field) => (TValue)Field(component.GetType(), field).GetValue(component);

    static FieldInfo Field(Type type, string field)
    {
        for (; type != null; type = type.BaseType)
            if (type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) is FieldInfo info)
                return info;
        throw new ArgumentException(field);
    }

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

    public static agx.Constraint1DOF Native(this Constraint constraint) => (agx.Constraint1DOF)constraint.Native;
    public static float Speed(this Constraint constraint) => constraint.GetController<TargetSpeedController>().Speed;
    public static LockController Lock(this Constraint constraint) => constraint.GetController<LockController>();

    public static agxDriveTrain.CombustionEngine CombustionEngine(this DriveTrainController driveTrain) =>
        driveTrain.Get<agxDriveTrain.CombustionEngine>("_combustionEngine");

    /// <summary>A drive train as its prefab sets it: engine settings and its RPM range.</summary>
    public static T Prefab<T>(this T driveTrain) where T : DriveTrainController =>
        driveTrain.Set("_parameters", new CombustionParametersScriptableObject()).Set("_minRPM", 800f).Set("_maxRPM", 2200f);
}
