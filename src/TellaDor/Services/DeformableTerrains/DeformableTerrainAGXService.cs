/*
 * Links the AGX deformable terrains in the scene to vehicle shovels, buckets and particle
 * detectors, in a way that depends on the simulator mode. Zenject fills the dependencies through
 * Resolve. InitializeInScene then collects the terrains, height fields and unload zone checkers,
 * applies material and particle scaling, adds every shovel to every terrain and binds vehicle
 * components to the first terrain. Exercise and Instructor modes exchange the instructor vehicle's
 * network id. The instructor sends its own id once, and the exercise side binds that vehicle to
 * the terrain. FinalizeInScene removes the message handler and disposes the cargo manager.
 */
using System.Collections.Generic;
using AGXUnity;
using AGXUnity.Collide;
using AGXUnity.Model;
using CirclonService;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using TellaDor.Vehicles;
using UnityEngine;
using Zenject;

namespace TellaDor.Services.DeformableTerrains
{
    /// <summary>
    /// As a MonoService this is a component, and it expects a SceneryCargoManager on the same
    /// GameObject, because Exercise and Instructor modes fetch that manager with GetComponent.
    /// </summary>
    public class DeformableTerrainAGXService : MonoService, IDeformableTerrainsOperationsService
    {
        #region Properties

        override public string ServiceName => "DeformableTerrainAGXService";
        /// <summary>
        /// Read once in Resolve, it chooses the branch taken in InitializeInScene, InitNet and
        /// NetDispose, so a later mode change is not seen.
        /// </summary>
        TellaDor.SimulatorModes.Mode _simulatorMode;

        VehicleDynamics.IVehicleService _vehicleService;
        VehicleFactory.IVehicleConfigurationParserService _vehicleConfigurationService;
        TellaDor.Configuration.IConfiguration _configuration;
        ISceneReplayService _replayService;

        /// <summary>
        /// Set in InitializeInScene for Exercise and in InitNet for Instructor; it stays null in
        /// Replay, which is why FinalizeInScene checks it before disposing.
        /// </summary>
        SceneryCargoManager sceneryCargoManager;
        /// <summary>
        /// Assigned only in Exercise mode, so GetUserLoadManager returns null in every other mode.
        /// </summary>
        VehicleDynamics.ILoadManager userLoadManager;
        /// <summary>
        /// The three lists are null until InitializeInScene runs; only index 0 of this list is
        /// handed to vehicle components, while every entry receives the shovels.
        /// </summary>
        List<AGXUnity.Model.DeformableTerrain> _deformableTerrains;
        List<HeightField> _heightFields;
        List<UnloadZoneChecker> _unloadZoneChecker;
        /// <summary>
        /// Comes from the main vehicle, the remote vehicle's graphic or the first replay vehicle,
        /// depending on mode.
        /// </summary>
        ShovelDescriptor _shovelDescriptor;

        [Inject]
        INetworkMessageService netService;
        NetworkMessageID networkMessageId;
        /// <summary>
        /// Keeps SendNetIdVehicle to a single send for the life of this instance.
        /// </summary>
        bool _initialrequest;

        #endregion

        #region Events

        public event System.Action IsVehiclePoolReady;

        override public event ServiceReady OnServiceReady;
        override public event ServiceInitializationFailed OnServiceFailed;

        public event System.EventHandler<DeformableTerrainService.TileModifiedEventArgs> TileModifiedTerrain;
        public event System.EventHandler<ParticlesData> Replay_ParticlesModify;

        #endregion

        #region Methods

        /// <summary>
        /// Zenject method injection; replayService is optional and may be null, and it is only
        /// dereferenced in Replay mode.
        /// </summary>
        [Inject]
        public void Resolve(VehicleDynamics.IVehicleService vehicleService, TellaDor.SimulatorModes.ISimulatorModes simulatorModes,
            VehicleFactory.IVehicleConfigurationParserService parser, TellaDor.Configuration.IConfiguration configuration,
            [InjectOptional] ISceneReplayService replayService)
        {
            _vehicleService = vehicleService;
            _simulatorMode = simulatorModes.Mode;
            _vehicleConfigurationService = parser;
            _configuration = configuration;
            _replayService = replayService;
        }

