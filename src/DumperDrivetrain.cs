/*
 * Builds the dumper's AGX power line once at initialization and turns the outputs of DumperBrakes
 * into wheel hinge motor limits on every Update. Only the rear wheels are driven, through the 775
 * gearbox's clutch and gear and a differential; the front hinges are braked but never driven. The
 * hand brake flag overrides the rear service and retarder values with a full hold at the parking
 * force.
 */
using AGXUnity;
using agxDriveTrain;
using agxPowerLine;
using UnityEngine;
using VehicleDynamics;

/// <summary>
/// Drive train of the 775 dumper: engine, 775 gearbox and rear wheels joined in AGX. What DumperBrakes
/// computes reaches the wheel brake hinges every frame; parking holds the rear wheels.
/// </summary>
public class DumperDrivetrain : DriveTrainController
{
    [SerializeField] private RigidBody _bodyRigidbody;
    [SerializeField] private Constraint[] _frontWheelHinges;
    [SerializeField] private Constraint[] _rearWheelHinges;
    [SerializeField] private float brakeForce = 250000;
    [SerializeField] private float parkingBrakeForce = 500000;

    private agx.Hinge[] _frontHinges;
    private agx.Hinge[] _rearHinges;
    private Dumper775GearBox _gearBox;
    private DumperBrakes _brakes;
    private ISteer _steer;
    private bool _handBrake;

    protected override bool Initialize()
    {
        // Base setup runs first, then the gearbox is initialized so that its clutch and gear exist
        // before the shafts below connect them.
        base.Initialize();
        _gearBox = GetComponent<Dumper775GearBox>();
        _gearBox.Initialize();
        _brakes = GetComponent<DumperBrakes>();
        _steer = GetComponent<ISteer>();
        // Each hinge is initialized before its native AGX hinge is read, so the brakes and
        // actuators work on live objects.
        _frontHinges = System.Array.ConvertAll(_frontWheelHinges, h => h.GetInitialized<Constraint>().Native.asHinge());
        _rearHinges = System.Array.ConvertAll(_rearWheelHinges, h => h.GetInitialized<Constraint>().Native.asHinge());

        // The engine has to exist before it can be connected to the motor shaft.
        CreateEngine();

        Shaft motorShaft = new Shaft();
        Shaft clutchShaft = new Shaft();
        Shaft gearShaft = new Shaft();
        Differential differential = new Differential();
        _combustionEngine.connect(motorShaft);
        motorShaft.connect(_gearBox.clutch);
        _gearBox.clutch.connect(clutchShaft);
        clutchShaft.connect(_gearBox.gear);
        _gearBox.gear.connect(gearShaft);
        gearShaft.connect(differential);
        // Each rear hinge gets its own actuator on the same differential, which splits torque
        // between them.
        foreach (var hinge in _rearHinges)
            differential.connect(new RotationalActuator(hinge));

        CalculateMass();
        return true;
    }

    protected override void Update()
    {
        base.Update();
        // Example: a service value of 0.3 and a retarder value of 0.5 give RearBrake 0.8, so each
        // rear motor may push up to ±200000 at the default force; with the hand brake on, the
        // value is 1 and the range is ±500000.
        HingeBrakes.Apply(_rearHinges, _handBrake ? 1 : _brakes.RearBrake, _handBrake ? parkingBrakeForce : brakeForce);
        HingeBrakes.Apply(_frontHinges, _brakes.FrontBrake, brakeForce);
    }

    /// <summary>
    /// Converts m/s to km/h and rounds to one decimal: 5.56 m/s gives 20.016, then 200.16, then
    /// 200, so the result is 20.0.
    /// </summary>
    public override float GetCurrentSpeed() { return Mathf.Round(_bodyRigidbody.LinearVelocity.magnitude * 3.6f * 10) / 10; }

    public override void SetThrottle(float throttle)
    {
        _combustionEngine.setThrottle(throttle);
    }

    public void SetSteering(float value)
    {
        _steer.NormalizedSteer = value;
    }

    public void SetFrontBrakes(bool enabler)
    {
        _brakes.FrontBrakesOn = enabler;
    }

    public void SetHandBrake(bool enabler)
    {
        // Only stored here; it takes effect at the next Update.
        _handBrake = enabler;
    }
}
