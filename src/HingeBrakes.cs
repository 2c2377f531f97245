/// <summary>
/// A brake on a wheel hinge: its motor holds the wheel at zero speed with a force up to value × force.
/// </summary>
public static class HingeBrakes
{
    public static void Apply(agx.Hinge[] hinges, float value, float force)
    {
        foreach (var hinge in hinges)
        {
            hinge.getMotor1D().setEnable(value > 0);
            hinge.getMotor1D().setSpeed(0);
            hinge.getMotor1D().setForceRange(new agx.RangeReal(-value * force, value * force));
        }
    }
}
