using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.ComponentBasedModel;

/// <summary>
/// Throttle pedal of the XE machines, with its lock. The pedal's value, or the locked one, is handed to the
/// drive train that reads its throttle through IThrotle.
/// </summary>
public class XEThrottle : BaseVehicleComponent
{
    private float _pedal;
    private float _lockedValue;
    private IThrotle _driveTrainThrottle;

    public bool IsThrottleLocked { get; private set; }

    public float NormalizedThrottle
    {
        get => IsThrottleLocked ? _lockedValue : _pedal;
        set
        {
            _pedal = value;
            HandThrottleToDriveTrain();
        }
    }

    public void Initialize(float throttle, float lockedThrottle, bool locked)
    {
        _driveTrainThrottle = GetComponent<IThrotle>();
        _pedal = throttle;
        _lockedValue = lockedThrottle;
        IsThrottleLocked = locked;
        HandThrottleToDriveTrain();
    }

    public void LockThrottle()
    {
        _lockedValue = _pedal;
        IsThrottleLocked = true;
    }

    public void UnlockThrottle()
    {
        IsThrottleLocked = false;
        HandThrottleToDriveTrain();
    }

    private void HandThrottleToDriveTrain()
    {
        if (_driveTrainThrottle != null)
            _driveTrainThrottle.NormalizedThrotle = NormalizedThrottle;
    }
}