        /// <summary>
        /// Steps run in this order: duplicate check, scene scan, terrain properties, mode-specific
        /// wiring, networking, then the ready flag and event. In each mode, shovels are added to
        /// the terrains before buckets and shovels are bound to them.
        /// </summary>
        public void InitializeInScene(IExerciseConfiguration exerciseConfiguration)
        {
            if (CheckInstance())
            {
                // A second instance reports failure and returns early, so IsServiceReady stays
                // false and OnServiceReady is not raised.
                OnServiceFailed?.Invoke(this, 19, (int)ServiceInitializationFailReason.FailedForInternalError, string.Format("Service {0} has been instanced twice", ServiceName));
                return;
            }

            // FindObjectsOfType only returns active objects present at this moment, so terrains
            // loaded later are not included.
            _deformableTerrains = new List<AGXUnity.Model.DeformableTerrain>(FindObjectsOfType<AGXUnity.Model.DeformableTerrain>());
            _heightFields = new List<HeightField>(FindObjectsOfType<HeightField>());
            _unloadZoneChecker = new List<UnloadZoneChecker>(FindObjectsOfType<UnloadZoneChecker>());

            // The invariant culture makes a value like "0.5" parse the same on any locale; a
            // missing or non-numeric setting throws here, before readiness is signalled.
            SetDeformableTerrainProperties(float.Parse(_configuration.GetValue("Configuration_ParticleSize"), System.Globalization.CultureInfo.InvariantCulture));

            if (_simulatorMode == TellaDor.SimulatorModes.Mode.Exercise)
            {
                _shovelDescriptor = _vehicleService.MainVehicle.GetComponentInVehicle<ShovelDescriptor>();
                userLoadManager = _vehicleService.MainVehicle.GetComponentInVehicle<VehicleDynamics.ILoadManager>();

                var loadPercentage = _vehicleConfigurationService.MotorVehicleParsedSettings.loadPercentage;

                // Every shovel's sand visual starts hidden.
                foreach (var sPar in _shovelDescriptor.shovels)
                {
                    sPar.SandAmountGO.SetActive(false);
                }

                AddShovelReferencesToDeformableTerrains();

                AddDeformableTerrainsReferencesInSIM(loadPercentage);
                sceneryCargoManager = GetComponent<SceneryCargoManager>();
                // Exercise passes no network service and true, whereas Instructor mode passes
                // netService and false from InitNet.
                sceneryCargoManager.InitializedByService(this, null, _vehicleService, true, _simulatorMode);
            }
            else if (_simulatorMode == TellaDor.SimulatorModes.Mode.Instructor)
            {
                _shovelDescriptor = _vehicleService.RemoteMotorVehicle.GetComponentInGraphicVehicle<ShovelDescriptor>();

                var loadPercentage = _vehicleConfigurationService.MotorVehicleParsedSettings.loadPercentage;
                AddShovelReferencesToDeformableTerrains();

                AddDeformableTerrainsReferencesInPI(loadPercentage);
            }
            else if (_simulatorMode == TellaDor.SimulatorModes.Mode.Replay)
            {
                // Replay takes the first graphic vehicle, so an empty list throws; only the
                // shovels are registered, and no bucket or detector is bound.
                _shovelDescriptor = _replayService.GraphicVehicles[0].GetComponentInChildren<ShovelDescriptor>();
                AddShovelReferencesToDeformableTerrains();
            }

            // In Instructor mode this call is also where sceneryCargoManager gets assigned.
            InitNet();
            IsServiceReady = true;
            OnServiceReady?.Invoke(this);
        }

        /// <summary>
        /// For each terrain, the material comes from the user vehicle's AGX parameters when they
        /// exist, otherwise the terrain keeps its own; the particle size scaling is applied in
        /// either case.
        /// </summary>
        private void SetDeformableTerrainProperties(float size)
        {
            if (_deformableTerrains != null && _deformableTerrains.Count > 0)
            {
                foreach (AGXUnity.Model.DeformableTerrain deformable in _deformableTerrains)
                {
                    AGXVehicleParametersData AGXParameters = _vehicleConfigurationService.UserVehicle.AGXVehicleParameters;
                    if (AGXParameters != null)
                        deformable.TerrainMaterial = AGXParameters.DeformableTerrainMaterial;
                    deformable.GetProperties().setSoilParticleSizeScaling(size);
                }
            }
        }

        /// <summary>
        /// Does nothing when no terrains were collected or before InitializeInScene has run.
        /// </summary>
        public void ClearAllParticlesFromDeformableTerrain()
        {
            if (_deformableTerrains != null && _deformableTerrains.Count > 0)
            {
                foreach (AGXUnity.Model.DeformableTerrain deformable in _deformableTerrains)
                {
                    deformable.Native.clearAllSoilParticles();
                }
            }
        }

