namespace TellaDor.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using TellaDor.Services.Network;
    using UnityEngine;
    using VehicleDynamics.ComponentBasedModel;

    /// <summary>
    /// Operations on the scene's deformable terrains.
    /// </summary>
    public interface IDeformableTerrainsOperationsService { }

    public interface ISceneryCargoManager { }

    /// <summary>
    /// The cargo of the scenery: the unload zones whose loads it follows, those of the instructor's vehicle among them.
    /// </summary>
    public class SceneryCargoManager : MonoBehaviour, ISceneryCargoManager, IDisposable
    {
        private readonly List<UnloadZoneContainer> _unloadZoneContainers = new List<UnloadZoneContainer>();

        public bool IsInitialized { get; private set; }
        public IReadOnlyList<UnloadZoneContainer> UnloadZoneContainers => _unloadZoneContainers;

        public void InitializedByService(IDeformableTerrainsOperationsService terrainsService, INetworkMessageService netService,
            VehicleDynamics.IVehicleService vehicleService, bool isSimulation, SimulatorModes.Mode simulatorMode)
        {
            IsInitialized = true;
        }

        public void AddedInstructorUnloadZoneContainerToSIM(UnloadZoneContainer unloadZoneContainer)
        {
            _unloadZoneContainers.Add(unloadZoneContainer);
        }

        public void Dispose()
        {
            _unloadZoneContainers.Clear();
            IsInitialized = false;
        }
    }

    /// <summary>
    /// The bucket of a machine or a prop, and the terrain its load comes from.
    /// </summary>
    public class BucketManager : MonoBehaviour
    {
        public AGXUnity.Model.DeformableTerrain Terrain { get; private set; }

        public void InitializedByService(AGXUnity.Model.DeformableTerrain terrain, SimulatorModes.Mode simulatorMode,
            float loadPercentage, bool isRemoteVehicle, bool isLocalVehicle)
        {
            Terrain = terrain;
            InitBucket();
        }

        public void InitBucket()
        {
            if (!Terrain)
                Terrain = FindAnyObjectByType<AGXUnity.Model.DeformableTerrain>();
        }
    }

    /// <summary>Marks a zone of the scene where machines unload.</summary>
    public class UnloadZoneChecker : MonoBehaviour { }

    /// <summary>Marks what holds an unloaded cargo (a dumper's body, a hopper).</summary>
    public class UnloadZoneContainer : MonoBehaviour { }

    /// <summary>Marks what deforms a terrain.</summary>
    public class TerrainModifier : MonoBehaviour { }

    public class ParticlesData : EventArgs { }

    public class DeformableTerrainService
    {
        public class TileModifiedEventArgs : EventArgs { }
    }

    public interface ISceneReplayService
    {
        List<GameObject> GraphicVehicles { get; }
    }

    /// <summary>
    /// A replay shows the vehicles' graphic models.
    /// </summary>
    public class SceneReplayService : ISceneReplayService
    {
        public List<GameObject> GraphicVehicles => UnityEngine.Object.FindObjectsOfType<Vehicle>().Select(v => v.GraphicVehicle).ToList();
    }
}
