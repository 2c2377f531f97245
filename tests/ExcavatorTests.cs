/*
 * Builds an excavator in code on Host constraints and drives it through the mock input. The input
 * manager is chosen by type, so the same checks run for the tracked and the wheeled managers.
 * Drive is the shared scenario: ignition, track and arm inputs, throttle and the gear-mode toggle.
 * Other tests cover the track brakes and the rabbit/turtle toggle. The shovel particle effects are
 * tested on their own, without an Excavator. Gear and Clutch reach private drive-train fields by
 * reflection through Host.
 */
using AGXUnity;
using Mock;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics;
using VehicleDynamics.AGX;
using Xunit;

public class ExcavatorTests
{
    class Excavator
    {
        public MockExcavatorInput Input;
        public ExcavatorDriveTrain DriveTrain;
        public ExcavatorGearBox GearBox;
        public Constraint Left, Right, Swing, Boom, Stick, Bucket;

        /// <summary>
        /// The input manager type is added first. The mock input, gearbox, drive train and
        /// controller are then fetched with GetComponent, so they must come with it or the chained
        /// Set calls throw on null.
        /// </summary>
        public Excavator(System.Type inputManager)
        {
            SceneManager.LoadScene("test_scene");
            var root = new GameObject("Excavator");
            var dynamics = new GameObject("Dynamics");
            dynamics.transform.SetParent(root.transform);
            dynamics.AddComponent(inputManager);
            Input = dynamics.GetComponent<MockExcavatorInput>();
            GearBox = dynamics.GetComponent<ExcavatorGearBox>();
            DriveTrain = dynamics.GetComponent<ExcavatorDriveTrain>().Prefab()
                .Set("_leftHinges", new[] { Left = Host.Constraint(root.transform, "Left") })
                .Set("_rightHinges", new[] { Right = Host.Constraint(root.transform, "Right") });
            DriveTrain.IgnitionEnabled = true;
            dynamics.GetComponent<ExcavatorController>()
                .Set("swingHinge", Swing = Host.Constraint(root.transform, "Swing"))
                .Set("boomPrismatic", Boom = Host.Constraint(root.transform, "Boom", ConstraintType.Prismatic))
                .Set("stickPrismatic", Stick = Host.Constraint(root.transform, "Stick", ConstraintType.Prismatic))
                .Set("bucketPrismatic", Bucket = Host.Constraint(root.transform, "Bucket", ConstraintType.Prismatic));
            Input.externalInputsEnabled = true;
        }

        /// <summary>
        /// side names a drive-train field ("_left" or "_right"), and its gear and clutch are read
        /// from that object's own fields.
        /// </summary>
        public agxDriveTrain.Gear Gear(string side) => DriveTrain.Get<object>(side).Get<agxDriveTrain.Gear>("gear");
        public agxDriveTrain.DryClutch Clutch(string side) => DriveTrain.Get<object>(side).Get<agxDriveTrain.DryClutch>("clutch");
    }

    static void Drive(Excavator excavator)
    {
        var input = excavator.Input;
        input.Ignition = true;
        Engine.RunFrame();
        Assert.True(excavator.DriveTrain.IsEngineStarted());
        // With ignition on and both tracks idle, the left brake motor is enabled.
        Assert.True(excavator.Left.Native().getMotor1D().getEnable());

        // Track inputs of +0.5 and -0.5 give gear ratios +1 and -1, engage both clutches and
        // release the left brake. Each arm input sets the sign of its joint's target speed, and
        // GearWheel 0.7 becomes the throttle.
        input.LeftTrack = 0.5f;
        input.RightTrack = -0.5f;
        input.Swing = 1;
        input.Boom = -1;
        input.Stick = 1;
        input.Bucket = 1;
        input.GearWheel = 0.7f;
        Engine.RunFrame();
        Assert.Equal(1, excavator.Gear("_left").getGearRatio());
        Assert.Equal(-1, excavator.Gear("_right").getGearRatio());
        Assert.True(excavator.Clutch("_left").isEngaged() && excavator.Clutch("_right").isEngaged());
        Assert.False(excavator.Left.Native().getMotor1D().getEnable());
        Assert.True(excavator.Swing.Speed() > 0);
        Assert.True(excavator.Boom.Speed() < 0);
        Assert.True(excavator.Stick.Speed() > 0 && excavator.Bucket.Speed() > 0);
        Assert.Equal(0.7, excavator.DriveTrain.CombustionEngine().getThrottle(), 3);

        // The mode is read back without another frame being run.
        input.EventGearModeChanged();
        Assert.Equal(AngularSpeedMode.RABBIT, excavator.GearBox.CurrentMode);
    }

