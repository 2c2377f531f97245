/*
 * Drives a WheelLoader with a MockWheelLoaderInput and an XEGearBox through its input fields and
 * events. The tests check engine throttle, brake motors, gear ratios, attachment speeds, the
 * hydraulic lock, kickout and floating mode. Built with the vehicle flag, the loader also exposes
 * an ignition key, a controller and a hydraulic lock that take commands directly.
 */
using AGXUnity;
using Mock;
using UnityEngine;
using VehicleDynamics;
using Xunit;

public class WheelLoaderTests
{
    /// <summary>
    /// Tests that use Key, Controller or HydraulicLock pass true here and run a frame before
    /// turning the key.
    /// </summary>
    static WheelLoader<MockWheelLoaderInput, XEGearBox> Loader(bool vehicle = false)
    {
        var loader = new WheelLoader<MockWheelLoaderInput, XEGearBox>(vehicle);
        loader.Dynamics.AddComponent<WheelLoaderInputManager>();
        return loader;
    }

    [Fact]
    public void DrivingReachesEngineBrakesAndGearbox()
    {
        var loader = Loader();
        var input = loader.Input;
        // Tests that set input fields directly enable external inputs before doing so.
        input.externalInputsEnabled = true;
        input.Ignition = true;
        input.Throttle = 0.8f;
        input.FrontBrake = 0.5f;
        Engine.RunFrames(3);
        Assert.True(loader.DriveTrain.IsEngineStarted());
        // The engine throttle reads half the input: 0.8 gives 0.4.
        Assert.Equal(0.4, loader.DriveTrain.CombustionEngine().getThrottle(), 3);
        // A front brake input of 0.5 engages the back left brake motor with an upper force of
        // 125000, while the front left one stays disabled.
        var back = loader.BrakeMotor("_backLeftBrakeHinge");
        Assert.True(back.getEnable());
        Assert.Equal(125000, back.getForceRange().upper(), 1);
        Assert.False(loader.BrakeMotor("_frontLeftBrakeHinge").getEnable());

        // After the throttle lock is toggled, the engine reads 0.8 even with the input at 0, not
        // the 0.4 seen before.
        input.EventToogleThrottleLocked();
        input.Throttle = 0;
        input.FrontBrake = 0;
        Engine.RunFrames(2);
        Assert.Equal(0.8, loader.DriveTrain.CombustionEngine().getThrottle(), 3);

        // Parking raises the back brake's upper force from 125000 to 500000.
        input.Parking = true;
        Engine.RunFrames(3);
        Assert.True(back.getEnable());
        Assert.Equal(500000, back.getForceRange().upper(), 1);

        // Ratios are read straight after each event with no frame run, so shifts take effect at
        // once. Lever F gives 4.0 and up gives 2.2. Lever R keeps that gear reversed at -2.2. Up,
        // up, then progressive down gives -1.3. Down, progressive up, up, up gives -0.8. Neutral
        // gives 0.
        var gear = loader.GearBox.gear;
        Assert.Equal(0, gear.getGearRatio());
        input.EventLeverGearShift(XEGearBox.LeverGears.F);
        Assert.Equal(4.0, gear.getGearRatio(), 3);
        input.EventGearUp();
        Assert.Equal(2.2, gear.getGearRatio(), 3);
        input.EventLeverGearShift(XEGearBox.LeverGears.R);
        Assert.Equal(-2.2, gear.getGearRatio(), 3);
        input.EventGearUp();
        input.EventGearUp();
        input.EventProgressiveGearDown();
        Assert.Equal(-1.3, gear.getGearRatio(), 3);
        input.EventGearDown();
        input.EventProgressiveGearUp();
        input.EventGearUp();
        input.EventGearUp();
        Assert.Equal(-0.8, gear.getGearRatio(), 3);
        input.EventLeverGearShift(XEGearBox.LeverGears.N);
        Assert.Equal(0, gear.getGearRatio());
    }

    [Fact]
    public void AttachmentsFollowInputAndStopOnTheHydraulicLock()
    {
        var loader = Loader();
        var input = loader.Input;
        input.externalInputsEnabled = true;
        input.Boom = 0.5f;
        input.Bucket = -0.5f;
        input.Steer = 0.5f;
        Engine.RunFrames(2);
        // A boom input of 0.5 gives a speed of 2.0 and a bucket input of -0.5 gives -0.4. A steer
        // input of 0.5 sets the steering lock to -0.5 times 40 degrees in radians, with the
        // opposite sign to the input.
        Assert.Equal(2.0f, loader.Boom.Speed(), 3);
        Assert.Equal(-0.4f, loader.Bucket.Speed(), 3);
        Assert.Equal(-0.5 * agx.agxSWIG.degreesToRadians(40), loader.Steer.Lock().Position, 3);

        // The second loader takes its boom command through the controller instead of the input.
        loader = Loader(vehicle: true);
        Engine.RunFrame();
        loader.Key.State = IgnitionState.On;
        loader.Controller.NormalizedBoomSpeedCmd = 0.5f;
        Engine.RunFrames(3);
        Assert.Equal(2.0f, loader.Boom.Speed(), 3);
        // With the hydraulic lock on, the reversed command is ignored and the boom keeps its
        // earlier speed of 2.0.
        loader.HydraulicLock.IsLocked = true;
        loader.Controller.NormalizedBoomSpeedCmd = -0.5f;
        Engine.RunFrames(2);
        Assert.Equal(2.0f, loader.Boom.Speed(), 3);
    }

