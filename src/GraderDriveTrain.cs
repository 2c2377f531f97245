/*
 * Sets up and runs a vehicle drive train on AGX Dynamics. Initialize builds a power line that runs
 * from a combustion engine through the gearbox's clutch and gear into one locked differential.
 * That differential drives four rear wheel hinges through rotational actuators, and the two front
 * wheel hinges get no drive. Each rear branch also gets its own brake hinge on the wheel shaft,
 * and SetBrake brakes by enabling hinge motors with zero target speed and a force range scaled
 * from the brake input. Every frame Update pushes throttle to the engine while IsWorking holds and
 * reapplies the brakes and parking brake, and keys toggle the engine and front brakes only when
 * external input is not allowed.
 */
using System;
using AGXUnity;
using AGXUnity.Utils;
using Rewired;
using UnityEngine;

/// <summary>
/// Drive train controller fed by sibling throttle, brake and gearbox components found in
/// Initialize; the engine, power line, RPM limits and allowExternalInput are inherited.
/// </summary>
public class GraderDriveTrain : DriveTrainController
{

    /// <summary>
    /// Chassis body whose linear velocity gives the speed readout and the forward test.
    /// </summary>
    [SerializeField] private RigidBody _bodyRigidbody;
    /// <summary>
    /// Wheel hinge constraints set in the inspector; Initialize turns each into its native
    /// agx.Hinge and switches off its TargetSpeedController.
    /// </summary>
    [SerializeField] private Constraint _frontLeftHingeGO;
    [SerializeField] private Constraint _frontRightHingeGO;
    [SerializeField] private Constraint _backLeftHinge1GO;
    [SerializeField] private Constraint _backRightHinge1GO;
    [SerializeField] private Constraint _backLeftHinge2GO;
    [SerializeField] private Constraint _backRightHinge2GO;

    /// <summary>
    /// While true, SetBrake ignores its value and holds the four rear brakes at a fixed force
    /// range; Update sets it from the parking brake each frame.
    /// </summary>
    [SerializeField] private bool handBrake = false;

    [Range(-1, 1)] private float _leftGearValue;
    [Range(-1, 1)] private float _rightGearValue;

    /// <summary>
    /// Toggled by key B or SetFrontBrakes; decides when SetBrake enables the front wheel hinge
    /// motors.
    /// </summary>
    [SerializeField] private bool frontBrake;
    /// <summary>
    /// Last value SetBrake applied outside parking brake, after any forcing to 1; under keyboard
    /// control Update feeds it back into SetBrake.
    /// </summary>
    [SerializeField][Range(0,1)] private float brakeValue;

    private agx.Hinge _frontLeftHinge;
    private agx.Hinge _frontRightHinge;
    private agx.Hinge _backLeftHinge1;
    private agx.Hinge _backRightHinge1;
    private agx.Hinge _backLeftHinge2;
    private agx.Hinge _backRightHinge2;


    /// <summary>
    /// Ratio-1 gears between the differential and each wheel; Initialize builds only the four rear
    /// ones.
    /// </summary>
    private agxDriveTrain.Gear _leftGear;
    private agxDriveTrain.Gear _rightGear;
    private agxDriveTrain.Gear _backLeftGear1;
    private agxDriveTrain.Gear _backRightGear1;
    private agxDriveTrain.Gear _backLeftGear2;
    private agxDriveTrain.Gear _backRightGear2;



    /// <summary>
    /// Speed in km/h rounded to one decimal, refreshed by Update for the inspector.
    /// </summary>
    [SerializeField] private float speedValue;

    /// <summary>
    /// Hinges whose motors do the braking. InitalizeBrakes first points all six at the wheel
    /// hinges, then ApplyRearTraction replaces the four rear ones with hinges made on the rear
    /// wheel shafts, so the front brakes remain the wheel hinges themselves.
    /// </summary>
    private agx.Hinge _frontLeftBrakeHinge;
    private agx.Hinge _frontRightBrakeHinge;
    private agx.Hinge _backLeftBrakeHinge1;
    private agx.Hinge _backRightBrakeHinge1;
    private agx.Hinge _backLeftBrakeHinge2;
    private agx.Hinge _backRightBrakeHinge2;

    [SerializeField] private float brakeTemperature;
    [SerializeField] private float time;
    [SerializeField] private float retardedBrakeValue;
    [SerializeField] private float fullBrakeValue;


    /// <summary>
    /// Engine on/off state flipped by key A and passed to StartEngine.
    /// </summary>
    private bool _enableEngine;
    private VehicleDynamics.XEGearBox gearBox;
    private XEThrottle _XETrottle;
    private XEBrakes _XEBrakes;
    private VehicleDynamics.AGX.GraderController _graderController;
    private VehicleDynamics.IRabbitTurtleControl _rabbitTurtleControl;

