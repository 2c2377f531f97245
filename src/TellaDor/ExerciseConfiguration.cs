namespace TellaDor
{
    using System.Collections.Generic;
    using TrainingManager;

    public interface IExerciseConfiguration
    {
        ExerciseTemplate ExerciseTemplate { get; }
    }

    /// <summary>
    /// The exercise the orchestrator runs: its template and the training-manager assets it places.
    /// </summary>
    public class ExerciseConfiguration : IExerciseConfiguration
    {
        public ExerciseTemplate ExerciseTemplate { get; set; } = new ExerciseTemplate();
    }

    public class ExerciseTemplate
    {
        public TrainingManagerExercise TrainingManagerExercise { get; set; } = new TrainingManagerExercise();
    }

    public class TrainingManagerExercise
    {
        public List<TMAsset> Assets { get; set; } = new List<TMAsset>();
    }
}
