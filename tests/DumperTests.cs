/*
 * Builds a dumper in code, wiring its drive train, brakes, steering and hoist to constraints from
 * Host, then drives it through the mock input and checks what reaches the native motors, lock
 * controllers and gearbox. Each test makes a new Dumper, which loads the scene before creating any
 * object. Inputs are set, frames are run, and the asserts read results back through Host's
 * reflection and constraint helpers.
 */
using AGXUnity;
using Mock;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics;
using VehicleDynamics.AGX;
using VehicleDynamics.ComponentBasedModel;
using Xunit;

public class DumperTests
{
    /// <summary>
    /// Fields are fetched with GetComponent after DumperInputManager is added, so the setup relies
    /// on that component leaving the mock input, gearbox, brakes, controller and drive train on the
    /// same object. If one is missing, the chained Set call throws on null.
    /// </summary>
    class Dumper
    {
        public MockDumperInput Input;
        public DumperDrivetrain DriveTrain;
        public DumperBrakes Brakes;
        public Dumper775GearBox GearBox;
        public Constraint FrontLeft, RearLeft, SteerLeft, SteerRight, Hoist;
        public RigidBody Body;

        public Dumper()
        {
            SceneManager.LoadScene("mine");
            var root = new GameObject("Caterpillar775G");
            root.AddComponent<Vehicle>();
            root.AddComponent<IgnitionKey>();
            var dynamics = new GameObject("Dynamics");
            dynamics.transform.SetParent(root.transform);
            dynamics.AddComponent<DumperInputManager>();
            Input = dynamics.GetComponent<MockDumperInput>();
            GearBox = dynamics.GetComponent<Dumper775GearBox>();
            Brakes = dynamics.GetComponent<DumperBrakes>().Set("parameters", new DumperBrakesParametersScriptableObject());
            dynamics.GetComponent<DumperController>().Set("hoistPrismatic", Hoist = Host.Constraint(root.transform, "Hoist", ConstraintType.Prismatic));
            // Both steer constraints get two lock controllers, and the test reads the second one
            // for the wheel angle.
            dynamics.AddComponent<DumperSteerAGX>()
                .Set("consAngleLeftWheel", SteerLeft = Host.Constraint(root.transform, "SteerLeft", lockControllers: 2))
                .Set("consAngleRightWheel", SteerRight = Host.Constraint(root.transform, "SteerRight", lockControllers: 2));
            // Only the left hinge of each axle is kept in a field, and Front and Rear read that
            // hinge's motor as the brake.
            DriveTrain = dynamics.GetComponent<DumperDrivetrain>().Prefab()
                .Set("_bodyRigidbody", Body = dynamics.AddComponent<RigidBody>())
                .Set("_frontWheelHinges", new[] { FrontLeft = Host.Constraint(root.transform, "FrontLeft"), Host.Constraint(root.transform, "FrontRight") })
                .Set("_rearWheelHinges", new[] { RearLeft = Host.Constraint(root.transform, "RearLeft"), Host.Constraint(root.transform, "RearRight") });
            DriveTrain.IgnitionEnabled = true;
            Input.externalInputsEnabled = true;
            Engine.RunFrame();
        }

        public agx.Motor1D Front => FrontLeft.Native().getMotor1D();
        public agx.Motor1D Rear => RearLeft.Native().getMotor1D();
    }

