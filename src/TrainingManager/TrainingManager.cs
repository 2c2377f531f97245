namespace TrainingManager
{
    using System.Collections.Generic;
    using MojoSharp.SmartObjects;
    using UnityEngine;

    /// <summary>
    /// An asset the training manager places in an exercise.
    /// </summary>
    public class TMAsset
    {
        public string Prefab;
        public bool AgxPhysics;
        public string Name;
        public bool Enabled;
        public Vector3 Position;
        public Vector3 Angle;
    }

    public interface ITrainingManagerService
    {
        void AddSmartObject(SmartAsset smartObject);
    }

    /// <summary>
    /// Keeps the smart objects of the exercise's assets.
    /// </summary>
    public class TrainingManagerService : ITrainingManagerService
    {
        public List<SmartAsset> SmartObjects { get; } = new List<SmartAsset>();

        public void AddSmartObject(SmartAsset smartObject)
        {
            SmartObjects.Add(smartObject);
        }
    }
}

namespace MojoSharp.SmartObjects
{
    using UnityEngine;

    /// <summary>
    /// Makes a GameObject an object of the training manager.
    /// </summary>
    public class SmartAsset : MonoBehaviour
    {
        public GameObject ParentObject;
    }
}
