namespace VehicleDynamics.ComponentBasedModel
{
    using TellaDor.Vehicles;
    using UnityEngine;

    /// <summary>
    /// A machine: holds the components on its GameObject and children, hands them their dependencies,
    /// initializes them, updates them every frame and tells them when a spawn starts and finishes.
    /// </summary>
    public class Vehicle : MonoBehaviour, IContainer, IUserVehicle
    {
        [SerializeField] private GameObject graphicVehicle;

        private IVehicleComponent[] _components;

        public GameObject GraphicVehicle => graphicVehicle;

        private void Start()
        {
            _components = GetComponentsInVehicle<IVehicleComponent>();

            foreach (var component in _components)
                component.InjectDependencies(this);

            foreach (var component in _components)
                component.Init();
        }

        private void Update()
        {
            foreach (var component in _components)
                component.OnUpdate();
        }

        public void StartSpawn()
        {
            foreach (var component in _components)
                component.OnStartSpawn();
        }

        public void FinishSpawn()
        {
            foreach (var component in _components)
                component.OnFinishSpawn();
        }

        public T GetVehicleComponent<T>() => GetComponentInVehicle<T>();

        public T GetComponentInVehicle<T>() => GetComponentInChildren<T>(true);

        public T[] GetComponentsInVehicle<T>() => GetComponentsInChildren<T>(true);

        public T GetComponentInGraphicVehicle<T>() => graphicVehicle.GetComponentInChildren<T>(true);
    }
}
