/// <summary>
/// The wheel loaders' drive train is the one BackhoeLoaderDriveTrain implements.
/// </summary>
public class WheelLoaderDriveTrain : BackhoeLoaderDriveTrain { }
