using System.Linq;
using AGXUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics;
using VehicleDynamics.AGX;
using VehicleDynamics.ComponentBasedModel;
using Xunit;

public class BackhoeGraderTests
{
    static readonly string[] GraderWheels = { "_frontLeftHingeGO", "_frontRightHingeGO", "_backLeftHinge1GO", "_backRightHinge1GO", "_backLeftHinge2GO", "_backRightHinge2GO" };
    static readonly string[] GraderJoints = { "MoldboardTipPrismatic", "MoldboardSideShiftPrismatic", "CircleRotationHinge", "ArticulationHinge",
        "LeftWheelSteerHinge", "RightWheelSteerHinge", "LeftWheelLeanHinge", "RightWheelLeanHinge", "LeftLiftCylinderPrismatic", "RightLiftCylinderPrismatic", "DrawbarShiftHinge" };

    class Grader
    {
        public GraderDriveTrain DriveTrain;
        public GraderController Controller;
        public IgnitionKey Key;
        public Constraint[] Wheels, Joints;

        public Grader(string scene)
        {
            SceneManager.LoadScene(scene);
            var root = new GameObject("Grader");
            if (scene != "test_scene")
            {
                root.AddComponent<Vehicle>();
                Key = root.AddComponent<IgnitionKey>();
            }
            var dynamics = new GameObject("Dynamics");
            dynamics.transform.SetParent(root.transform);
            DriveTrain = dynamics.AddComponent<GraderDriveTrain>().Prefab().Set("_bodyRigidbody", dynamics.AddComponent<RigidBody>());
            DriveTrain.IgnitionEnabled = Key == null;
            dynamics.AddComponent<XEGearBox>();
            dynamics.AddComponent<XEThrottle>();
            dynamics.AddComponent<XEBrakes>();
            Controller = dynamics.AddComponent<GraderController>();
            Wheels = GraderWheels.Select(w => { var c = Host.Constraint(root.transform, w); DriveTrain.Set(w, c); return c; }).ToArray();
            Joints = GraderJoints.Select(j => { var c = Host.Constraint(root.transform, j, j.EndsWith("Prismatic") ? ConstraintType.Prismatic : ConstraintType.Hinge); Controller.Set(j, c); return c; }).ToArray();
            Engine.RunFrame();
        }
    }

    [Fact]
    public void BackhoeKeysThrottleBrakesRpmAndSpeed()
    {
        SceneManager.LoadScene("mine");
        var root = new GameObject("Backhoe");
        var dynamics = new GameObject("Dynamics");
        dynamics.transform.SetParent(root.transform);
        var driveTrain = dynamics.AddComponent<BackhoeLoaderDriveTrain>().Prefab().Set("_middleRpms", 1500f).Set("rpmAnimModifier", 0.2f);
        driveTrain.IgnitionEnabled = true;
        dynamics.AddComponent<XEGearBox>();
        dynamics.AddComponent<XEThrottle>();
        var brakes = dynamics.AddComponent<XEBrakes>();
        var modes = dynamics.AddComponent<ExcavatorGearBox>();
        var body = dynamics.AddComponent<RigidBody>();
        driveTrain.Set("_bodyRigidbody", body);
        var wheels = new[] { "_frontLeftHingeGO", "_frontRightHingeGO", "_backLeftHingeGO", "_backRightHingeGO" }
            .Select(w => { var c = Host.Constraint(root.transform, w); driveTrain.Set(w, c); return c; }).ToArray();
        Engine.RunFrame();

        Engine.PressKey(KeyCode.A);
        driveTrain.NormalizedThrotle = 1;
        brakes.NormalizedBrake = 0.5f;
        Engine.RunFrame();
        Assert.True(driveTrain.IsEngineStarted());
        Assert.Equal(0.5, driveTrain.CombustionEngine().getThrottle(), 3);
        Assert.Equal(125000, driveTrain.Get<agx.Hinge>("_backLeftBrakeHinge").getMotor1D().getForceRange().upper(), 1);
        Assert.False(wheels[0].Native().getMotor1D().getEnable());

        Engine.PressKey(KeyCode.B);
        Engine.RunFrame();
        Assert.True(wheels[0].Native().getMotor1D().getEnable());

        Engine.RunFor(3);
        Assert.Equal(1500, driveTrain.Rpm(), 0);
        modes.ActiveRabbitMode();
        Engine.RunFor(3);
        Assert.Equal(2200, driveTrain.Rpm(), 0);

        brakes.ParkingBrake = true;
        Engine.RunFrames(2);
        Assert.Equal(500000, driveTrain.Get<agx.Hinge>("_backLeftBrakeHinge").getMotor1D().getForceRange().upper(), 1);

        body.Native.setVelocity(new agx.Vec3(0, 0, -5));
        Assert.Equal(18, driveTrain.GetCurrentSpeed(), 1);
        Assert.True(driveTrain.IsGoingForward());

        Engine.PressKey(KeyCode.A);
        Engine.RunFrame();
        Assert.False(driveTrain.IsEngineStarted());
    }

