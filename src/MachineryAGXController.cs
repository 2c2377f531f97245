/*
 * Base for AGX-driven machinery actuators: subclasses supply constraint setup, locking, speed
 * setting and reset through four virtual hooks, and this class decides on each update which of
 * them runs. OnUpdate calls LockConstraints while the engine is off, the machine is spawning or a
 * post-spawn trim is running. Otherwise it calls SetConstraintsSpeed, whose speeds are ramped by
 * CalculateSpeed so that one step changes speed by at most maxAcceleration times the simulation
 * time step. Init reads that time step into dt and lets subclasses resolve their constraints.
 */
using AGXUnity;
using System.Collections;
using UnityEngine;
using AGXUnity.Utils;
using VehicleDynamics.ComponentBasedModel;
using UnityEngine.SceneManagement;

public class MachineryAGXController : BaseVehicleComponent
{

    [SerializeField] protected bool controllerEnabled = false;
    /// <summary>
    /// These are per-second limits on how fast hinge (rotational) and prismatic (linear) target
    /// speeds may change; CalculateSpeed multiplies them by dt.
    /// </summary>
    [SerializeField] private float MaxRotationalAcceleration = 0.5f;
    [SerializeField] private float MaxLinearAcceleration = 0.3f;
    /// <summary>
    /// Simulation time step, set in Init; while it is 0, CalculateSpeed returns the current speed
    /// unchanged.
    /// </summary>
    private float dt;
    [SerializeField] protected bool isTestScene = false;
    protected bool _init = false;
    protected bool _IsSpawning;

    protected float RPMmod = 1.0f;
    protected bool engineOn = true;
    protected bool _isTrimming = false;

    protected DriveTrainController _driveTrain;

    public override void InjectDependencies(IContainer container)
    {
        _driveTrain = container.GetVehicleComponent<DriveTrainController>();
    }

    protected virtual void Start()
    {
        // The assignment overwrites the serialized isTestScene with the scene-name check. In a
        // test scene the component initializes itself and takes the drivetrain from its own
        // GameObject instead of from InjectDependencies.
        if (isTestScene = SceneManager.GetActiveScene().name.Contains("test_scene"))
        {
            Init();

            _driveTrain = GetComponent<DriveTrainController>();
        }
    }

    public agxSDK.Simulation GetSimulation()
    {
        if (Simulation.IsDestroyed)
            return null;

        return Simulation.Instance?.Native;
    }

    public override void Init()
    {
        // Needs a live simulation: GetSimulation returns null once Simulation is destroyed, and
        // this call would then throw.
        dt = (float)GetSimulation().getTimeStep();
        InitializeConstraintsReferences();
    }

    public override void OnStartSpawn()
    {
        _IsSpawning = true;
    }

    public override void OnFinishSpawn()
    {
        _IsSpawning = false;
        // For one second after spawning, _isTrimming is true, so OnUpdate keeps calling
        // LockConstraints.
        StartCoroutine(TrimToZero(1f));
    }

    public override void OnUpdate()
    {
        if (_driveTrain)
        {
            engineOn = _driveTrain.IsWorking();
        }

        if (!engineOn || _isTrimming || _IsSpawning)
        {
            LockConstraints();
            return;
        }

        SetConstraintsSpeed();

        // RPMmod is refreshed after SetConstraintsSpeed, so the speeds set in this update use the
        // value from the previous one.
        if (_driveTrain)
            RPMmod = _driveTrain.GetRPMmod();
    }


    /// <summary>
    /// VIRTUAL METHODS
    /// </summary>

    protected virtual void InitializeConstraintsReferences()
    {
    }

    protected virtual void LockConstraints()
    {
    }

    protected virtual void SetConstraintsSpeed()
    {
    }

    protected virtual void ControllerConstraintsReset()
    {
    }

   

    /// <summary>
    /// CONSTRAINTS
    /// </summary>

    protected void SetHingeSpeed(agx.Hinge nativeHinge, TargetSpeedController speedController, float value, float mod, float modRpm)
    {
        double currentSpeed = nativeHinge.getCurrentSpeed();
        // The desired speed is value*mod*modRpm, for example 1*0.8*0.5 = 0.4, which is then
        // limited by the rotational acceleration.
        float speed = CalculateSpeed(value * mod * modRpm, (float)currentSpeed, MaxRotationalAcceleration);
        SetSpeed(speedController, speed);
    }


