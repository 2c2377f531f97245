namespace VehicleDynamics
{
    /// <summary>
    /// Positions of the 775 dumper's automatic gear lever.
    /// </summary>
    public enum GearboxAutomaticGear { R, N, D }

    /// <summary>
    /// Gearbox of the 775 dumper: the lever picks the direction, the sequential buttons the gear.
    /// The clutch stays open until it is released.
    /// </summary>
    public class Dumper775GearBox : XEGearBox
    {
        public override void Initialize()
        {
            base.Initialize();
            clutch.setEngage(false);
        }

        public void ClucthReleased() => clutch.setEngage(true);

        public void SetAutomaticMode(GearboxAutomaticGear lever)
        {
            switch (lever)
            {
                case GearboxAutomaticGear.R: SetRMode(); break;
                case GearboxAutomaticGear.N: SetNMode(); break;
                case GearboxAutomaticGear.D: SetFMode(); break;
            }
        }

        public void ShiftSecuencialGear(int direction)
        {
            if (direction > 0)
                GearUp();
            else
                GearDown();
        }
    }
}
