/*
 * Builds a low-profile wheel loader with the shared WheelLoader helper and adds its input manager
 * last. The tests check that mock cabin inputs reach the drive train, steering, boom and bucket.
 * They also check that the gearbox keeps its gear within range while the lever sets the direction.
 */
using Mock;
using UnityEngine;
using VehicleDynamics;
using Xunit;

public class LowProfileTests
{
    static WheelLoader<MockLowProfileInput, LPR2900GearBox> Loader()
    {
        // No vehicle is requested, so the drive train's ignition is enabled directly and Key stays
        // null.
        var loader = new WheelLoader<MockLowProfileInput, LPR2900GearBox>();
        loader.Dynamics.AddComponent<LowProfileInputManager>();
        return loader;
    }

    [Fact]
    public void CabinControlsReachDriveTrainControllerAndGearbox()
    {
        var loader = Loader();
        var input = loader.Input;
        input.externalInputsEnabled = true;
        Engine.RunFrame();
        Assert.False(loader.GearBox.clutch.isEngaged());

        input.Ignition = true;
        input.Throttle = 0.6f;
        input.FrontBrake = 0.5f;
        input.Steer = 0.5f;
        input.Boom = 0.5f;
        input.Bucket = 1;
        input.Parking = true;
        Engine.RunFrames(2);
        Assert.True(loader.GearBox.clutch.isEngaged());
        Assert.True(loader.DriveTrain.IsEngineStarted());
        Assert.Equal(0.6, loader.DriveTrain.CombustionEngine().getThrottle(), 3);
        // Pedal 0.5 sets the back-left brake limit to 0.5 × 250000 = 125000.
        Assert.Equal(125000, loader.BrakeMotor("_backLeftBrakeHinge").getForceRange().upper(), 1);
        Assert.True(loader.DriveTrain.Get<bool>("handBrake"));
        // Steer 0.5 maps to +0.5 × 40° ≈ 0.349 rad, with the opposite sign to the dumper.
        Assert.Equal(0.5 * agx.agxSWIG.degreesToRadians(40), loader.Steer.Lock().Position, 3);
        Assert.Equal(2.0f, loader.Boom.Speed(), 3);
        Assert.Equal(0.8f, loader.Bucket.Speed(), 3);

        input.EventGearShift(LPR2900GearBox.LeverGears.F);
        input.EventDesireGearUp();
        Assert.Equal(2.2, loader.GearBox.gear.getGearRatio(), 3);
    }

    [Fact]
    public void GearsStayWithinTheBoxAndTheLeverSetsTheDirection()
    {
        var loader = Loader();
        Engine.RunFrame();
        var gearBox = loader.GearBox;
        gearBox.LeverGearChanged(LPR2900GearBox.LeverGears.R);
        gearBox.DesiredGearDown();
        Assert.Equal(1, gearBox.CurrentGear);
        Assert.Equal(-4.0, gearBox.gear.getGearRatio(), 3);
        // From gear 1, six steps up stop at gear 4, the top, with ratio -0.8 in reverse.
        for (int i = 0; i < 6; i++) gearBox.DesiredGearUp();
        Assert.Equal(4, gearBox.CurrentGear);
        Assert.Equal(-0.8, gearBox.gear.getGearRatio(), 3);
        gearBox.LeverGearChanged(LPR2900GearBox.LeverGears.N);
        Assert.Equal(0, gearBox.gear.getGearRatio());
        // Neutral zeroes the ratio, and forward brings back gear 4 with the sign flipped to 0.8.
        gearBox.LeverGearChanged(LPR2900GearBox.LeverGears.F);
        Assert.Equal(0.8, gearBox.gear.getGearRatio(), 3);
    }
}
