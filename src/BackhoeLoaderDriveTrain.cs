/*
 * Drives a backhoe loader's wheels through an AGX power line. Initialize wires a combustion engine
 * through the XEGearBox clutch and gear into a locked rear differential. Each rear wheel gets a
 * 1:1 geared shaft with its own brake hinge. Each Update scales the throttle down by the XEBrakes
 * brake input before it reaches the engine. It also turns the XEBrakes brake and parking-brake
 * values into speed-zero motor force limits on the brake hinges. Front brakes act through the
 * wheel hinges' own motors. The RPM reported to other components is a smoothed value whose range
 * depends on the rabbit/turtle mode.
 */
using AGXUnity;
using agx;

using agxDriveTrain;
using agxPowerLine;

using UnityEngine;
using Zenject;

using VehicleDynamics;
using VehicleDynamics.AGX;
using RangeReal = agx.RangeReal;
using WheelLoaderController = VehicleDynamics.AGX.WheelLoaderXEController;

/// <summary>
/// Needs an XEGearBox, an XEBrakes and an IRabbitTurtleControl on the same object. Initialize uses
/// the gearbox's clutch and gear without a null check, and Update and CalculateCustomRPM
/// dereference the other two each frame.
/// </summary>
public class BackhoeLoaderDriveTrain : DriveTrainController, IThrotle
{
    [HideInInspector]
    public bool isThrottleLocked;
    /// <summary>
    /// Reads and writes _throttle, which Update passes to SetThrottle each frame while the engine
    /// runs.
    /// </summary>
    public float NormalizedThrotle { get => _throttle; set => _throttle = value; }

    [HideInInspector]
    public float throttleLockedValue;

    /// <summary>
    /// Chassis body whose linear velocity gives both the reported speed and the travel direction.
    /// </summary>
    [SerializeField] AGXUnity.RigidBody _bodyRigidbody;

    /// <summary>
    /// Wheel hinge constraints. Initialize takes their native hinges and puts a rotational actuator
    /// on each, and the front two also serve as the front brake hinges.
    /// </summary>
    [SerializeField] AGXUnity.Constraint _frontLeftHingeGO;
    [SerializeField] AGXUnity.Constraint _frontRightHingeGO;
    [SerializeField] AGXUnity.Constraint _backLeftHingeGO;
    [SerializeField] AGXUnity.Constraint _backRightHingeGO;
    [SerializeField] bool handBrake;


    public AGXUnity.ContactMaterial tireGroundContactMaterial;

    [Range(-1.0f, 1.0f)]
    float _leftGearValue;
    [Range(-1.0f, 1.0f)]
    float _rightGearValue;

    /// <summary>
    /// Toggled by the B key or SetFrontBrakes. SetBrake compares it with whether the brake value is
    /// positive to decide if the front brake motors are enabled.
    /// </summary>
    [SerializeField] bool frontBrake;
    /// <summary>
    /// Overwritten by every SetBrake call. After each Update it holds the XEBrakes brake value, or
    /// 1 when the engine RPM was negative.
    /// </summary>
    [Range(0.0f, 1.0f)]
    [SerializeField]
    float brakeValue;

    Hinge _frontLeftHinge;
    Hinge _frontRightHinge;
    Hinge _backLeftHinge;
    Hinge _backRightHinge;

    Gear _leftGear;
    Gear _rightGear;
    Gear _backLeftGear;
    Gear _backRightGear;
    /// <summary>
    /// Copy of GetCurrentSpeed, refreshed every Update so it shows in the inspector.
    /// </summary>
    [SerializeField] float speedValue;

    Hinge _frontLeftBrakeHinge;
    Hinge _frontRightBrakeHinge;
    Hinge _backLeftBrakeHinge;
    Hinge _backRightBrakeHinge;


    [SerializeField] float brakeTemperature;

    [SerializeField] float time;
    [SerializeField] float retardedBrakeValue;


    [SerializeField] float fullBrakeValue;



    /// <summary>
    /// State of the A-key toggle. It is flipped and passed to StartEngine on each key press, apart
    /// from the ignition flags.
    /// </summary>
    private bool _enableEngine;

