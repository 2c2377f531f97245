namespace VehicleDynamics
{
    /// <summary>
    /// Gearbox of the LPR2900 low-profile loader: the clutch stays open until it is released.
    /// </summary>
    public class LPR2900GearBox : XEGearBox
    {
        public override void Initialize()
        {
            base.Initialize();
            clutch.setEngage(false);
        }

        public void ClucthReleased() => clutch.setEngage(true);

        public void DesiredGearUp() => GearUp();

        public void DesiredGearDown() => GearDown();

        public void LeverGearChanged(LeverGears lever)
        {
            switch (lever)
            {
                case LeverGears.R: SetRMode(); break;
                case LeverGears.N: SetNMode(); break;
                case LeverGears.F: SetFMode(); break;
            }
        }
    }
}
