/*
 * Tests how DeformableTerrainAGXService sets up the terrain and shovel machines in each simulator
 * mode. The Station helper loads the mine scene, registers a terrain-material resource, installs a
 * scene context for the mode, adds a terrain, a height field and an unload-zone checker, and
 * creates the service. Machines are built afterwards, and a frame runs before InitializeInScene so
 * their components exist. Initialized bundles the checks that show a machine's shovel manager,
 * bucket manager and detector were bound to the station's terrain.
 */
using AGXUnity.Collide;
using AGXUnity.Model;
using TellaDor.Context;
using TellaDor.Services;
using TellaDor.Services.DeformableTerrains;
using TellaDor.Services.Network;
using TellaDor.Services.Network.Messages;
using TellaDor.SimulatorModes;
using TellaDor.Vehicles;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using VehicleDynamics.ComponentBasedModel;
using Xunit;
using Zenject;

public class TerrainServiceTests
{
    class Station
    {
        public SceneContext Context;
        public DeformableTerrain Terrain;
        /// <summary>
        /// The same material instance goes into the resource, so a test can check that the service
        /// applies it to the terrain by reference.
        /// </summary>
        public DeformableTerrainMaterial Material = new DeformableTerrainMaterial();
        public DeformableTerrainAGXService Service;
        public bool Ready;

        public Station(Mode mode)
        {
            SceneManager.LoadScene("mine");
            Engine.AddResource("AGXVehicleParameters", new AGXVehicleParametersData { DeformableTerrainMaterial = Material });
            Context = new GameObject("SceneContext").AddComponent<SceneContext>();
            Context.Installers.Add(new GameObject("Installer").AddComponent<JALTALORMonoInstaller>().Set("simulatorMode", mode));
            Terrain = new GameObject("Terrain").AddComponent<DeformableTerrain>();
            new GameObject("HeightField").AddComponent<HeightField>();
            new GameObject("UnloadZone").AddComponent<UnloadZoneChecker>();
            Service = NewService();
        }

        public DeformableTerrainAGXService NewService()
        {
            var services = new GameObject("Services");
            services.AddComponent<SceneryCargoManager>();
            var service = services.AddComponent<DeformableTerrainAGXService>();
            // Every service created here raises the same Ready flag, including a second one made
            // through NewService.
            service.OnServiceReady += _ => Ready = true;
            return service;
        }

        /// <summary>A machine with a shovel in its graphic model; local or remote on the network, or neither.</summary>
        public GameObject Machine(string name, bool? localPlayer)
        {
            var root = new GameObject(name);
            var vehicle = root.AddComponent<Vehicle>();
            // null adds no NetworkIdentity, false makes a remote player and true the local player.
            if (localPlayer != null) root.AddComponent<NetworkIdentity>().isLocalPlayer = localPlayer.Value;
            var graphic = new GameObject(name + "Graphic");
            graphic.transform.SetParent(root.transform);
            vehicle.Set("graphicVehicle", graphic);
            var descriptor = graphic.AddComponent<ShovelDescriptor>();
            // Each machine gets one shovel with ID 1 and no terrain; the service is expected to
            // supply the terrain.
            descriptor.shovels = new[] { Host.ShovelParameters(graphic.transform, 1, null) };
            graphic.AddComponent<ShovelManager>().Set("shovelDescriptor", descriptor);
            graphic.AddComponent<BucketManager>();
            graphic.AddComponent<UnloadZoneContainer>();
            return root;
        }

        /// <summary>
        /// A shovel counts as added when the terrain holds a tool collection for it.
        /// </summary>
        public bool HasShovel(GameObject machine) =>
            Terrain.Native.getToolCollection(machine.GetComponentInChildren<ShovelDescriptor>().shovels[0].deformableTerrainShovel.Native) != null;

        /// <summary>
        /// True when the manager holds parameter ID 1, its _isRemoteVehicle flag equals remote, and
        /// the bucket manager and the detector both point at the station's terrain.
        /// </summary>
        public bool Initialized(GameObject machine, bool remote) =>
            machine.GetComponentInChildren<ShovelManager>().GetParamID() == 1 && machine.GetComponentInChildren<ShovelManager>().Get<bool>("_isRemoteVehicle") == remote
            && machine.GetComponentInChildren<BucketManager>().Terrain == Terrain && machine.GetComponentInChildren<AGXParticlesDetector>().terrain == Terrain;
    }

