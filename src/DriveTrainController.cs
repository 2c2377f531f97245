/*
 * Base AGX drive train that fills the vehicle framework's IEngineExtended interface. Initialize
 * loads the engine parameters, and CreateEngine or a subclass builds the power line and a stopped
 * engine from them. Ignition key events set IgnitionEnabled and IgnitionCmd through the handler
 * subscribed in InjectDependencies. Update reads them to start or stop the engine, records RPM and
 * fuel, and eases a smoothed RPM that Rpm, the vibration values and GetRPMmod report. Many
 * interface members return fixed values, and the temperatures are inspector values exposed through
 * properties.
 */
using AGXUnity;
using agxDriveTrain;
using agxPowerLine;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.ComponentBasedModel;
using Zenject;

public class DriveTrainController : AlgoryxBaseVehicleComponent, IEngineExtended
{
    [SerializeField] protected bool allowExternalInput;

    protected CombustionEngine _combustionEngine;

    protected   PowerLine _powerLine;

    [SerializeField] protected CombustionParametersScriptableObject _parameters = default;

    [SerializeField] protected float _rpm;
    [SerializeField] protected double _totalFuel;
    [SerializeField] protected float _mass;

    [SerializeField] protected float maxSpeed;

    [SerializeField] public bool IgnitionCmd = false;
    [SerializeField] protected float engineTemp = 90f;
    [SerializeField] protected float minEngineTemp = 20f;
    [SerializeField] protected float maxEngineTemp = 150f;
    [SerializeField] protected float hydraulicOilTemp = 72f;
    [SerializeField] protected float minHydraulicOilTemp = 0f;
    [SerializeField] protected float maxHydraulicOilTemp = 150f;
    [SerializeField] protected float defLiquidLvl = 0.50f;
    [SerializeField] protected float transmissionOilTemp = 90f;
    [SerializeField] protected float minTransmissionOilTemp = 20f;
    [SerializeField] protected float maxTransmissionOilTemp = 150;
    [SerializeField] protected float minRPMmod = 1f;
    [SerializeField] protected float maxRPMmod = 2f;
    public CombustionEngineParameters _engineParameters;
    [SerializeField] protected float _maxRPM;
    [SerializeField] protected float _minRPM;
    [SerializeField] protected float rpmAnimModifier;
    protected float customRPM;
    protected float desiredRPM;

    public bool IgnitionEnabled = false;

    IIgnitionController _ignitionController;

    /// <summary>
    /// Smoothed RPM as a fraction of _maxRPM, used by both vibration properties.
    /// </summary>
    float normalizedRPM => GetRPM() / _maxRPM;
    protected override bool Initialize()
    {
        // Only loads _engineParameters. Subclasses call this before constructing a
        // CombustionEngine from those parameters.
        _engineParameters = _parameters.GetParameters();
        return true;
    }

    protected virtual void Update()
    {
        // _combustionEngine must exist by the first Update, since it is read here without a null
        // check.
        _rpm = (float)_combustionEngine.getRPM();
        _totalFuel += _combustionEngine.getCylinderAirMassFlow() / _combustionEngine.getAirFuelRatio() * Time.deltaTime;

        // StartEngine is virtual, so an override also runs when ignition starts or stops the
        // engine.
        if (!IsEngineStarted() && IgnitionEnabled && IgnitionCmd) {
            StartEngine(true);
        }

        if (IsEngineStarted() && !IgnitionEnabled) {
            StartEngine(false);
        }

        CalculateCustomRPM();
    }

    protected void CalculateMass()
    {
        // Sums the bodies under the parent transform, including siblings of this object. It needs
        // a parent, and _mass is not reset first.
        foreach (RigidBody r in transform.parent.GetComponentsInChildren<RigidBody>()) {
            _mass += r.MassProperties.Mass.Value;
        }
    }

    /// <summary>
    /// The power line and its combustion engine, stopped, that a drive train connects to its wheels.
    /// </summary>
    protected void CreateEngine()
    {
        _powerLine = new PowerLine();
        GetSimulation().add(_powerLine);
        _combustionEngine = new CombustionEngine(_engineParameters);
        _combustionEngine.setThrottle(0);
        _powerLine.add(_combustionEngine);
        // Starting disabled leaves the decision to run to Update's ignition handling.
        _combustionEngine.setEnable(false);
    }

    void EngineController(bool enabler)
    {
        // A null engine makes this a no-op. Throttle is zeroed on both start and stop, so the
        // engine restarts idle until the next SetThrottle.
        if (_combustionEngine != null) {
            _combustionEngine.setThrottle(0);
            _combustionEngine.setEnable(enabler);
        }
    }

    public virtual void SetBrake(float value) { }
    public virtual void SetThrottle(float throttle) { }

    public virtual void SetClutch(bool enabler) { }
    public virtual void SetClutch(float enabler) { }


    public virtual float GetCurrentSpeed() { return 0f;  }
    public virtual bool IsGoingForward() { return true; }

    public float GetRPMCombustionEngineAGX()
    {
        // The raw AGX RPM from the last Update rounded to two decimals, for example 1234.567
        // becomes 1234.57, unlike GetRPM, which returns the smoothed value.
        return (float)System.Math.Round(_rpm, 2);
    }

    protected virtual float GetRPM()
    {
        return (float)System.Math.Round(GetCustomRPM(), 2);
    }