    /// <summary>
    /// Throttle read only by the RPM animation in CalculateCustomRPM; SetThrottle does not change
    /// it.
    /// </summary>
    [SerializeField][Range(0, 1)] private float _throttle;
    [SerializeField] private float _middleRpms;

    public float NormalizedThrotle
    {
        get { return _throttle; }
        set { _throttle = value; }
    }


    /// <summary>
    /// Builds one wheel branch: differential to shaft, to a ratio-1 gear that passes speed
    /// unchanged, to the wheel shaft, to the actuator. It then adds a hinge on the body reserved by
    /// the wheel shaft's rotational dimension, rotated so the frame's Z axis lines up with the
    /// shaft's world direction; driving that hinge's motor to zero speed later brakes the shaft.
    /// </summary>
    private (agxDriveTrain.Gear gear, agx.Hinge brake) createSideDrivetrain(agxDriveTrain.Differential differential, agxPowerLine.RotationalActuator actuator)
    {
        var differentialShaft = new agxDriveTrain.Shaft();
        
        var gear = new agxDriveTrain.Gear();
        gear.setGearRatio(1);
        differential.connect(differentialShaft);
        differentialShaft.connect(gear);
        var wheelShaft = new agxDriveTrain.Shaft();
        gear.connect(wheelShaft);
        wheelShaft.connect(actuator);

        var frame = new agx.Frame();
        
        var body = wheelShaft.getRotationalDimension().getOrReserveBody();
        frame.setLocalRotate(new agx.Quat(agx.Vec3.Z_AXIS(), wheelShaft.getRotationalDimension().getWorldDirection()));
        var hinge = new agx.Hinge(body, frame);
        GetSimulation().add(hinge);

        return (gear, hinge);
    }

    private agx.Hinge createBackBrake(agxDriveTrain.Differential differential, agxPowerLine.RotationalActuator actuator)
    {
        var differentialShaft = new agxDriveTrain.Shaft();
        differential.connect(differentialShaft);
        differentialShaft.connect(actuator);

        var brakeShaft = new agxDriveTrain.Shaft();
        brakeShaft.connect(actuator);
        var frame = new agx.Frame();
        
        var body = brakeShaft.getRotationalDimension().getOrReserveBody();
        frame.setLocalRotate(new agx.Quat(agx.Vec3.Z_AXIS(), brakeShaft.getRotationalDimension().getWorldDirection()));
        var hinge = new agx.Hinge(body, frame);
        GetSimulation().add(hinge);

        return hinge;
    }


