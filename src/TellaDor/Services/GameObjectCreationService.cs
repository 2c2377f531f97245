/*
 * Loads and instantiates prefabs synchronously and calls the callback before returning. Also
 * defines the abstract exercise step, whose training-manager service is injected.
 */
namespace TellaDor.Services
{
    using System;
    using UnityEngine;

    public interface IGameObjectCreationService
    {
        void GetEntity(string name, Action<GameObject> onLoaded);
        void NetCreate(GameObject prefab, Action<GameObject> onCreated);
    }

    /// <summary>
    /// Loads prefabs from the resources and creates them in the scene.
    /// </summary>
    public class GameObjectCreationService : IGameObjectCreationService
    {
        public void GetEntity(string name, Action<GameObject> onLoaded)
        {
            // Resources.Load returns null for an unknown name, and the cast gives null for an
            // asset that is not a GameObject; in both cases the callback receives null.
            onLoaded(Resources.Load(name) as GameObject);
        }

        public void NetCreate(GameObject prefab, Action<GameObject> onCreated)
        {
            onCreated(UnityEngine.Object.Instantiate(prefab));
        }
    }

    /// <summary>
    /// A step of a training-manager exercise.
    /// </summary>
    public abstract class BaseTrainingManagerStep
    {
        /// <summary>
        /// Zenject fills this property during injection, so it is null until the step has been
        /// injected.
        /// </summary>
        [Zenject.Inject]
        protected TrainingManager.ITrainingManagerService TmService { get; private set; }

        public abstract void InitializeInScene(IExerciseConfiguration exerciseConfiguration);
        public abstract void FinalizeInScene();
    }
}
