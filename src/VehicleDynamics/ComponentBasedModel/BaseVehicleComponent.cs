namespace VehicleDynamics.ComponentBasedModel
{
    using UnityEngine;

    /// <summary>
    /// Gives a vehicle component the other components of its vehicle.
    /// </summary>
    public interface IContainer
    {
        T GetVehicleComponent<T>();
    }

    /// <summary>
    /// The lifecycle a vehicle runs on each of its components.
    /// </summary>
    public interface IVehicleComponent
    {
        void InjectDependencies(IContainer container);
        void Init();
        void OnUpdate();
        void OnStartSpawn();
        void OnFinishSpawn();
    }

    public class BaseVehicleComponent : MonoBehaviour, IVehicleComponent
    {
        public virtual void InjectDependencies(IContainer container) { }
        public virtual void Init() { }
        public virtual void OnUpdate() { }
        public virtual void OnStartSpawn() { }
        public virtual void OnFinishSpawn() { }
    }

    public class AlgoryxBaseVehicleComponent : AGXUnity.ScriptComponent, IVehicleComponent
    {
        public virtual void InjectDependencies(IContainer container) { }
        public virtual void Init() { }
        public virtual void OnUpdate() { }
        public virtual void OnStartSpawn() { }
        public virtual void OnFinishSpawn() { }
    }
}