    /// <summary>
    /// Order matters: InitalizeBrakes must run before ApplyRearTraction, which overwrites the rear
    /// brake hinges, or the rear brakes would act on the wheel hinges. Returns true even when a
    /// component is missing and only a message is printed.
    /// </summary>
    protected override bool Initialize()
    {
        base.Initialize();

        // The power line below connects gearBox.clutch and gearBox.gear, so an XEGearBox component
        // is required.
        gearBox = GetComponent<VehicleDynamics.XEGearBox>();
        if(gearBox) gearBox.Initialize();
        else print("GraderDriveTrain: Gearbox not found.");

        _XETrottle = GetComponent<XEThrottle>();
        if (_XETrottle) _XETrottle.Initialize(0f, 0f, false);
        else print("GraderDriveTrain: XEThrottle not found.");

        _XEBrakes = GetComponent<XEBrakes>();
        if (!_XEBrakes) print("GraderDriveTrain: XEBrakes not found.");
        
        _graderController = GetComponent<VehicleDynamics.AGX.GraderController>();
        if(!_graderController) print("GraderDriveTrain: GraderController not found.");


        _frontLeftHinge = _frontLeftHingeGO.GetInitialized<Constraint>().Native.asHinge();
        _frontRightHinge = _frontRightHingeGO.GetInitialized<Constraint>().Native.asHinge();
        _backLeftHinge1 = _backLeftHinge1GO.GetInitialized<Constraint>().Native.asHinge();
        _backRightHinge1 = _backRightHinge1GO.GetInitialized<Constraint>().Native.asHinge();
        _backLeftHinge2 = _backLeftHinge2GO.GetInitialized<Constraint>().Native.asHinge();
        _backRightHinge2 = _backRightHinge2GO.GetInitialized<Constraint>().Native.asHinge();

        _frontLeftHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        _frontRightHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        _backLeftHinge1GO.GetComponent<TargetSpeedController>().Enable = false;
        _backRightHinge1GO.GetComponent<TargetSpeedController>().Enable = false;
        _backLeftHinge2GO.GetComponent<TargetSpeedController>().Enable = false;
        _backRightHinge2GO.GetComponent<TargetSpeedController>().Enable = false;




        _powerLine = new agxPowerLine.PowerLine();
        
        GetSimulation().add(_powerLine);

        // Engine starts disabled with zero throttle; key A toggles it through StartEngine.
        _combustionEngine = new agxDriveTrain.CombustionEngine(_engineParameters);
        _combustionEngine.setThrottle(0);
        _powerLine.add(_combustionEngine);
        _combustionEngine.setEnable(false);

        var engineShaft = new agxDriveTrain.Shaft();
        var clutchShaft = new agxDriveTrain.Shaft();
        var gearShaft = new agxDriveTrain.Shaft();
        var differential = new agxDriveTrain.Differential();
        // Locked, so all outputs connected to it turn together; both rear axles hang off this one
        // differential.
        differential.setLock(true);

        _combustionEngine.connect(engineShaft);
        engineShaft.connect(gearBox.clutch);
        gearBox.clutch.connect(clutchShaft);
        clutchShaft.connect(gearBox.gear);
        gearBox.gear.connect(gearShaft);
        gearShaft.connect(differential);


        // Only the rear hinges get actuators, so the front wheels receive no engine torque.
        var backLeftAGXActuator1 = new agxPowerLine.RotationalActuator(_backLeftHinge1);
        var backRightAGXActuator1 = new agxPowerLine.RotationalActuator(_backRightHinge1);

        var backLeftAGXActuator2 = new agxPowerLine.RotationalActuator(_backLeftHinge2);
        var backRightAGXActuator2 = new agxPowerLine.RotationalActuator(_backRightHinge2);

        InitalizeBrakes();

        // One call per rear axle; each builds a right and a left branch and stores their gears and
        // brake hinges through the ref arguments.
        ApplyRearTraction(differential, backRightAGXActuator1, backLeftAGXActuator1, ref _backRightGear1, ref _backRightBrakeHinge1, ref _backLeftGear1, ref _backLeftBrakeHinge1);
        ApplyRearTraction(differential, backRightAGXActuator2, backLeftAGXActuator2, ref _backRightGear2, ref _backRightBrakeHinge2, ref _backLeftGear2, ref _backLeftBrakeHinge2);

        CalculateMass();

        return true;
    }


    private void InitalizeBrakes()
    {
        _frontLeftBrakeHinge = _frontLeftHinge;
        _frontRightBrakeHinge = _frontRightHinge;
        _backLeftBrakeHinge1 = _backLeftHinge1;
        _backRightBrakeHinge1 = _backRightHinge1;
        _backLeftBrakeHinge2 = _backLeftHinge2;
        _backRightBrakeHinge2 = _backRightHinge2;
    }

    private void ApplyRearTraction(agxDriveTrain.Differential differential, agxPowerLine.RotationalActuator rightActuator, agxPowerLine.RotationalActuator leftActuator, ref agxDriveTrain.Gear rightGear, ref agx.Hinge rightHinge, ref agxDriveTrain.Gear leftGear, ref agx.Hinge leftHinge)
    {
        (rightGear, rightHinge) = createSideDrivetrain(differential, rightActuator);

        (leftGear, leftHinge) = createSideDrivetrain(differential, leftActuator);
    }

    private void ApplyFrontTraction(agxDriveTrain.Differential differential, agxPowerLine.RotationalActuator rightActuator, agxPowerLine.RotationalActuator leftActuator)
    {
        (_rightGear, _frontRightBrakeHinge) = createSideDrivetrain(differential, rightActuator);

        (_leftGear, _frontLeftBrakeHinge) = createSideDrivetrain(differential, leftActuator);
    }


    /// <summary>
    /// With external input off, SetBrake runs twice: first with brakeValue, then with the brake
    /// component's value, and the second call wins because both set the same motors. The parking
    /// brake is read after SetBrake, so a change takes effect on the next frame.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (!allowExternalInput)
        {
            KeyboardInputs();
            SetBrake(brakeValue);
        }

        if (IsWorking()) 
        { 
            SetThrottle(_XETrottle.NormalizedThrottle);
        }