        /// <summary>
        /// Instructor mode binds both the remote vehicle's graphic and the local main vehicle to
        /// the first terrain. The remote shovel gets true and the local one false, and the last
        /// bucket flag is false for remote and true for local. Missing components are skipped by
        /// the null checks, but shovels[0] still requires at least one shovel.
        /// </summary>
        private void AddDeformableTerrainsReferencesInPI(float initLoadPercentage)
        {
            if (_deformableTerrains != null && _deformableTerrains.Count > 0)
            {
                var remoteUserVehicle = _vehicleService.RemoteMotorVehicle;
                var mainUserVehicle = _vehicleService.MainVehicle;

                var remoteBucket = remoteUserVehicle.GraphicVehicle.GetComponentInChildren<BucketManager>();
                var remoteShovel = remoteUserVehicle.GraphicVehicle.GetComponentInChildren<ShovelManager>();
                var remoteDetector = remoteUserVehicle.GraphicVehicle.GetComponentInChildren<AGXParticlesDetector>();

                remoteBucket?.InitializedByService(_deformableTerrains[0], _simulatorMode,
                   initLoadPercentage, false, false);
                remoteShovel?.InitializedByService(_shovelDescriptor.shovels[0],_deformableTerrains[0], 
                    true, _simulatorMode);

                remoteDetector?.SetDeformableTerrain(_deformableTerrains[0]);

                var localBucket = mainUserVehicle.GetComponentInVehicle<BucketManager>();
                var localShovel = mainUserVehicle.GetComponentInVehicle<ShovelManager>();
                var localDetector = mainUserVehicle.GetComponentInVehicle<AGXParticlesDetector>();

                localBucket?.InitializedByService(_deformableTerrains[0], _simulatorMode,
                    initLoadPercentage, false, true);
                localShovel?.InitializedByService(_shovelDescriptor.shovels[0], _deformableTerrains[0], 
                    false, _simulatorMode);

                localDetector?.SetDeformableTerrain(_deformableTerrains[0]);
            }
        }

        /// <summary>
        /// Exercise mode binds every particle detector found in the main vehicle, unlike the
        /// Instructor path, which binds one per vehicle.
        /// </summary>
        private void AddDeformableTerrainsReferencesInSIM(float initLoadPercentage)
        {
            if (_deformableTerrains != null && _deformableTerrains.Count > 0)
            {
                var userBucket = _vehicleService.MainVehicle.GetComponentInVehicle<BucketManager>();
                var userShovel = _vehicleService.MainVehicle.GetComponentInVehicle<ShovelManager>();
                var userDetector = _vehicleService.MainVehicle.GetComponentsInVehicle<AGXParticlesDetector>();

                userBucket?.InitializedByService(_deformableTerrains[0], _simulatorMode,
                    initLoadPercentage, false, false);
                userShovel?.InitializedByService(_shovelDescriptor.shovels[0],
                    _deformableTerrains[0], false, _simulatorMode);

                foreach (var dec in userDetector)
                {
                    dec?.SetDeformableTerrain(_deformableTerrains[0]);
                }
            }
        }

        /// <summary>
        /// Forms every pairing of terrain and shovel; for example 2 terrains and 3 shovels give 6
        /// Add calls. When _shovelDescriptor is null the lifted comparison null &gt; 0 is false, so
        /// the error is logged instead.
        /// </summary>
        private void AddShovelReferencesToDeformableTerrains()
        {
            if (_shovelDescriptor?.shovels.Length > 0
                && _deformableTerrains.Count > 0)
            {
                foreach (AGXUnity.Model.DeformableTerrain d in _deformableTerrains)
                {
                    foreach (ShovelParameters parameters in _shovelDescriptor.shovels)
                    {
                        d.Add(parameters.deformableTerrainShovel);
                        print("ShovelManagerInitializer: Shovel added " + parameters.deformableTerrainShovel);
                    }
                }
            }
            else
                Debug.LogError("DeformableTerrainAGXService: Shovel not found at shovelDescriptor or not found DeformableTerrain.");
        }

        /// <summary>
        /// Unregisters the message handler first, then disposes the cargo manager when one was
        /// created.
        /// </summary>
        public void FinalizeInScene()
        {
            NetDispose();
            if (ObjectUtil.IsNotNull(sceneryCargoManager))
                sceneryCargoManager.Dispose();
        }

        public void OnExerciseEndInScene()
        {

        }

        #endregion

        #region service interface

        /// <summary>
        /// Null in Replay mode and before initialization.
        /// </summary>
        public ISceneryCargoManager GetSceneryCargoManager()
        {
            return sceneryCargoManager;
        }

        public VehicleDynamics.ILoadManager GetUserLoadManager()
        {
            return userLoadManager;
        }

        /* Vacio ya que las llamadas de registro y des registro del evento OnDeformedterrain se hacen instantáneamente sobre el dominio del 
         * deformador y del terreno de la librería AGX, dado que esta gestiona los eventos de estos componentes públicamente.
         */
        public void RegisterTerrain(DeformableTerrain terrain) { }

        public void RegisterTerrainModifier(TerrainModifier modifier) { }

        public void UnregisterTerrain(DeformableTerrain terrain) { }

        public void UnregisterTerrainModifier(TerrainModifier modifier) { }

        public void NetNotifyMeshTileModified(int zoneid, int tileindex)
        {
        }

        public void ApplyReplayMessageDataToTerrain(int zoneID, int[] compressedData)
        {
        }

