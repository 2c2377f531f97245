using UnityEngine;
using VehicleDynamics.ComponentBasedModel;

/// <summary>
/// Brakes of the 775 dumper. The service brake acts on the rear wheels, and on the front wheels while the
/// front brakes are on. Above the minimum speed to brake, the retarder adds to the rear wheels: the manual
/// lever and the automatic retarder control (ARC, from the ARC RPM up), scaled by the retarder modifier,
/// and the engine brake's force.
/// </summary>
public class DumperBrakes : BaseVehicleComponent
{
    [SerializeField] private DumperBrakesParametersScriptableObject parameters;

    private DriveTrainController _driveTrain;
    private float _serviceBrake;
    private float _retarderBrake;

    public bool AutoRetarderMode { get; set; }
    public bool EngineBrake { get; set; }
    public bool FrontBrakesOn { get; set; }

    public float FrontBrake => FrontBrakesOn ? _serviceBrake : 0;
    public float RearBrake => Mathf.Clamp01(_serviceBrake + RetarderBrake);

    public float RetarderBrake
    {
        get
        {
            if (_driveTrain.GetCurrentSpeed() < parameters.minSpeedToApplyBrakes)
                return 0;

            float retarder = _retarderBrake * parameters.brakeRetarderModifier;
            if (AutoRetarderMode)
            {
                float arc = Mathf.Clamp01((_driveTrain.GetRPMCombustionEngineAGX() - parameters.minRPMForARC) / parameters.maxDifRPMForARC);
                retarder = Mathf.Max(retarder, arc * parameters.brakeRetarderModifier);
            }
            if (EngineBrake)
                retarder += parameters.brakeEngineForce;

            return retarder;
        }
    }

    public override void InjectDependencies(IContainer container)
    {
        _driveTrain = container.GetVehicleComponent<DriveTrainController>();
    }

    public void SetServiceBrake(float value)
    {
        _serviceBrake = value;
    }

    public void SetRetarderBrake(float value)
    {
        _retarderBrake = value;
    }
}
