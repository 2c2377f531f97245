/*
 * Connects a MockLowProfileInput to a wheel-loader drivetrain, a WheelLoaderXEController and an
 * LPR2900GearBox on the same GameObject. Start caches these and subscribes four input events for
 * lever gear, gear up, gear down and throttle, and OnDestroy removes the same four. While
 * externalInputsEnabled is set, Update forwards ignition, throttle, steering, clutch, brake,
 * bucket, boom and parking values each frame in that order.
 */
using Mock;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.AGX;

[RequireComponent(typeof(MockLowProfileInput))]
[RequireComponent(typeof(WheelLoaderDriveTrain))]
[RequireComponent(typeof(WheelLoaderXEController))]

public class LowProfileInputManager : MonoBehaviour
{
    MockLowProfileInput lowProfileInput;
    WheelLoaderDriveTrain wheelLoaderDriveTrain;
    WheelLoaderXEController lowProfileController;
    /// <summary>
    /// Fetched with GetComponent in Start like the others, but unlike them LPR2900GearBox is not
    /// among the RequireComponent types above.
    /// </summary>
    LPR2900GearBox gearBox;

    private void Start()
    {
        lowProfileInput = GetComponent<MockLowProfileInput>();
        wheelLoaderDriveTrain = GetComponent<WheelLoaderDriveTrain>();
        lowProfileController = GetComponent<WheelLoaderXEController>();
        gearBox = GetComponent<LPR2900GearBox>();

        lowProfileInput.EventGearShift += LeverGearChanged;
        lowProfileInput.EventDesireGearUp += DesireGearUp;
        lowProfileInput.EventDesireGearDown += DesireGearDown;
        lowProfileInput.EventThrottleDown += ToogleThrottleCap;

    }

    // Update is called once per frame
    void Update()
    {
        if(lowProfileInput.externalInputsEnabled)
        {
            UpdateIgnition();
            UpdateThrottle();
            UpdateSteer();
            UpdateClutch();
            UpdateBrakes();
            UpdateBucket();
            UpdateBoom();
            UpdateParking();
        }
            
    }

    private void UpdateIgnition()
    {
        if (lowProfileInput.Ignition && !wheelLoaderDriveTrain.IsEngineStarted())
        {
            // The gearbox clutch is released before StartEngine; this repeats every frame while
            // Ignition is on and IsEngineStarted is false.
            gearBox.ClucthReleased();
            wheelLoaderDriveTrain.StartEngine(true);
        }
    }

    private void UpdateThrottle()
    {
        wheelLoaderDriveTrain.SetThrottle(lowProfileInput.Throttle);
    }

    /// <summary>
    /// Update the Brakes from the Devices
    /// </summary>
    private void UpdateBrakes()
    {
        // FrontBrake is the only brake input and goes straight to the drivetrain's SetBrake.
        wheelLoaderDriveTrain.SetBrake(lowProfileInput.FrontBrake);
    }

    /// <summary>
    /// Update the Steering from the Devices
    /// </summary>
    private void UpdateSteer()
    {
        // Steering is negated: a Steer of 0.3 reaches SetSteer as -0.3.
        lowProfileController.SetSteer(-lowProfileInput.Steer);
    }

    /// <summary>
    /// Update the Clutch
    /// </summary>
    private void UpdateClutch()
    {
        wheelLoaderDriveTrain.SetClutch(lowProfileInput.Clutch);
    }

    /// <summary>
    /// Update the bucket from the Device
    /// </summary>
    private void UpdateBucket()
    {
        lowProfileController.SetBucket(lowProfileInput.Bucket);
    }

    private void UpdateBoom()
    {
        lowProfileController.SetBoom(lowProfileInput.Boom);
    }

    private void UpdateParking()
    {
        wheelLoaderDriveTrain.SetHandBrake(lowProfileInput.Parking);
    }

    public void DesireGearUp()
    {
        // Gear requests are forwarded unchanged to the gearbox.
        gearBox.DesiredGearUp();
    }


    public void DesireGearDown()
    {
        gearBox.DesiredGearDown();
    }

    public void LeverGearChanged(LPR2900GearBox.LeverGears gear)
    {
        gearBox.LeverGearChanged(gear);
    }

    public void ToogleThrottleCap()
    {

    }

    void OnDestroy()
    {
        // Throws if Start never ran and lowProfileInput is null; the catch prints the exception.
        try
        {
  
            lowProfileInput.EventGearShift -= LeverGearChanged;
            lowProfileInput.EventDesireGearUp -= DesireGearUp;
            lowProfileInput.EventDesireGearDown -= DesireGearDown;
            lowProfileInput.EventThrottleDown -= ToogleThrottleCap;
        }
        catch (System.Exception e)
        {
            print("DumperInputManger destroyed " + e);
        }
    }
}