    [Fact]
    public void KickoutSavesTopAndBottomAndDrivesThereThenStops()
    {
        var loader = Loader(vehicle: true);
        var input = loader.Input;
        // The saved positions below, 28.65 and -5.73, lie inside these boom limits of -40 to 40
        // and bucket limits of -50 to 50.
        loader.Boom.GetController<RangeController>().Range = new RangeReal(2, 4);
        loader.Controller.Set("_boomMinValue", -40f).Set("_boomMaxValue", 40f)
            .Set("bucketMinValueCurve", new AnimationCurve(new Keyframe(0, -50)))
            .Set("bucketMaxValueCurve", new AnimationCurve(new Keyframe(0, 50)));
        Engine.RunFrame();
        loader.Key.State = IgnitionState.On;
        Engine.RunFrames(2);

        input.EventKickoutBoomButtonToogle();
        input.EventKickoutBucketButtonToogle();
        // A saved position is the hinge angle in degrees with its sign flipped. At -0.5 rad,
        // -28.65 degrees, the first save stores the top as 28.65. At 0.1 rad, 5.73 degrees, the
        // second boom save stores the bottom as -5.73.
        loader.BoomHinge.Native().setCurrentAngle(-0.5);
        loader.BucketHinge.Native().setCurrentAngle(-0.5);
        input.EventKickoutBoomSavePos();
        input.EventKickoutBucketSavePos();
        Assert.Equal(28.65f, loader.Controller.KickoutBoomTopPosSaved, 2);
        Assert.Equal(28.65f, loader.Controller.KickoutBucketTopPosSaved, 2);
        loader.BoomHinge.Native().setCurrentAngle(0.1);
        input.EventKickoutBoomSavePos();
        Assert.Equal(-5.73f, loader.Controller.KickoutBoomBottomPosSaved, 2);

        loader.BoomHinge.Native().setCurrentAngle(0);
        loader.BucketHinge.Native().setCurrentAngle(0);
        // From angle 0, top mode drives the boom and bucket at 0.35 with the locks off. Once the
        // hinges reach the saved -0.5, the locks engage and top mode clears.
        input.EventKickoutBoomTopModeActive();
        input.EventKickoutBucketTopModeActive();
        Engine.RunFrame();
        Assert.Equal(0.35f, loader.Boom.Speed(), 3);
        Assert.Equal(0.35f, loader.Bucket.Speed(), 3);
        Assert.False(loader.Boom.Lock().Enable);

        loader.BoomHinge.Native().setCurrentAngle(-0.5);
        loader.BucketHinge.Native().setCurrentAngle(-0.5);
        Engine.RunFrames(2);
        Assert.True(loader.Boom.Lock().Enable);
        Assert.True(loader.Bucket.Lock().Enable);
        Assert.False(loader.Controller.KickoutBoomTopModeActive);

        // Bottom mode then drives the boom toward its saved bottom at -0.35.
        input.EventKickoutBoomBottomModeActive();
        Engine.RunFrame();
        Assert.Equal(-0.35f, loader.Boom.Speed(), 3);
    }

    [Fact]
    public void FloatingModeFreesTheBoomUntilItIsRaised()
    {
        var loader = Loader(vehicle: true);
        Engine.RunFrame();
        loader.Key.State = IgnitionState.On;
        Engine.RunFrames(2);

        // Floating mode with a lowering command disables the boom's speed controller, range
        // controller and lock together. A raising command of 1 ends floating mode and re-enables
        // both controllers.
        loader.Input.EventFloatingModeEnableToogle();
        loader.Controller.NormalizedBoomSpeedCmd = -1;
        Engine.RunFrames(2);
        Assert.True(loader.Controller.FloatingMode);
        Assert.False(loader.Boom.GetController<TargetSpeedController>().Enable);
        Assert.False(loader.Boom.GetController<RangeController>().Enable);
        Assert.False(loader.Boom.Lock().Enable);

        loader.Controller.NormalizedBoomSpeedCmd = 1;
        Engine.RunFrame();
        Assert.False(loader.Controller.FloatingMode);
        Assert.True(loader.Boom.GetController<TargetSpeedController>().Enable);
        Assert.True(loader.Boom.GetController<RangeController>().Enable);
    }
}
