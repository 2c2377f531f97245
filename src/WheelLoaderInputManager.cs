/*
 * Maps a MockWheelLoaderInput onto a wheel loader's drivetrain, controller, gearbox, throttle and
 * brakes. Continuous values go through Update each frame, and discrete actions arrive through
 * input events. Start caches six sibling components and subscribes fifteen handlers covering gear
 * shifting, throttle lock, floating mode and boom and bucket kickout; OnDestroy removes the same
 * fifteen. While externalInputsEnabled is set, Update writes throttle and brake into XEThrottle
 * and XEBrakes, steering, bucket and boom into the controller, and clutch and ignition into the
 * drivetrain.
 */
using UnityEngine;
using Mock;
using VehicleDynamics;
using VehicleDynamics.AGX;

/// <summary>
/// No RequireComponent attribute is declared here, so all six components must already be on the
/// GameObject when Start runs.
/// </summary>
public class WheelLoaderInputManager : MonoBehaviour
{
    MockWheelLoaderInput wheelLoaderInput;
    WheelLoaderDriveTrain wheelLoaderDriveTrain;
    WheelLoaderXEController wheelLoaderController;
    XEGearBox gearBox;

    XEThrottle throttle;
    XEBrakes brakes;

    private void Start()
    {
        wheelLoaderInput = GetComponent<MockWheelLoaderInput>();
        wheelLoaderDriveTrain = GetComponent<WheelLoaderDriveTrain>();
        wheelLoaderController = GetComponent<WheelLoaderXEController>();
        gearBox = GetComponent<XEGearBox>();
        throttle = GetComponent<XEThrottle>();
        brakes = GetComponent<XEBrakes>();


        wheelLoaderInput.EventGearUp += GearUp;
        wheelLoaderInput.EventGearDown += GearDown;
        wheelLoaderInput.EventLeverGearShift += LeverGearShift;
        wheelLoaderInput.EventProgressiveGearUp += ProgressiveGearUp;
        wheelLoaderInput.EventProgressiveGearDown += ProgressiveGearDown;
        wheelLoaderInput.EventToogleThrottleLocked += ToogleThrottleLocked;
        wheelLoaderInput.EventFloatingModeEnableToogle += ToogleFloatingMode;

        wheelLoaderInput.EventKickoutBoomButtonToogle += KickoutBoomButtonToogle;
        wheelLoaderInput.EventKickoutBoomSavePos += KickoutBoomSavePos;
        wheelLoaderInput.EventKickoutBoomTopModeActive += KickoutBoomTopModeActive;
        wheelLoaderInput.EventKickoutBoomBottomModeActive += KickoutBoomBottomModeActive;

        wheelLoaderInput.EventKickoutBucketButtonToogle += KickoutBucketButtonToogle;
        wheelLoaderInput.EventKickoutBucketSavePos += KickoutBucketSavePos;
        wheelLoaderInput.EventKickoutBucketTopModeActive += KickoutBucketTopModeActive;
        wheelLoaderInput.EventKickoutBucketBottomModeActive += KickoutBucketBottomModeActive;


    }

    // Update is called once per frame
    void Update()
    {
        if (wheelLoaderInput.externalInputsEnabled)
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
        // Only starts the engine, with no gearbox or clutch call before it; this repeats while
        // Ignition is true and IsEngineStarted is false.
        if (wheelLoaderInput.Ignition && !wheelLoaderDriveTrain.IsEngineStarted())
        {
            wheelLoaderDriveTrain.StartEngine(true);
        }
    }

    private void UpdateThrottle()
    {
        // Throttle and brake are written as properties on their own components rather than through
        // drivetrain setters.
        throttle.NormalizedThrottle = wheelLoaderInput.Throttle;
    }

    /// <summary>
    /// Update the Brakes from the Devices
    /// </summary>
    private void UpdateBrakes()
    {
        brakes.NormalizedBrake = wheelLoaderInput.FrontBrake;
    }

    /// <summary>
    /// Update the Steering from the Devices
    /// </summary>
    private void UpdateSteer()
    {
        // Steer is passed with its sign unchanged.
        wheelLoaderController.SetSteer(wheelLoaderInput.Steer);
    }

    /// <summary>
    /// Update the Clutch
    /// </summary>
    private void UpdateClutch()
    {
        wheelLoaderDriveTrain.SetClutch(wheelLoaderInput.Clutch);
    }

    /// <summary>
    /// Update the bucket from the Device
    /// </summary>
    private void UpdateBucket()
    {
        wheelLoaderController.SetBucket(wheelLoaderInput.Bucket);
    }

    private void UpdateBoom()
    {
        wheelLoaderController.SetBoom(wheelLoaderInput.Boom);
    }

