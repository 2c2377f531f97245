namespace TellaDor.SimulatorModes
{
    public enum Mode { Simulation, Exercise, Instructor, Replay }

    public interface ISimulatorModes
    {
        Mode Mode { get; }
    }

    /// <summary>
    /// The mode this simulator runs in: the trainee's simulation or exercise, the instructor's station, or a replay.
    /// </summary>
    public class SimulatorModesService : ISimulatorModes
    {
        public SimulatorModesService(Mode mode)
        {
            Mode = mode;
        }

        public Mode Mode { get; }

        public bool IsInstructorMode() => Mode == Mode.Instructor;
        public bool IsReplayMode() => Mode == Mode.Replay;
        public bool IsSimulationMode() => Mode == Mode.Simulation || Mode == Mode.Exercise;
    }
}
