/*
 * Checks smaller scene utilities one at a time, each in a newly loaded scene where it needs one.
 * They cover contact-material referencing, export on a key press, spreader joint targets, the
 * chains event and component removal in the test scene. The AGX-backed vehicle rigidbody and the
 * input-control mappings are checked too. Objects are built in code, and frames or seconds are run
 * before results are read back.
 */
using System.Collections.Generic;
using System.IO;
using AGXUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics.Components;
using Xunit;

public class SceneUtilityTests
{
    [Fact]
    public void ContactMaterialsTakeTheChassisAsReferenceInTheTestScene()
    {
        SceneManager.LoadScene("test_scene");
        var chassis = new GameObject("Chassis");
        new GameObject("Machine").AddComponent<ChasisDescriptor>().chasis = chassis.transform;
        var manager = new GameObject("Materials").AddComponent<ContactMaterialManager>();
        var material = new AGXUnity.ContactMaterial { name = "TireOnGravel", FrictionCoefficients = new Vector2(0.8f, 0.8f), SurfaceViscosity = new Vector2(1e-5f, 1e-5f) };
        var oriented = new ContactMaterialEntry { ContactMaterial = material, IsOriented = true };
        var plain = new ContactMaterialEntry { ContactMaterial = material };
        manager.ContactMaterialEntries.AddRange(new[] { oriented, plain });
        manager.gameObject.AddComponent<ContactMaterialManagerInitializer>();

        // After 0.3 s no reference is set yet; it appears during the next 0.3 s. Only the oriented
        // entry takes the chassis from ChasisDescriptor. The printed lines are captured for that
        // second run only.
        Engine.RunFor(0.3f);
        Assert.Null(oriented.ReferenceObject);
        var printed = Output.Of(() => Engine.RunFor(0.3f));
        Assert.Same(chassis, oriented.ReferenceObject);
        Assert.Null(plain.ReferenceObject);
        Assert.Contains("CheckContactMaterialManager contactmaterialname: TireOnGravel", printed);
        Assert.Contains("CheckContactMaterialManager friction: 0.8", printed);
    }

    [Fact]
    public void KeyMWritesTheSimulationToItsFile()
    {
        SceneManager.LoadScene("mine");
        var constraint = Host.Constraint(new GameObject("Machine").transform, "Hinge");
        new GameObject("Export").AddComponent<SceneAGX>();
        Engine.RunFrame();
        // The file is deleted first so the read sees only what the key press wrote, which is
        // expected to be just the hinge's name.
        const string file = "C:\\Simulators\\scene.agx";
        File.Delete(file);
        Engine.PressKey(KeyCode.M);
        Engine.RunFrame();
        Assert.Equal(new[] { "Hinge" }, File.ReadAllLines(file));
        File.Delete(file);
    }

    [Fact]
    public void SpreaderSetsEachJointsTargetEveryFixedStep()
    {
        SceneManager.LoadScene("mine");
        var spreader = new GameObject("Spreader").AddComponent<SpreaderController>();
        ConfigurableJoint Joint(string name) => new GameObject(name).AddComponent<ConfigurableJoint>();
        (spreader.arm, spreader.armExt, spreader.rotorA, spreader.rotorB, spreader.spreaderRight, spreader.spreaderLeft) =
            (Joint("Arm"), Joint("ArmExt"), Joint("RotorA"), Joint("RotorB"), Joint("Right"), Joint("Left"));
        spreader.twistLockList = new List<ConfigurableJoint> { Joint("Lock1"), Joint("Lock2") };
        (spreader.armRotation, spreader.armExtension, spreader.spreaderExtension, spreader.twistLock) = (30, 0.5f, 0.25f, 90);
        // Worked targets: armRotation 30 gives x = sin(15°) ≈ 0.2588, the quaternion half-angle,
        // and twistLock 90 gives sin(45°) = √0.5 ≈ 0.7071. spreaderExtension 0.25 goes to +x on
        // the right joint and -x on the left.
        Engine.RunFrame();
        Assert.Equal(System.Math.Sin(System.Math.PI / 12), spreader.arm.targetRotation.x, 4);
        Assert.Equal(0.5f, spreader.armExt.targetPosition.z);
        Assert.Equal(0.25f, spreader.spreaderRight.targetPosition.x);
        Assert.Equal(-0.25f, spreader.spreaderLeft.targetPosition.x);
        Assert.All(spreader.twistLockList, j => Assert.Equal(System.Math.Sqrt(0.5), j.targetRotation.x, 4));
    }

    [Fact]
    public void SettingChainsRaisesTheEvent()
    {
        SceneManager.LoadScene("mine");
        var chains = new GameObject("Chains").AddComponent<Chains>();
        // Null means not raised, so the assert fails both when the event never fires and when it
        // fires with false.
        bool? raised = null;
        chains.OnChains += value => raised = value;
        chains.EnabledChains = true;
        Assert.True(raised);
    }