    private void UpdateParking()
    {
        // The Parking input drives the parking brake on XEBrakes, not on the drivetrain.
        brakes.ParkingBrake = wheelLoaderInput.Parking;
    }

    public void GearUp()
    {
        // GearUp/GearDown and the Progressive variants are separate gearbox calls, and each event
        // maps to exactly one of them.
        gearBox.GearUp();
    }

    public void GearDown()
    {
        gearBox.GearDown();
    }

    private void ProgressiveGearDown()
    {
        gearBox.ProgressiveGearDown();
    }

    private void ProgressiveGearUp()
    {
        gearBox.ProgressiveGearUp();
    }


    /// <summary>
    /// Maps the lever's R, N and F positions to the matching gearbox mode; any other value leaves
    /// the gearbox unchanged.
    /// </summary>
    private void LeverGearShift(XEGearBox.LeverGears gear)
    {
        switch (gear)
        {
            case XEGearBox.LeverGears.R:
                gearBox.SetRMode();
                break;
            case XEGearBox.LeverGears.N:
                gearBox.SetNMode();
                break;
            case XEGearBox.LeverGears.F:
                gearBox.SetFMode();
                break;
        }
    }

    private void ToogleThrottleLocked()
    {

        // Reads IsThrottleLocked and calls the opposite method, so each event flips the lock.
        if(throttle.IsThrottleLocked)
            throttle.UnlockThrottle();
        else 
            throttle.LockThrottle();

    }

    private void ToogleFloatingMode()
    {
        // Sends the negation of the current floating-mode state, so repeated events alternate
        // between on and off.
        wheelLoaderController.FloatingModeEnabled(!wheelLoaderController.IsFloatingModeEnabled());
    }

    private void KickoutBoomButtonToogle()
    {
        // The boom and bucket kickout buttons follow the same read-and-negate pattern, while the
        // top, bottom and save-position handlers forward directly to the controller.
        wheelLoaderController.SetKickoutBoomButtonActive(!wheelLoaderController.KickoutBoomButtonActive);
    }
    private void KickoutBoomTopModeActive()
    {
        wheelLoaderController.ActivateKickoutBoomTopOrFloatingMode();
    }

    private void KickoutBoomBottomModeActive()
    {
        wheelLoaderController.ActivateKickoutBoomBottomMode();
    }

    private void KickoutBoomSavePos()
    {
        wheelLoaderController.SaveKickoutBoomPos();
    }

    private void KickoutBucketButtonToogle()
    {
        wheelLoaderController.SetKickoutBucketButtonActive(!wheelLoaderController.KickoutBucketButtonActive);
    }

    private void KickoutBucketTopModeActive()
    {
        wheelLoaderController.ActivateKickoutBucketTopOrFloatingMode();
    }

    private void KickoutBucketBottomModeActive()
    {
        wheelLoaderController.ActivateKickoutBucketBottomMode();
    }

    private void KickoutBucketSavePos()
    {
        wheelLoaderController.SaveKickoutBucketPos();
    }

    void OnDestroy()
    {
        try
        {
            // A null wheelLoaderInput, when Start never ran, throws on the first line; the catch
            // prints the exception and the remaining unsubscribes are skipped.
            wheelLoaderInput.EventGearUp -= GearUp;
            wheelLoaderInput.EventGearDown -= GearDown;
            wheelLoaderInput.EventLeverGearShift -= LeverGearShift;
            wheelLoaderInput.EventProgressiveGearUp -= ProgressiveGearUp;
            wheelLoaderInput.EventProgressiveGearDown -= ProgressiveGearDown;
            wheelLoaderInput.EventToogleThrottleLocked -= ToogleThrottleLocked;
            wheelLoaderInput.EventFloatingModeEnableToogle -= ToogleFloatingMode;

            wheelLoaderInput.EventKickoutBoomButtonToogle -= KickoutBoomButtonToogle;
            wheelLoaderInput.EventKickoutBoomSavePos -= KickoutBoomSavePos;
            wheelLoaderInput.EventKickoutBoomTopModeActive -= KickoutBoomTopModeActive;
            wheelLoaderInput.EventKickoutBoomBottomModeActive -= KickoutBoomBottomModeActive;

            wheelLoaderInput.EventKickoutBucketButtonToogle -= KickoutBucketButtonToogle;
            wheelLoaderInput.EventKickoutBucketSavePos -= KickoutBucketSavePos;
            wheelLoaderInput.EventKickoutBucketTopModeActive -= KickoutBucketTopModeActive;
            wheelLoaderInput.EventKickoutBucketBottomModeActive -= KickoutBucketBottomModeActive;
        }
        catch (System.Exception e)
        {
            print("WheelLoaderInputManager destroyed " + e);
        }
    }
}