    [Fact]
    public void GraderKeysThrottleAndAllSixBrakes()
    {
        var grader = new Grader("test_scene");
        var throttle = grader.DriveTrain.GetComponent<XEThrottle>();
        grader.DriveTrain.GetComponent<XEBrakes>().NormalizedBrake = 0.4f;
        throttle.NormalizedThrottle = 0.7f;
        Engine.PressKey(KeyCode.A);
        Engine.PressKey(KeyCode.B);
        Engine.RunFrame();
        Assert.True(grader.DriveTrain.IsEngineStarted());
        Assert.Equal(0.7, grader.DriveTrain.CombustionEngine().getThrottle(), 3);
        var brakes = new[] { grader.Wheels[0].Native(), grader.Wheels[1].Native() }
            .Concat(new[] { "_backLeftBrakeHinge1", "_backRightBrakeHinge1", "_backLeftBrakeHinge2", "_backRightBrakeHinge2" }.Select(b => grader.DriveTrain.Get<agx.Hinge>(b)));
        Assert.Equal(6, brakes.Distinct().Count());
        foreach (var brake in brakes)
        {
            Assert.True(brake.getMotor1D().getEnable());
            Assert.Equal(100000, brake.getMotor1D().getForceRange().upper(), 1);
        }
        Assert.False(grader.Wheels[2].Native().getMotor1D().getEnable());
    }

    [Fact]
    public void AGraderWithOnlyItsRipperAndNoDriveTrainDrivesItAndLocksItOnSpawn()
    {
        SceneManager.LoadScene("mine");
        var root = new GameObject("Grader");
        var vehicle = root.AddComponent<Vehicle>();
        var controller = root.AddComponent<GraderController>();
        var ripper = Host.Constraint(root.transform, "RipperPrismatic", ConstraintType.Prismatic);
        controller.Set("RipperPrismatic", ripper);
        controller.NormalizedRipperSpeedCmd = 1;
        Engine.RunFrame();
        Assert.True(ripper.Speed() > 0 && !ripper.Lock().Enable);
        vehicle.StartSpawn();
        Engine.RunFrame();
        Assert.True(ripper.Lock().Enable && ripper.Speed() == 0);
    }

    [Fact]
    public void GraderSlidersMoveEachJointAndLockItAtZero()
    {
        var grader = new Grader("test_scene");
        string[] sliders = { "_moldboardTip", "_moldboardSideShift", "_circleRotation", "_articulationAutoCenter", "_wheelSteer", "_wheelLean", "_leftLiftCylinder", "_rightLiftCylinder", "_drawbarShift" };
        foreach (var slider in sliders) grader.Controller.Set(slider, 1f);
        Engine.RunFrame();
        Assert.All(grader.Joints, j => Assert.True(j.Speed() > 0 && !j.Lock().Enable));

        foreach (var slider in sliders) grader.Controller.Set(slider, 0f);
        Engine.RunFrame();
        Assert.All(grader.Joints, j => Assert.True(j.Lock().Enable && j.Speed() == 0));

        grader.Joints[3].Native().setCurrentAngle(0.3);
        grader.Controller.autoCenterTest = true;
        Engine.RunFrame();
        var articulation = grader.Joints[3];
        Assert.True(articulation.Lock().Enable);
        Assert.Equal(0, articulation.Lock().Position);
        Assert.False(articulation.GetController<TargetSpeedController>().Enable);
    }

    [Fact]
    public void GraderCommandsKeepTheirDirectionForOneFrameBeforeReversing()
    {
        var grader = new Grader("mine");
        grader.Key.State = IgnitionState.On;
        var controller = grader.Controller;
        controller.NormalizedCircleRotationSpeedCmd = 1;
        controller.NormalizedSteer = -1;
        Engine.RunFrames(2);
        var circle = grader.Joints[2];
        Assert.True(circle.Speed() > 0);
        circle.GetController<RangeController>().Range = new RangeReal(-1, 1);
        Assert.True(controller.IsCircleRotationActive);
        circle.Native().setCurrentAngle(2);
        Assert.False(controller.IsCircleRotationActive);
        circle.Native().setCurrentAngle(0);
        Assert.True(grader.Joints[4].Speed() < 0 && grader.Joints[5].Speed() < 0);

        controller.NormalizedCircleRotationSpeedCmd = -1;
        Engine.RunFrame();
        Assert.True(circle.Lock().Enable);
        Engine.RunFrame();
        Assert.True(circle.Speed() < 0 && !circle.Lock().Enable);

        controller.NormalizedArticulationAutoCenterCmd = true;
        Engine.RunFrame();
        Assert.True(grader.Joints[3].Lock().Enable);
        Assert.Equal(0, grader.Joints[3].Lock().Position);
    }
}