        public void ApplyReplayMessageDataToParticles(ParticlesData data)
        {
        }

        public void RestoreTerrainInitialStatus()
        {

        }

        public void ResetParticlesData()
        {
        }

        public void ParticlesPause(bool enable)
        {
        }

        public void NotifyTileModified(int zoneid, int tileindex)
        {
        }

        /// <summary>
        /// Returns the service's own list, so changes made by a caller affect the service.
        /// </summary>
        public List<AGXUnity.Model.DeformableTerrain> GetDeformableTerrains()
        {
            return _deformableTerrains;
        }

        public List<HeightField> GetHeightFields()
        {
            return _heightFields;
        }

        public List<UnloadZoneChecker> GetUnloadZoneCheckers()
        {
            return _unloadZoneChecker;
        }

        #endregion

        #region net

        /// <summary>
        /// Exercise listens for the instructor vehicle id. Instructor sets up the networked cargo
        /// manager, registers a broadcast of that message type to the other clients and then sends
        /// its own id.
        /// </summary>
        private void InitNet()
        {
            if (_simulatorMode == TellaDor.SimulatorModes.Mode.Exercise)
            {
                netService.RegisterServerMessageHandler(NetMessageType.INSTRUCTOR_VEHICLE_NETID, ReceiveNetIdVehicle);
            }
            else if (_simulatorMode == TellaDor.SimulatorModes.Mode.Instructor)
            {
                sceneryCargoManager = GetComponent<SceneryCargoManager>();
                sceneryCargoManager.InitializedByService(this, netService, _vehicleService,
                    false, _simulatorMode);
                netService.RegisterServerBroadcastOthers<NetIdentityNetMessage>(
                    NetMessageType.INSTRUCTOR_VEHICLE_NETID);
                SendNetIdVehicle();
            }
        }

        /// <summary>
        /// Both modes remove the same handler; Replay registered nothing, so nothing is removed.
        /// </summary>
        private void NetDispose()
        {
            if (_simulatorMode == TellaDor.SimulatorModes.Mode.Exercise)
            {
                netService.UnRegisterServerMessageHandler(NetMessageType.INSTRUCTOR_VEHICLE_NETID);
            }
            else if (_simulatorMode == TellaDor.SimulatorModes.Mode.Instructor)
            {
                netService.UnRegisterServerMessageHandler(NetMessageType.INSTRUCTOR_VEHICLE_NETID);
            }
        }

        /// <summary>
        /// ClientScene.FindLocalObject returns null when no spawned object has that netId.
        /// </summary>
        private void ReceiveNetIdVehicle(UnityEngine.Networking.NetworkMessage netmsg)
        {
            var vehiclenetmsg = netmsg.ReadMessage<NetIdentityNetMessage>();
            GameObject remoteVehicle = UnityEngine.Networking.ClientScene.FindLocalObject(vehiclenetmsg.instanceId);
            InitializeInstructorVehicle(remoteVehicle);
        }

        /// <summary>
        /// Binds the instructor's vehicle on the exercise side with a load percentage of 0 and the
        /// shovel flag set to true, and passes its unload zone container to the cargo manager when
        /// it has one.
        /// </summary>
        private void InitializeInstructorVehicle(GameObject remoteGo)
        {
            if (_deformableTerrains != null && _deformableTerrains.Count > 0)
            {
                var remoteBucket = remoteGo.GetComponentInChildren<BucketManager>();
                var remoteShovel = remoteGo.GetComponentInChildren<ShovelManager>();
                var remoteParticles = remoteGo.GetComponentInChildren<AGXParticlesDetector>();

                remoteBucket?.InitializedByService(_deformableTerrains[0], _simulatorMode, 
                    0, false, false);
                remoteShovel?.InitializedByService(_shovelDescriptor.shovels[0], _deformableTerrains[0],
                    true, _simulatorMode);
                remoteParticles?.SetDeformableTerrain(_deformableTerrains[0]);

                var unloadZoneContainer = remoteGo.GetComponentInChildren<UnloadZoneContainer>();

                if(unloadZoneContainer != null)
                    sceneryCargoManager.AddedInstructorUnloadZoneContainerToSIM(unloadZoneContainer);
            }
        }

        /// <summary>
        /// Sends the netId of the main vehicle's NetworkIdentity, and only on the first call.
        /// </summary>
        private void SendNetIdVehicle()
        {
            if (!_initialrequest)
            {
                var netid = _vehicleService.MainVehicle.GetComponentInVehicle<UnityEngine.Networking.NetworkIdentity>().netId;
                netService.ClientSendMessageToServer(NetMessageType.INSTRUCTOR_VEHICLE_NETID, new NetIdentityNetMessage(netid));
                _initialrequest = true;

            }
        }

        #endregion

    }
}
