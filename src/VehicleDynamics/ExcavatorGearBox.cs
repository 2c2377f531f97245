namespace VehicleDynamics
{
    using VehicleDynamics.ComponentBasedModel;

    /// <summary>
    /// Excavator travel modes (rabbit fast, turtle slow) and the engine speed dial (gear wheel).
    /// </summary>
    public class ExcavatorGearBox : BaseVehicleComponent, IRabbitTurtleControl
    {
        public AngularSpeedMode CurrentMode { get; private set; } = AngularSpeedMode.TURTLE;
        public void SetGearWheelValue(float value)
        {
            GetComponent<DriveTrainController>()?.SetThrottle(value);
        }

        public bool IsRabbitModeActive() => CurrentMode == AngularSpeedMode.RABBIT;

        public void ActiveTurtleMode() => CurrentMode = AngularSpeedMode.TURTLE;

        public void ActiveRabbitMode() => CurrentMode = AngularSpeedMode.RABBIT;
    }
}
