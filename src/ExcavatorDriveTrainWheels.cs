/// <summary>
/// Drive train of the excavator on wheels: the left and right wheels are driven as the tracks' sides are.
/// </summary>
public class ExcavatorDriveTrainWheels : ExcavatorDriveTrain { }