    [Fact]
    public void CabinControlsDriveTheDumper()
    {
        var dumper = new Dumper();
        var input = dumper.Input;
        // The clutch is open until ignition is on and frames have run.
        Assert.False(dumper.GearBox.clutch.isEngaged());
        input.Ignition = true;
        input.Throttle = 0.7f;
        input.FrontBrake = 0.4f;
        input.Steer = 0.5f;
        input.Bucket = 1;
        Engine.RunFrames(3);
        Assert.True(dumper.GearBox.clutch.isEngaged());
        Assert.True(dumper.DriveTrain.IsEngineStarted());
        Assert.Equal(0.7, dumper.DriveTrain.CombustionEngine().getThrottle(), 3);
        // The FrontBrake pedal of 0.4 shows up on the rear motor as 0.4 × 250000 = 100000. The
        // front motor stays off until the front-brakes button is pressed.
        Assert.Equal(0.4 * 250000, dumper.Rear.getForceRange().upper(), 1);
        Assert.False(dumper.Front.getEnable());
        // Steer 0.5 maps to -0.5 × 40° ≈ -0.349 rad, with the sign inverted, on both steer
        // constraints.
        float steer = -0.5f * (float)agx.agxSWIG.degreesToRadians(40);
        Assert.Equal(steer, dumper.SteerLeft.GetComponents<LockController>()[1].Position, 3);
        Assert.Equal(steer, dumper.SteerRight.GetComponents<LockController>()[1].Position, 3);
        Assert.True(dumper.Hoist.Speed() > 0);

        input.Bucket = -1;
        input.EventFrontBrakesOnButtonDown();
        Engine.RunFrames(3);
        Assert.True(dumper.Hoist.Speed() < 0);
        Assert.True(dumper.Front.getEnable());

        // With parking on, the rear limit is 500000 whatever the 0.4 pedal asks for.
        input.Parking = true;
        Engine.RunFrames(2);
        Assert.Equal(500000, dumper.Rear.getForceRange().upper(), 1);

        // The lever and gear-up events act without a frame being run; D plus one step up gives
        // ratio 2.2.
        input.EventLeverGearShift(GearboxAutomaticGear.D);
        input.EventDesireGearUp();
        Assert.Equal(2.2, dumper.GearBox.gear.getGearRatio(), 3);
    }

    [Fact]
    public void RetarderArcAndEngineBrakeAddToTheRearAboveTheMinimumSpeed()
    {
        var dumper = new Dumper();
        var input = dumper.Input;
        input.Ignition = true;
        input.FrontBrake = 0.5f;
        input.ManualRetarder = 0.4f;
        // At rest the rear brake follows the pedal alone (0.5) and the retarder adds nothing.
        // Front stays 0 because the front brakes are off.
        Engine.RunFrames(2);
        Assert.Equal(0.5f, dumper.Brakes.RearBrake, 3);
        Assert.Equal(0, dumper.Brakes.FrontBrake);

        // Moving the body at 10 along z lets the 0.4 retarder count, raising the rear to 0.7 and
        // its force limit to 0.7 × 250000 = 175000.
        dumper.Body.Native.setVelocity(new agx.Vec3(0, 0, 10));
        Engine.RunFrame();
        Assert.Equal(0.7f, dumper.Brakes.RearBrake, 3);
        Assert.Equal(0.7 * 250000, dumper.Rear.getForceRange().upper(), 1);

        // With the RPM at 2400, the ARC button lifts the rear to 0.75.
        dumper.DriveTrain.CombustionEngine().setRPM(2400);
        input.EventARCButtonDown();
        Engine.RunFrame();
        Assert.Equal(0.75f, dumper.Brakes.RearBrake, 3);

        // With the engine brake on and the pedal released, 0.45 is left at the rear.
        input.EventEngineBrakeButtonDown();
        input.FrontBrake = 0;
        Engine.RunFrame();
        Assert.Equal(0.45f, dumper.Brakes.RearBrake, 3);

        // With front brakes on, pedal 0.3 goes to the front, and the rear reads 0.75, which is
        // 0.45 plus the same 0.3.
        input.EventFrontBrakesOnButtonDown();
        input.FrontBrake = 0.3f;
        Engine.RunFrame();
        Assert.Equal(0.3f, dumper.Brakes.FrontBrake, 3);
        Assert.Equal(0.75f, dumper.Brakes.RearBrake, 3);
    }

    [Fact]
    public void TheLeverPicksTheDirectionAndTheButtonsTheGear()
    {
        var dumper = new Dumper();
        var gearBox = dumper.GearBox;
        Assert.Equal(0, gearBox.gear.getGearRatio());
        gearBox.SetAutomaticMode(GearboxAutomaticGear.R);
        Assert.Equal(-4.0, gearBox.gear.getGearRatio(), 3);
        // Shifting down from gear 1 stays at gear 1.
        gearBox.ShiftSecuencialGear(-1);
        Assert.Equal(1, gearBox.CurrentGear);
        gearBox.SetAutomaticMode(GearboxAutomaticGear.D);
        // Five steps up in D end at ratio 0.8.
        for (int i = 0; i < 5; i++) gearBox.ShiftSecuencialGear(1);
        Assert.Equal(0.8, gearBox.gear.getGearRatio(), 3);
        gearBox.SetAutomaticMode(GearboxAutomaticGear.N);
        Assert.Equal(0, gearBox.gear.getGearRatio());
        // Releasing the clutch engages it even in neutral.
        gearBox.ClucthReleased();
        Assert.True(gearBox.clutch.isEngaged());
    }
}