    [Fact]
    public void TestSceneDisablesTheBehavioursOfItsObject()
    {
        SceneManager.LoadScene("test_scene");
        var go = new GameObject("Prop");
        var chains = go.AddComponent<Chains>();
        go.AddComponent<RemoveAllComponents>();
        // The effect shows right after AddComponent, with no frame run; in the mine scene the
        // behaviour stays enabled.
        Assert.False(chains.enabled);

        SceneManager.LoadScene("mine");
        go = new GameObject("Prop");
        chains = go.AddComponent<Chains>();
        go.AddComponent<RemoveAllComponents>();
        Assert.True(chains.enabled);
    }

    [Fact]
    public void VehicleRigidbodyMeasuresPushesAndTranslatesTheVehicle()
    {
        SceneManager.LoadScene("mine");
        var vehicle = new GameObject("Vehicle");
        var chassis = new GameObject("Chassis");
        chassis.transform.SetParent(vehicle.transform);
        chassis.transform.localPosition = new Vector3(0, 1, 2);
        // The chassis sits at local (0, 1, 2), yawed 90° about y.
        chassis.transform.localRotation = new Quaternion(0, 0.7071068f, 0, 0.7071068f);
        var body = chassis.AddComponent<RigidBody>();
        var hinge = Host.Constraint(vehicle.transform, "Hinge");
        hinge.transform.localPosition = new Vector3(1, 0, 0);
        Engine.RunFrame();
        var rigidbody = new AlgoryxVehicleRigidbody(chassis.transform);

        body.Native.setVelocity(new agx.Vec3(3, 4, 0));
        // Velocity (3, 4, 0) has length 5 m/s, which is 5 × 3.6 = 18 km/h.
        Assert.Equal(5, rigidbody.SpeedInMeterPerSecond());
        Assert.Equal(18, rigidbody.SpeedInKilometersPerHour());
        // The 90° yaw turns the local forward push onto the x axis, where it reads natively as
        // -100.
        rigidbody.AddRelativeForce(new Vector3(0, 0, 100));
        Assert.Equal(-100, body.Native.getForce().x, 3);

        // The hinge is moved before Translate, and afterwards its local x is back at 1, the value
        // it had when the rigidbody was built. The body keeps its local z of 2, while its x
        // follows the vehicle's 10 and reads natively as -10.
        hinge.transform.localPosition = new Vector3(5, 5, 5);
        rigidbody.Translate(new Vector3(10, 0, 0), Quaternion.identity);
        Assert.Equal(10, vehicle.transform.position.x);
        Assert.Equal(-10, body.Native.getPosition().x);
        Assert.Equal(2, body.Native.getPosition().z);
        Assert.Equal(1, hinge.transform.localPosition.x);

        Tags[] notified = null;
        rigidbody.OnAlgoryxCollision += (contact, tags) => notified = tags;
        rigidbody.NotifyCollision(new agxCollide.GeometryContact(), new[] { Tags.AGXBucketProp });
        Assert.Equal(new[] { Tags.AGXBucketProp }, notified);

        // The basic variants report zero speed and a zero center.
        Assert.Equal(0, new BasicVehicleRigidbody().SpeedInKilometersPerHour());
        Assert.Equal(Vector3.zero, new BasicVehicleSizeQuery().GetCenter());
    }

    [Fact]
    public void ControlsIntegrateOrMapTheirInputWithinTheirRange()
    {
        var input = new InputControl { rate = 0.5f, min = 10, max = 20, start = 0.2f };
        input.Init();
        // Trace: 0.2 + 1 × 1 × 0.5 = 0.7 normalized, so raw = 10 + 0.7 × (20 − 10) = 17. The next
        // step would reach 1.2 and is clamped to 1 (raw 20, delta 20 − 17 = 3). Input -4 drives it
        // below 0, where it is clamped to 0 (raw 10).
        input.Update(1, 1);
        Assert.Equal(0.7f, input.NormalizedValue, 4);
        Assert.Equal(17, input.RawValue, 4);
        input.Update(1, 1);
        Assert.Equal(1, input.NormalizedValue);
        Assert.Equal(3, input.Delta, 3);
        input.Update(-4, 1);
        Assert.Equal(0, input.NormalizedValue);
        Assert.Equal(10, input.RawValue);

        var curve = new CurveControl();
        curve.Reset();
        (curve.min, curve.max) = (-1, 1);
        // Before normalizedCurve is assigned, 0.25 maps linearly over [-1, 1] to -1 + 0.25 × 2 =
        // -0.5.
        curve.Update(0.25f);
        Assert.Equal(-0.5f, curve.RawValue, 4);
        // The flat-tangent curve is symmetric, so 0.5 maps to 0.5 and raw 0. Input 2 lies past the
        // last key and gives the top, raw 1.
        curve.normalizedCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 0, 0));
        curve.Update(0.5f);
        Assert.Equal(0, curve.RawValue, 4);
        curve.Update(2);
        Assert.Equal(1, curve.RawValue, 4);
    }
}