    (Gear gear, Hinge brake) createSideDrivetrain(Differential differential, RotationalActuator actuator)
    {
        // Chains differential → shaft1 → gear → shaft2 → wheel actuator. The ratio of 1 passes
        // speed and torque through unchanged.
        var shaft1 = new Shaft();
        var gear = new Gear();
        gear.setGearRatio(1);

        differential.connect(shaft1);
        shaft1.connect(gear);

        var shaft2 = new Shaft();
        gear.connect(shaft2);

        shaft2.connect(actuator);

        // The brake is a hinge on the body that stands for shaft2's rotation, with its frame's Z
        // axis turned onto the shaft's world direction. Its Motor1D can therefore hold that shaft
        // still, and SetBrake drives it at speed 0 with a bounded force.
        var brakeFrame = new agx.Frame();
        var targetDimension = shaft2.getRotationalDimension();
        var centerOfGearBody = targetDimension.getOrReserveBody();
        brakeFrame.setLocalRotate(new Quat(Vec3.Z_AXIS(), targetDimension.getWorldDirection()));
        var brakeHinge = new Hinge(centerOfGearBody, brakeFrame);
        GetSimulation().add(brakeHinge);


        return (gear, brakeHinge);
    }
    /// <summary>
    /// Same brake-hinge setup as createSideDrivetrain but without a gear. shaft1 joins the
    /// differential to the actuator, and shaft2, also joined to the actuator, carries the brake
    /// hinge.
    /// </summary>
    Hinge createBackBrake(Differential differential, RotationalActuator actuator)
    {
        var shaft1 = new Shaft();
        differential.connect(shaft1);

        shaft1.connect(actuator);

        var shaft2 = new Shaft();
        shaft2.connect(actuator);

        var brakeFrame = new agx.Frame();
        var targetDimension = shaft2.getRotationalDimension();
        var centerOfGearBody = targetDimension.getOrReserveBody();
        brakeFrame.setLocalRotate(new Quat(Vec3.Z_AXIS(), targetDimension.getWorldDirection()));
        var brakeHinge = new Hinge(centerOfGearBody, brakeFrame);
        GetSimulation().add(brakeHinge);


        return brakeHinge;
    }




    XEGearBox gearBox;
    XEThrottle _XETrottle;
    XEBrakes _XEBrakes;

    WheelLoaderController _wheelLoaderController;
    IRabbitTurtleControl _rabbitTurtleControl;


    [SerializeField] float bucketValueBlockForwardThresshold;
    [SerializeField] float loadPercenToBlockForwardThreeshold;
    [SerializeField] bool stoppedDiggingandMoving;

    protected override bool Initialize()
    {
        // Must run first: it loads _engineParameters, which the CombustionEngine constructor below
        // takes.
        base.Initialize();
        gearBox = GetComponent<XEGearBox>();

        // A missing component is only logged here. The clutch and gear are still wired in below,
        // and Update still reads XEBrakes.
        if (gearBox)
        {
            gearBox.Initialize();
        }
        else
        {
            print("WheelLoaderDriveTrain: Gearbox not found.");
        }

        _XETrottle = GetComponent<XEThrottle>();

        if (_XETrottle)
        {
            _XETrottle.Initialize(0f, 0f, false);
        }
        else
        {
            print("WheelLoaderDriveTrain: XEThrottle not found.");
        }

        _XEBrakes = GetComponent<XEBrakes>();
        if (!_XEBrakes)
        {
            print("WheelLoaderDriveTrain: XEBrakes not found.");
        }

        _wheelLoaderController = GetComponent<WheelLoaderController>();

        if (!_wheelLoaderController)
        {
            print("WheelLoaderDriveTrain: WheelLoaderController not found.");
        }


        _rabbitTurtleControl = GetComponent<IRabbitTurtleControl>();

        // GetInitialized makes the AGXUnity constraint create its native object before asHinge is
        // taken from it.
        _frontLeftHinge = _frontLeftHingeGO.GetInitialized<AGXUnity.Constraint>().Native.asHinge();
        _frontRightHinge = _frontRightHingeGO.GetInitialized<AGXUnity.Constraint>().Native.asHinge();

        _backLeftHinge = _backLeftHingeGO.GetInitialized<AGXUnity.Constraint>().Native.asHinge();
        _backRightHinge = _backRightHingeGO.GetInitialized<AGXUnity.Constraint>().Native.asHinge();


        // Switches off each wheel hinge's speed motor. SetBrake later enables and drives the
        // Motor1D of the brake hinges itself.
        _frontLeftHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        _frontRightHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        _backLeftHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        _backRightHingeGO.GetComponent<TargetSpeedController>().Enable = false;
        // Creating PowerLine
        _powerLine = new PowerLine();
        GetSimulation().add(_powerLine);

        // Creating Combustion Engine
        _combustionEngine = new CombustionEngine(_engineParameters);
        _combustionEngine.setThrottle(0);
        _powerLine.add(_combustionEngine);

        // The engine starts disabled. Update's ignition handling or the A key enables it.
        _combustionEngine.setEnable(false);

        // Creating Powertrain
        Shaft motorShaft = new Shaft();
        Shaft clutchShaft = new Shaft();
        Shaft winchShaft = new Shaft();

        Differential differentialBack = new Differential();
        // A locked differential makes both rear wheels turn at the same speed; sharedDifferential
        // is left open.
        differentialBack.setLock(true);

        Differential sharedDifferential = new Differential();
        sharedDifferential.setLock(false);

        // Torque path: engine → motorShaft → clutch → clutchShaft → gear → winchShaft. winchShaft
        // then feeds both the rear differential and sharedDifferential.
        _combustionEngine.connect(motorShaft);
        motorShaft.connect(gearBox.clutch);
        gearBox.clutch.connect(clutchShaft);
        clutchShaft.connect(gearBox.gear);
        gearBox.gear.connect(winchShaft);
        winchShaft.connect(differentialBack);
        winchShaft.connect(sharedDifferential);

        new RotationalActuator(_frontRightHinge);
        new RotationalActuator(_frontLeftHinge);

        var leftBackActuator = new RotationalActuator(_backLeftHinge);
        var rightBackActuator = new RotationalActuator(_backRightHinge);

        // Order matters. InitalizeBrakes points all four brake hinges at the wheel hinges, and
        // ApplyRearTraction then replaces the rear two with the shaft brake hinges. Swapped, the
        // rear brakes would act on the wheel hinges.
        InitalizeBrakes();

        ApplyRearTraction(differentialBack,
                    rightBackActuator, // Added to differentialBack.
                    leftBackActuator); // Added to other differentialBack.


        CalculateMass();
        return true;
    }

