/*
 * Abstract AGXUnity component that keeps engine readings and ignition state for a subclass that
 * owns a CombustionEngine and PowerLine. Nothing here creates them, so _combustionEngine must be
 * set before the first Update. Each Update reads RPM, adds fuel used and starts or stops the
 * engine from the ignition flags. Speed, throttle, brake and clutch handling are left to
 * subclasses.
 */
using AGXUnity;
using agxDriveTrain;
using agxPowerLine;
using UnityEngine;

public abstract class CombustionEngineBase : ScriptComponent
{
    [SerializeField] protected bool allowExternalInput;

    protected CombustionEngine _combustionEngine;
    protected PowerLine _powerLine;

    [SerializeField] protected CombustionParametersScriptableObject _parameters = default;

    [SerializeField] protected float _rpm;
    [SerializeField] protected double _totalFuel;
    [SerializeField] protected float _mass;

    [SerializeField] protected float maxSpeed = 71f;

    [SerializeField] public bool IgnitionCmd = false;
    public bool IgnitionEnabled = false;

    [Tooltip("Powertrain enabled gets throttle input and provides output torque")]
    public bool PowerTrainEnabled = true;
    /// <summary>
    /// Set only by Update. The engine starts once IgnitionEnabled and IgnitionCmd are both true,
    /// and stops when IgnitionEnabled goes false; clearing IgnitionCmd alone keeps it running.
    /// </summary>
    bool EngineRunning = false;

    public bool IsRunning => EngineRunning;


    public abstract void SetBrake(float value);
    public abstract  void SetThrottle(float throttle);
    public abstract  void SetClutch(bool enabler);


    protected void Update()
    {
        
        _rpm = (float)_combustionEngine.getRPM();

        // Air mass flow divided by the air-fuel ratio is the fuel mass flow. It is multiplied by
        // the simulation time step and added once per Update.
        _totalFuel += _combustionEngine.getCylinderAirMassFlow() / _combustionEngine.getAirFuelRatio() * GetSimulation().getTimeStep();

        if (!EngineRunning && IgnitionEnabled && IgnitionCmd) {
            EngineRunning = true;
            StartEngine(true);
        }

        if (EngineRunning && !IgnitionEnabled) {
            EngineRunning = false;
            StartEngine(false);
        }

    }

    /// <summary>
    /// _mass is not reset first, so each call adds every child RigidBody's mass again.
    /// </summary>
    protected void CalculateMass()
    {
        foreach (RigidBody r in GetComponentsInChildren<RigidBody>()) {
            _mass += r.MassProperties.Mass.Value;
        }
    }

    public void EngineController(bool enabler)
    {
        if (_combustionEngine != null) {
            _combustionEngine.setEnable(enabler);
        }
    }


    public  abstract float GetCurrentSpeed();

    public float GetRPM()
    {
        return _rpm;
    }

    public double GetTotalFuel()
    {
        return _totalFuel;
    }

    public float GetMaxSpeed() {
        return maxSpeed;
    }

    public float GetNormalizedSpeed()
    {
        // With maxSpeed at its default of 71, a speed of 35.5 gives 0.5.
        return GetCurrentSpeed() / maxSpeed;
    }

    public float GetMass()
    {
        return _mass;
    }

    public void StartEngine(bool enable)
    {
        EngineController(enable);
    }

    public void StopEngine()
    {
        EngineController(false);
    }

    public bool IsEngineStarted() {
        return _combustionEngine.getEnable();
    }
}