    float GetCustomRPM()
    {
        return customRPM;
    }
    protected virtual void CalculateCustomRPM()
    {
        // The base version maps the engine's own throttle over _minRPM.._maxRPM, or targets 0 when
        // the engine is stopped.
        desiredRPM = IsEngineStarted() ? MathUtils.Scale((float)_combustionEngine.getThrottle(), 0, 1, _minRPM,_maxRPM) : 0;
        // Moves a fraction deltaTime / rpmAnimModifier toward the target each frame. With 0.02 s
        // and a modifier of 0.5 that fraction is 0.04, so 0 toward 2000 gives 80. A modifier of 0
        // jumps straight to the target because Lerp clamps the fraction to 1.
        customRPM = Mathf.Lerp(customRPM, desiredRPM, Time.deltaTime / rpmAnimModifier);
    }

    public double GetTotalFuel()
    {
        return _totalFuel;
    }

    public float GetMaxSpeed()
    {
        return maxSpeed;
    }

    public float GetNormalizedSpeed()
    {
        // maxSpeed has no default here, so left at 0 the float division gives infinity or NaN.
        return GetCurrentSpeed() / maxSpeed;
    }

    public float GetMass()
    {
        return _mass;
    }

    public virtual void StartEngine(bool enable)
    {
        EngineController(enable);
    }

    public void StopEngine()
    {
        EngineController(false);
    }

    public bool IsEngineStarted()
    {
        return _combustionEngine.getEnable();
    }

    public float engineTemperature { get => engineTemp; set => engineTemp = value; }
    public float minEngineTemperature { get => minEngineTemp; }
    public float maxEngineTemperature { get => maxEngineTemp; }
    public float hydraulicOilTemperature { get => hydraulicOilTemp; set => hydraulicOilTemp = value; }
    public float minHydraulicOilTemperature { get => minHydraulicOilTemp; }
    public float maxHydraulicOilTemperature { get => maxHydraulicOilTemp; }
    public float defLiquidLevel { get => defLiquidLvl; }
    public float transmissionOilTemperature { get => transmissionOilTemp; set => transmissionOilTemp = value; }
    public float minTransmissionOilTemperature { get => minTransmissionOilTemp; }
    public float maxTransmissionOilTemperature { get => maxTransmissionOilTemp; }
    /// <summary>
    /// Clamped 0..1. With the defaults, (90 − 20) / (150 − 20) ≈ 0.54.
    /// </summary>
    public float transmissionOilTempNorm => Mathf.InverseLerp(minTransmissionOilTemp, maxTransmissionOilTemp, transmissionOilTemp);
    public float refrigerantTemperature => 0f;
    /// <summary>
    /// Valid only after Initialize has loaded _engineParameters.
    /// </summary>
    public float IdleRpm => (float)_engineParameters.idleRPM;
    public float MinRpm => _minRPM;
    public float MaxRpm => _maxRPM;

    public bool CanStall { get; set; } 
    public Vector3 MaxAccelerationInfractionThreshold => Vector3.zero;
    public float MaxSpeed => 0f; 
    public int MaxSpeedInfractionLimit => 0; 
    /// <summary>
    /// Both setters assign to their value parameter, so the properties always read 0.
    /// </summary>
    public float SelfAlignmentTorqueFactor { get => 0f; set => value = 0f; }
    public float AccelerationMSFactor { get => 0f; set => value = 0f; }

    public bool PowerTrainEnabled { get; set; }



    public override void InjectDependencies(IContainer container)
    {
        _ignitionController = container.GetVehicleComponent<IIgnitionController>();
        // Ignition changes reach this component only through this subscription.
        _ignitionController.OnStatusChanged += OnIgnitionKeyStatusChange;
    }

    void OnIgnitionKeyStatusChange(IgnitionState newState)
    {
        // Example: with the engine stopped, On sets both flags and the next Update starts it.
        // Switching to Off while running clears both and the next Update stops it. On while
        // running clears only IgnitionCmd, so the engine keeps running.
        if (IsEngineStarted()) {
            if (newState != IgnitionState.Ignite) {
                IgnitionCmd = false;
            }
            if (newState == IgnitionState.Off || newState == IgnitionState.Ignite) {
                IgnitionEnabled = false;
            }
            
        }
        else {
            if (newState == IgnitionState.Off || newState == IgnitionState.On) {
                IgnitionEnabled = true;
            }
            if (newState == IgnitionState.Ignite || newState == IgnitionState.On) {
                IgnitionCmd = true;
            }
        }


    }

    /// <summary>
    /// Accepted for the interface; fuel flow is not changed.
    /// </summary>
    public void BlockFuelFlow(bool isBlocked)
    {
    }

    public float EngineLoad()
    {
        return 0;
    }

    public float GetEngineFuelRate()
    {
        // Current fuel mass flow, the same quantity Update integrates into _totalFuel.
        return (float)(_combustionEngine.getCylinderAirMassFlow() / _combustionEngine.getAirFuelRatio());
    }

    public bool IsStalled()
    {
        return false;
    }

    public bool IsWorking()
    {
        return IsEngineStarted();
    }

    public float Power()
    {
        return 0;
    }

    public float Rpm()
    {
        return GetRPM();
    }

    public float NormalizedEngineVibration { get { return IsWorking() ? normalizedRPM : 0f; } }

    /// <summary>
    /// Follows IgnitionCmd rather than whether the engine is running.
    /// </summary>
    public float NormalizedIgnitionVibration { get { return IgnitionCmd ? normalizedRPM : 0f; } }

    public float GetRPMmod()
    {
        // Clamps the smoothed RPM to _minRPM.._maxRPM, then rescales it with MathUtils.Scale into
        // minRPMmod..maxRPMmod, which default to 1..2.
        return MathUtils.Scale(Mathf.Clamp(GetRPM(), _minRPM,_maxRPM), _minRPM, _maxRPM, minRPMmod, maxRPMmod);
    }

    public void SetFuelRatio(float ratio)
    {
    }

    public float Torque()
    {
        return 0;
    }
}