    private void InitalizeBrakes()
    {
        // The front entries stay as the wheel hinges for as long as nothing else reassigns them.
        _frontLeftBrakeHinge =  _frontLeftHinge;
        _frontRightBrakeHinge = _frontRightHinge;
        _backLeftBrakeHinge = _backLeftHinge;
        _backRightBrakeHinge =_backRightHinge;
    }

    /// <summary>
    /// Gives each rear actuator its own differential output, 1:1 gear and brake hinge, and stores
    /// the results as the rear gears and rear brakes.
    /// </summary>
    void ApplyRearTraction(Differential differential, RotationalActuator rightActuator, RotationalActuator leftActuator)
    {
        (_backRightGear, _backRightBrakeHinge) = createSideDrivetrain(differential, rightActuator);
        (_backLeftGear, _backLeftBrakeHinge) = createSideDrivetrain(differential, leftActuator);
    }

    /// <summary>
    /// Same wiring for a front pair. It overwrites the front brake hinges with new shaft brake
    /// hinges and stores the gears in _rightGear and _leftGear.
    /// </summary>
    void ApplyFrontTraction(Differential differential, RotationalActuator rightActuator, RotationalActuator leftActuator)
    {
        (_rightGear, _frontRightBrakeHinge) = createSideDrivetrain(differential, rightActuator);
        (_leftGear, _frontLeftBrakeHinge) = createSideDrivetrain(differential, leftActuator);
    }


    protected override void Update()
    {
        // Runs first so RPM, fuel, ignition state and the smoothed RPM are current before this
        // frame's inputs are applied.
        base.Update();
        // Keyboard mode re-applies the last brake value. The XEBrakes call below runs later in the
        // same frame, so its value is the one that stays in force.
        if (!allowExternalInput) {
            KeyboardInputs();
            SetBrake(brakeValue);
        }
        // Throttle only reaches the engine while it runs. EngineController sets it back to 0
        // whenever the engine is started or stopped.
        if (IsWorking()) {
            SetThrottle(_throttle);

        }
        speedValue = GetCurrentSpeed();
        SetBrake(_XEBrakes.NormalizedBrake);
        // The parking-brake flag is stored after SetBrake has run, so a change only takes effect
        // at the next Update's SetBrake.
        SetHandBrake(_XEBrakes.ParkingBrake);
    }


    
    void KeyboardInputs()
    {
        if (Input.GetKeyDown(KeyCode.A)) {
            _enableEngine = !_enableEngine;
            StartEngine(_enableEngine);
        }

        if (Input.GetKeyDown(KeyCode.B)) {
            frontBrake = !frontBrake;
        }
    }

    /// <summary>
    /// Converts m/s to km/h and rounds to one decimal. For example, 5.55 m/s gives 19.98, then ×10
    /// gives 199.8, which rounds to 200, giving 20.0.
    /// </summary>
    public override float GetCurrentSpeed() { return Mathf.Round(_bodyRigidbody.LinearVelocity.magnitude * 3.6f * 10) / 10; }

