namespace VehicleDynamics
{
    using agxDriveTrain;
    using UnityEngine;
    using VehicleDynamics.ComponentBasedModel;

    /// <summary>
    /// Gearbox of the XE wheel loaders: the AGX clutch and gear the drive train connects between the engine
    /// shaft and the wheels. The lever picks the direction, the gear its ratio; in N the gear passes nothing.
    /// </summary>
    public class XEGearBox : BaseVehicleComponent
    {
        public enum LeverGears { R, N, F }

        [SerializeField] private float[] gearRatios = { 4.0f, 2.2f, 1.3f, 0.8f };

        public DryClutch clutch;
        public Gear gear;

        private LeverGears _lever = LeverGears.N;
        private int _maxGear;

        public int CurrentGear { get; private set; } = 1;

        public virtual void Initialize()
        {
            clutch = new DryClutch();
            clutch.setEngage(true);
            gear = new Gear();
            _maxGear = gearRatios.Length;
            UpdateGear();
        }

        public void GearUp() => SetGear(CurrentGear + 1);
        public void GearDown() => SetGear(CurrentGear - 1);

        /// <summary>
        /// The progressive shift raises or lowers the highest gear the lever may reach.
        /// </summary>
        public void ProgressiveGearUp()
        {
            _maxGear = Mathf.Min(_maxGear + 1, gearRatios.Length);
            SetGear(CurrentGear);
        }

        public void ProgressiveGearDown()
        {
            _maxGear = Mathf.Max(_maxGear - 1, 1);
            SetGear(CurrentGear);
        }

        public void SetRMode() => SetLever(LeverGears.R);
        public void SetNMode() => SetLever(LeverGears.N);
        public void SetFMode() => SetLever(LeverGears.F);

        private void SetLever(LeverGears lever)
        {
            _lever = lever;
            UpdateGear();
        }

        private void SetGear(int value)
        {
            CurrentGear = Mathf.Clamp(value, 1, _maxGear);
            UpdateGear();
        }

        private void UpdateGear()
        {
            float direction = _lever == LeverGears.F ? 1 : _lever == LeverGears.R ? -1 : 0;
            gear.setGearRatio(direction * gearRatios[CurrentGear - 1]);
        }
    }
}