    [Fact]
    public void ExerciseInitializesTheMachineAndTheInstructorsVehicleWhenItsNetIdArrives()
    {
        var station = new Station(Mode.Exercise);
        var machine = station.Machine("Loader", null);
        var instructor = station.Machine("InstructorLoader", false);
        Engine.RunFrame();
        var service = station.Service;
        // Initialization runs under a copy of the culture with comma decimals and dot grouping,
        // restored in finally. The 0.7 scaling asserted below then shows the values are read the
        // same way regardless of the current culture.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        var commaDecimals = (System.Globalization.CultureInfo)culture.Clone();
        (commaDecimals.NumberFormat.NumberDecimalSeparator, commaDecimals.NumberFormat.NumberGroupSeparator) = (",", ".");
        System.Globalization.CultureInfo.CurrentCulture = commaDecimals;
        try { service.InitializeInScene(new TellaDor.ExerciseConfiguration()); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

        Assert.True(station.Ready && service.IsServiceReady);
        Assert.Equal(new[] { station.Terrain }, service.GetDeformableTerrains());
        Assert.Single(service.GetHeightFields());
        Assert.Single(service.GetUnloadZoneCheckers());
        Assert.Equal(0.7, station.Terrain.GetProperties().getSoilParticleSizeScaling(), 3);
        Assert.Same(station.Material, station.Terrain.TerrainMaterial);
        // The machine without a network identity is set up as the local, non-remote user, with a
        // maximum of 40 particles and its sand model hidden.
        Assert.False(machine.GetComponentInChildren<ShovelDescriptor>().shovels[0].SandAmountGO.activeSelf);
        Assert.True(station.HasShovel(machine));
        Assert.True(station.Initialized(machine, remote: false));
        Assert.Equal(40, machine.GetComponentInChildren<ShovelManager>().GetMaxPatricles());
        Assert.Same(machine.GetComponentInChildren<ShovelManager>(), service.GetUserLoadManager());
        var cargo = (SceneryCargoManager)service.GetSceneryCargoManager();
        Assert.True(cargo.IsInitialized);

        // The instructor machine is initialized as remote once its netId arrives in an
        // INSTRUCTOR_VEHICLE_NETID message, and its unload-zone container becomes the one the
        // cargo manager tracks.
        var net = station.Context.Container.Resolve<INetworkMessageService>();
        net.ClientSendMessageToServer(NetMessageType.INSTRUCTOR_VEHICLE_NETID, new NetIdentityNetMessage(instructor.GetComponent<NetworkIdentity>().netId));
        Assert.True(station.Initialized(instructor, remote: true));
        Assert.Equal(new[] { instructor.GetComponentInChildren<UnloadZoneContainer>() }, cargo.UnloadZoneContainers);

        // Finalizing undoes the cargo manager's setup and drops its containers.
        service.FinalizeInScene();
        Assert.False(cargo.IsInitialized);
        Assert.Empty(cargo.UnloadZoneContainers);
    }

    [Fact]
    public void InstructorInitializesBothVehiclesAndSendsItsNetIdWhileReplayOnlyAddsShovels()
    {
        var station = new Station(Mode.Instructor);
        var remote = station.Machine("TraineeLoader", false);
        var local = station.Machine("InstructorLoader", true);
        Engine.RunFrame();
        NetIdentityNetMessage sent = null;
        // The handler is registered before initialization so that it captures the message the
        // instructor station sends.
        station.Context.Container.Resolve<INetworkMessageService>()
            .RegisterServerMessageHandler(NetMessageType.INSTRUCTOR_VEHICLE_NETID, m => sent = m.ReadMessage<NetIdentityNetMessage>());
        station.Service.InitializeInScene(new TellaDor.ExerciseConfiguration());
        Assert.True(station.HasShovel(remote));
        Assert.True(station.Initialized(remote, remote: true));
        Assert.True(station.Initialized(local, remote: false));
        Assert.True(((SceneryCargoManager)station.Service.GetSceneryCargoManager()).IsInitialized);
        // The message carries the local machine's netId.
        Assert.Equal(local.GetComponent<NetworkIdentity>().netId.Value, sent.instanceId.Value);

        // Replay mode adds the shovel to the terrain but leaves the shovel manager without
        // parameters and creates no cargo manager.
        station = new Station(Mode.Replay);
        var replayed = station.Machine("ReplayLoader", null);
        Engine.RunFrame();
        station.Service.InitializeInScene(new TellaDor.ExerciseConfiguration());
        Assert.True(station.Ready);
        Assert.True(station.HasShovel(replayed));
        Assert.Null(replayed.GetComponentInChildren<ShovelManager>().ShovelParameters);
        Assert.Null(station.Service.GetSceneryCargoManager());
    }

    [Fact]
    public void ASecondInstanceReportsFailure()
    {
        var station = new Station(Mode.Replay);
        station.Machine("ReplayLoader", null);
        // The second service is created before the frame, so both components exist when the first
        // one initializes.
        var second = station.NewService();
        Engine.RunFrame();
        station.Service.InitializeInScene(new TellaDor.ExerciseConfiguration());
        string failure = null;
        second.OnServiceFailed += (service, code, reason, message) => failure = message;
        // Ready is reset because the first service already set it; if it stays false, the second
        // service never signalled ready.
        station.Ready = false;
        second.InitializeInScene(new TellaDor.ExerciseConfiguration());
        Assert.Equal("Service DeformableTerrainAGXService has been instanced twice", failure);
        Assert.False(station.Ready || second.IsServiceReady);
    }
}