    public override bool IsGoingForward()
    {
        // Forward means the chassis moves toward negative world Z.
        return _bodyRigidbody.LinearVelocity.z < 0;
    }
    public override void SetThrottle(float throttle)
    {
        // Braking cuts the throttle in proportion. For example, brake 0.25 and throttle 0.8 send
        // 0.75 × 0.8 = 0.6 to the engine, and full brake sends 0.
        float value = (1f - _XEBrakes.NormalizedBrake)  * throttle;
        _combustionEngine.setThrottle(value);
    }

    protected override void CalculateCustomRPM() {
        // Turtle mode maps _throttle over _minRPM.._middleRpms and any other mode over
        // _middleRpms.._maxRPM. A stopped engine targets 0, and the lerp below eases the shown RPM
        // toward the target.
        if (_rabbitTurtleControl.CurrentMode == AngularSpeedMode.TURTLE) {
            desiredRPM = IsEngineStarted() ? MathUtils.Scale(_throttle, 0, 1, _minRPM, _middleRpms) : 0;
        }
        else {
            desiredRPM = IsEngineStarted() ? MathUtils.Scale(_throttle,0,1,_middleRpms, _maxRPM) : 0;
        }

        customRPM = Mathf.Lerp(customRPM, desiredRPM, Time.deltaTime / rpmAnimModifier);
    }



    /// <summary>
    /// Throttle input in 0..1, set through NormalizedThrotle or the inspector.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    float _throttle;
    /// <summary>
    /// Top of the turtle-mode RPM range and bottom of the other mode's range.
    /// </summary>
    [SerializeField] float _middleRpms;
    public override void SetBrake(float value)
    {
        if (!handBrake) {
            // A negative AGX engine RPM forces full braking.
            if (GetRPMCombustionEngineAGX() < 0) {
                value = 1;
            }

            // The brake force limit scales linearly with value: 0.4 gives ±100000 and 0 gives ±0.
            float marginError = 250000;
            float brakeForceRange = value * marginError * 1;

            brakeValue = value;

            {
                // Each brake is the hinge's motor held at speed 0. The force range caps how hard
                // it resists, so a partial value lets the shaft be driven past it.
                _backLeftBrakeHinge.getMotor1D().setEnable(value > 0);
                _backLeftBrakeHinge.getMotor1D().setSpeed(0);
                _backLeftBrakeHinge.getMotor1D().setForceRange(new RangeReal(-brakeForceRange, brakeForceRange));

                _backRightBrakeHinge.getMotor1D().setEnable(value > 0);
                _backRightBrakeHinge.getMotor1D().setSpeed(0);
                _backRightBrakeHinge.getMotor1D().setForceRange(new RangeReal(-brakeForceRange, brakeForceRange));

                // Precedence makes this frontBrake == (value > 0). With frontBrake on, the front
                // motors engage only while value is positive. With it off, they are enabled only
                // when value is not positive, and at 0 that means a range of ±0.
                _frontLeftBrakeHinge.getMotor1D().setEnable(frontBrake == value > 0);
                _frontLeftBrakeHinge.getMotor1D().setSpeed(0);
                _frontLeftBrakeHinge.getMotor1D().setForceRange(new RangeReal(-brakeForceRange, brakeForceRange));
                

                _frontRightBrakeHinge.getMotor1D().setEnable(frontBrake == value > 0);
                _frontRightBrakeHinge.getMotor1D().setSpeed(0);
                _frontRightBrakeHinge.getMotor1D().setForceRange(new RangeReal(-brakeForceRange, brakeForceRange));
                
            }

        } else {

            // Parking brake: only the rear brakes act, at a fixed ±500000 limit whatever the
            // value. The front motors keep the state the last normal call left them in.
            float marginError = 500000;
            _backLeftBrakeHinge.getMotor1D().setEnable(handBrake == true);
            _backLeftBrakeHinge.getMotor1D().setSpeed(0);
            _backLeftBrakeHinge.getMotor1D().setForceRange(new RangeReal(-marginError, marginError));

            _backRightBrakeHinge.getMotor1D().setEnable(handBrake == true);
            _backRightBrakeHinge.getMotor1D().setSpeed(0);
            _backRightBrakeHinge.getMotor1D().setForceRange(new RangeReal(-marginError, marginError));

        }
       
    }

    /// <summary>
    /// Stores the flag that SetBrake reads on its next call.
    /// </summary>
    public void SetFrontBrakes(bool enabler) {

        frontBrake = enabler;
    }

    public void SetHandBrake(bool enabler) {
        handBrake = enabler;
    }
    /// <summary>
    /// Clutch input has no effect here; the gearbox clutch stays as Initialize connected it.
    /// </summary>
    public override void SetClutch(bool enabler)
    {
    }

}