    [Fact]
    public void ExcavatorOnTracksDrivesSwingsAndDigs() => Drive(new Excavator(typeof(ExcavatorInputManager)));

    [Fact]
    public void ExcavatorOnWheelsDrivesSwingsAndDigs() => Drive(new Excavator(typeof(ExcavatorWheelsInputManager)));

    [Fact]
    public void TracksBrakeOnlyWhenBothAreStillAndEachSideFollowsItsInput()
    {
        var excavator = new Excavator(typeof(ExcavatorInputManager));
        // Only the right track moves, and the left brake stays off because braking needs both
        // sides still. Only the right clutch engages, with ratio -1.
        excavator.Input.RightTrack = -0.2f;
        Engine.RunFrame();
        Assert.False(excavator.Left.Native().getMotor1D().getEnable());
        Assert.False(excavator.Clutch("_left").isEngaged());
        Assert.True(excavator.Clutch("_right").isEngaged());
        Assert.Equal(-1, excavator.Gear("_right").getGearRatio());

        // Once both inputs are 0, the right brake engages with limit 250000 and its clutch opens.
        excavator.Input.RightTrack = 0;
        Engine.RunFrame();
        var brake = excavator.Right.Native().getMotor1D();
        Assert.True(brake.getEnable());
        Assert.Equal(250000, brake.getForceRange().upper(), 1);
        Assert.False(excavator.Clutch("_right").isEngaged());
    }

    [Fact]
    public void GearModeEventTogglesRabbitAndTurtle()
    {
        var excavator = new Excavator(typeof(ExcavatorInputManager));
        // TURTLE is the mode after the first frame, and each event flips it.
        Engine.RunFrame();
        Assert.Equal(AngularSpeedMode.TURTLE, excavator.GearBox.CurrentMode);
        excavator.Input.EventGearModeChanged();
        Assert.True(excavator.GearBox.IsRabbitModeActive());
        excavator.Input.EventGearModeChanged();
        Assert.Equal(AngularSpeedMode.TURTLE, excavator.GearBox.CurrentMode);
    }

    [Fact]
    public void LoadingEffectsStartWithTheFirstParticlesAndTheFrontPlaysWhenLoadIsLost()
    {
        // The effects manager gets its own detector, controller and three particle systems on one
        // bucket object.
        SceneManager.LoadScene("mine");
        var bucket = new GameObject("Bucket");
        var detector = bucket.AddComponent<ShovelParticlesDetector>();
        ParticleSystem Fx(string name) => new GameObject(name).AddComponent<ParticleSystem>();
        var (front, smoke, ambient) = (Fx("Front"), Fx("StonesSmoke"), Fx("Ambient"));
        var fx = bucket.AddComponent<ExcavatorShovelFXParticlesManager>()
            .Set("particlesDetector", detector).Set("excavatorController", bucket.AddComponent<ExcavatorController>())
            .Set("fxPaticlesShovelFront", front).Set("fxPaticlesShovelStonesSmoke", smoke).Set("fxPaticlesShovelAmbiental", ambient);
        fx.fxPaticlesEnable = true;
        Engine.RunFrame();

        // A mass of 4 starts the smoke and ambient effects but not the front one; dropping to 2
        // starts the front.
        detector.CallOnMassVariation(4);
        Assert.True(smoke.isEmitting && ambient.isEmitting);
        Assert.False(front.isEmitting);
        detector.CallOnMassVariation(2);
        Assert.True(front.isEmitting);
    }
}
