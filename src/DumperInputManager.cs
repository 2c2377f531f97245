/*
 * Relays operator input from a MockDumperInput on the same GameObject to the dumper's drivetrain,
 * brakes, controller and gearbox. Start caches the five sibling components and subscribes six
 * input events to gear and toggle handlers, and OnDestroy removes the same six. Each frame, while
 * the input exists and externalInputsEnabled is set, Update copies ignition, throttle, service
 * brake, steering, bucket, parking and manual retarder into their targets in a fixed order.
 * Discrete actions such as gear shifts and brake-mode toggles arrive only through the events, so
 * the per-frame path and the event path run independently.
 */
using Mock;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.AGX;

[RequireComponent(typeof(MockDumperInput))]
[RequireComponent(typeof(DumperDrivetrain))]
[RequireComponent(typeof(DumperController))]
[RequireComponent(typeof(Dumper775GearBox))]
[RequireComponent(typeof(DumperBrakes))]

public class DumperInputManager : MonoBehaviour
{
    /// <summary>
    /// Filled once in Start; the RequireComponent attributes above keep all five types on the
    /// GameObject, so each GetComponent call has a component to find.
    /// </summary>
    MockDumperInput dumperInput;
    DumperDrivetrain dumperDrivetrain;
    DumperBrakes dumperBrakes;
    DumperController dumperController;
    Dumper775GearBox gearBox;

    private void Start()
    {
        dumperInput = GetComponent<MockDumperInput>();
        dumperDrivetrain = GetComponent<DumperDrivetrain>();
        dumperBrakes = GetComponent<DumperBrakes>();
        dumperController = GetComponent<DumperController>();
        gearBox = GetComponent<Dumper775GearBox>();

        dumperInput.EventLeverGearShift += LeverGearChanged;
        dumperInput.EventDesireGearUp += DesireGearUp;
        dumperInput.EventDesireGearDown += DesireGearDown;
        dumperInput.EventARCButtonDown += ToogleARC;
        dumperInput.EventEngineBrakeButtonDown += ToogleEngineBrake;
        dumperInput.EventFrontBrakesOnButtonDown += ToogleFrontBrakes;

        print("DumperInputManager initialized.");

    }

    // Update is called once per frame
    void Update()
    {
        // Unity's bool conversion is false for a null or destroyed input, so nothing is written
        // once the input component is gone.
        if (dumperInput && dumperInput.externalInputsEnabled)
        {
            UpdateIgnition();
            UpdateThrottle();
            UpdateBrakes();
            UpdateSteer();
            UpdateBucket();
            UpdateParking();
            UpdateManualRetarder();
        }
            
    }

    private void UpdateIgnition()
    {
        // Runs on every frame where Ignition is set and the engine reports not started, and the
        // clutch release is always issued before StartEngine.
        if (dumperInput.Ignition && !dumperDrivetrain.IsEngineStarted())
        {
            gearBox.ClucthReleased();
            dumperDrivetrain.StartEngine(true);
        }
    }

    private void UpdateThrottle()
    {
        dumperDrivetrain.SetThrottle(dumperInput.Throttle);
    }

    /// <summary>
    /// Update the Brakes from the Devices
    /// </summary>
    private void UpdateBrakes()
    {
        dumperBrakes.SetServiceBrake(dumperInput.FrontBrake);
    }

    /// <summary>
    /// Update the Steering from the Devices
    /// </summary>
    private void UpdateSteer()
    {
        // The steering sign is inverted before it reaches the drivetrain: an input Steer of 0.4 is
        // sent as -0.4.
        dumperDrivetrain.SetSteering(-dumperInput.Steer);
    }

    /// <summary>
    /// Update the front brakes from the Devices
    /// </summary>
    private void UpdateFrontBrake()
    {
        dumperDrivetrain.SetFrontBrakes(dumperInput.FrontBrakeBool);
    }

    /// <summary>
    /// Update the bucket from the Device
    /// </summary>
    private void UpdateBucket()
    {
        dumperController.SetBucketValue(dumperInput.Bucket);
    }

    public void LeverGearChanged(GearboxAutomaticGear gear)
    {
        gearBox.SetAutomaticMode(gear);
    }

    public void DesireGearUp()
    {
        // Steps the sequential gear by +1; DesireGearDown sends -1 to the same call.
        gearBox.ShiftSecuencialGear(1);
    }
   

    public void DesireGearDown()
    {
        gearBox.ShiftSecuencialGear(-1);
    }


    private void UpdateParking()
    {
        dumperDrivetrain.SetHandBrake(dumperInput.Parking);
    }


    private void UpdateManualRetarder()
    {
        dumperBrakes.SetRetarderBrake( dumperInput.ManualRetarder);
    }

    private void ToogleARC()
    {
        // Each event flips the current flag, so two presses restore the original state; the two
        // toggles below work the same way.
        dumperBrakes.AutoRetarderMode = !dumperBrakes.AutoRetarderMode;
    }

    private void ToogleEngineBrake()
    {
        dumperBrakes.EngineBrake = !dumperBrakes.EngineBrake;
    }

    private void ToogleFrontBrakes()
    {
        dumperBrakes.FrontBrakesOn = !dumperBrakes.FrontBrakesOn;

    }

    void OnDestroy()
    {
        // If Start never ran, dumperInput is null and the first unsubscribe throws; the exception
        // is printed instead of propagating, and the remaining unsubscribes are skipped.
        try
        {
            dumperInput.EventLeverGearShift -= LeverGearChanged;
            dumperInput.EventDesireGearUp -= DesireGearUp;
            dumperInput.EventDesireGearDown -= DesireGearDown;
            dumperInput.EventARCButtonDown -= ToogleARC;
            dumperInput.EventEngineBrakeButtonDown -= ToogleEngineBrake;
            dumperInput.EventFrontBrakesOnButtonDown -= ToogleFrontBrakes;
        }
        catch (System.Exception e)
        {
            print("DumperInputManger destroyed " + e);
        }
    }
}