        speedValue = GetCurrentSpeed();
        SetBrake(_XEBrakes.NormalizedBrake);
        SetHandBrake(_XEBrakes.ParkingBrake);
    }

    /// <summary>
    /// Each key acts only on the frame it goes down, so holding it toggles once.
    /// </summary>
    void KeyboardInputs()
    {
        if (Input.GetKeyDown(KeyCode.A))
        {
            _enableEngine = !_enableEngine;
            StartEngine(_enableEngine);
        }

        if (Input.GetKeyDown(KeyCode.B)) frontBrake = !frontBrake;
    }


    public override float GetCurrentSpeed()
    {
        // Converts m/s to km/h and keeps one decimal: 4.17 m/s gives 15.012, times 10 is 150.12,
        // rounded to 150, so 15.0. Only the magnitude is used, so direction is lost.
        return Mathf.Round(_bodyRigidbody.LinearVelocity.magnitude * 3.6f * 10) / 10;
    }

    public override bool IsGoingForward()
    {
        // A negative z velocity counts as forward; zero counts as not forward.
        return _bodyRigidbody.LinearVelocity.z < 0;
    }

    public override void SetThrottle(float throttle)
    {
        // Goes to the AGX engine unchanged; the RPM animation reads _throttle instead.
        _combustionEngine.setThrottle(throttle);
    }

    protected override void CalculateCustomRPM()
    {
        desiredRPM = IsEngineStarted() ? MathUtils.Scale(_throttle, 0, 1, _minRPM, _maxRPM) : 0; 
        // Mathf.Lerp clamps its fraction to 0..1. With deltaTime 0.02 and rpmAnimModifier 0.5 the
        // fraction is 0.04, so customRPM closes 4% of the gap each frame, and a frame at least
        // rpmAnimModifier long jumps straight to desiredRPM.
        customRPM = Mathf.Lerp(customRPM, desiredRPM, Time.deltaTime / rpmAnimModifier);

    }

    public override void SetBrake(float value)
    {
        if (!handBrake)
        {
            // A negative engine RPM forces full braking.
            if (GetRPMCombustionEngineAGX() < 0) value = 1;
            // Force limit is linear in value: 0.4 gives ±100000, 1 gives ±250000.
            var brakeClosing = value * 250000 * 1;
            brakeValue = value;

            // Rear motors turn on only for a positive value, so 0 releases them.
            _backLeftBrakeHinge1.getMotor1D().setEnable(value > 0);
            _backLeftBrakeHinge1.getMotor1D().setSpeed(0);
            _backLeftBrakeHinge1.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backRightBrakeHinge1.getMotor1D().setEnable(value > 0);
            _backRightBrakeHinge1.getMotor1D().setSpeed(0);
            _backRightBrakeHinge1.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backLeftBrakeHinge2.getMotor1D().setEnable(value > 0);
            _backLeftBrakeHinge2.getMotor1D().setSpeed(0);
            _backLeftBrakeHinge2.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backRightBrakeHinge2.getMotor1D().setEnable(value > 0);
            _backRightBrakeHinge2.getMotor1D().setSpeed(0);
            _backRightBrakeHinge2.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            // Enabled when frontBrake matches whether value is positive. With frontBrake on they
            // follow the rear brakes; with it off they are off for any positive value, and at 0
            // their force range is zero.
            _frontLeftBrakeHinge.getMotor1D().setEnable(frontBrake == (value > 0));
            _frontLeftBrakeHinge.getMotor1D().setSpeed(0);
            _frontLeftBrakeHinge.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _frontRightBrakeHinge.getMotor1D().setEnable(frontBrake == (value > 0));
            _frontRightBrakeHinge.getMotor1D().setSpeed(0);
            _frontRightBrakeHinge.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));
        }
        else
        {
            // Parking brake sets a fixed ±500000 on the rear brakes only; front brakes and
            // brakeValue keep their last state.
            var brakeClosing = 0.5f * 1000000;

            _backLeftBrakeHinge1.getMotor1D().setEnable(true);
            _backLeftBrakeHinge1.getMotor1D().setSpeed(0);
            _backLeftBrakeHinge1.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backRightBrakeHinge1.getMotor1D().setEnable(true);
            _backRightBrakeHinge1.getMotor1D().setSpeed(0);
            _backRightBrakeHinge1.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backLeftBrakeHinge2.getMotor1D().setEnable(true);
            _backLeftBrakeHinge2.getMotor1D().setSpeed(0);
            _backLeftBrakeHinge2.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));

            _backRightBrakeHinge2.getMotor1D().setEnable(true);
            _backRightBrakeHinge2.getMotor1D().setSpeed(0);
            _backRightBrakeHinge2.getMotor1D().setForceRange(new agx.RangeReal(-brakeClosing, brakeClosing));
        }
    }
    public void SetFrontBrakes(bool enabler)
    {
        frontBrake = enabler;
    }
    /// <summary>
    /// Takes effect at the next SetBrake call.
    /// </summary>
    public void SetHandBrake(bool enabler)
    {
        handBrake = enabler;
    }

    /// <summary>
    /// Ignores the request; the clutch in the power line belongs to gearBox.
    /// </summary>
    public override void SetClutch(bool enabler) {}
}