    protected void SetPrismaticSpeed(agx.Prismatic nativePrismatic, TargetSpeedController speedController, float value, float mod, float modRpm)
    {
        double currentSpeed = nativePrismatic.getCurrentSpeed();
        float speed = CalculateSpeed(value * mod * modRpm, (float)currentSpeed, MaxLinearAcceleration);
        SetSpeed(speedController, speed);
    }

    protected TargetSpeedController GetTargetSpeedController(Constraint constraint)
    {
        return constraint.GetController<TargetSpeedController>();
    }

    protected LockController GetLockController(Constraint constraint)
    {
        return constraint.GetController<LockController>();
    }

    protected agx.Hinge InitializeNativeHinge(Constraint hingeConstraint)
    {
        hingeConstraint.GetInitialized<Constraint>();
        return hingeConstraint.Native.asHinge();
    }

    protected agx.Prismatic InitializeNativePrismatic(Constraint prismaticConstraint)
    {
        prismaticConstraint.GetInitialized<Constraint>();
        return prismaticConstraint.Native.asPrismatic();
    }

    /// <summary>
    /// Only the constraint is checked. The method leaves the lock controller disabled with Position
    /// 0, and the speed controller enabled and not locking at zero speed.
    /// </summary>
    protected void ResetConstraint(Constraint constraint, TargetSpeedController speedController, LockController lockController)
    {
        if (constraint)
        {
            speedController.Enable = false;
            speedController.LockAtZeroSpeed = false;
            lockController.Enable = true;
            lockController.Position = 0.0f;
            lockController.Enable = false;
            speedController.Enable = true;
        }
    }

    protected void LockConstraint(Constraint constraint, TargetSpeedController speedController, LockController lockController)
    {
        // Holds the constraint where it is, with a target speed of 0 and LockAtZeroSpeed, plus the
        // lock controller enabled at the current angle.
        speedController.Speed = 0.0f;
        speedController.LockAtZeroSpeed = true;
        lockController.Position = constraint.GetCurrentAngle();
        lockController.Enable = true;
        speedController.Enable = true;
    }



    /// <summary>
    /// UTILS
    /// </summary>

    protected bool HasValue(float inputValue)
    {
        // True for any nonzero value; false for 0 and for NaN, since both comparisons with NaN are
        // false.
        return inputValue > 0 || inputValue < 0;
    }

    protected float GetHingeDegrees(Constraint hinge)
    {
        // Converts the angle from radians and rounds to two decimals: 1 rad gives 57.3.
        return (float)System.Math.Round(agx.agxSWIG.radiansToDegrees(hinge.GetCurrentAngle()), 2);
    }

    protected virtual float CalculateSpeed(float desiredSpeed, float currentSpeed, float maxAcceleration)
    {
        var dtAcceleration = Mathf.Abs(maxAcceleration * dt);
        // Limits the change per step: with maxAcceleration 0.5 and dt 0.01 the step is 0.005, so a
        // desired speed of 1 from a current 0.2 gives 0.205.
        return Mathf.Clamp(desiredSpeed, currentSpeed - dtAcceleration, currentSpeed + dtAcceleration); 
    }

    private void SetSpeed(TargetSpeedController targetSpeedController, float speed)
    {
        // Speeds that Math.EqualsZero treats as zero are stored as exactly 0. LockAtZeroSpeed is
        // cleared so the controller follows the speed.
        if (Math.EqualsZero(speed))
        {
            speed = 0.0f;
        }
        targetSpeedController.Speed = speed;
        targetSpeedController.LockAtZeroSpeed = false;
    }

    IEnumerator TrimToZero(float _trimTime)
    {
        Debug.Log("Trimming actuators to zero");

        _isTrimming = true;

        ControllerConstraintsReset();

        yield return new WaitForSeconds(_trimTime);

        _isTrimming = false;
    }

    protected bool IsConstraintInRange(Constraint constraint, RangeController rangeController)
    {
        // Bounds are strict: an angle exactly at Min or Max counts as out of range.
        return constraint.GetCurrentAngle() < rangeController.Range.Max && constraint.GetCurrentAngle() > rangeController.Range.Min;
    }
}
