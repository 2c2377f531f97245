/*
 * Sets up the product's dependency container. The main installer loads the configuration file and
 * the simulator mode into static properties, binds those objects as instances, and binds each
 * service interface to one shared implementation. ContextService reads its variables through that
 * static configuration, so it works only after InstallBindings has run.
 */
namespace TellaDor.Context
{
    using System;
    using System.IO;
    using TellaDor.Configuration;
    using TellaDor.Services;
    using TellaDor.Services.Network;
    using TellaDor.SimulatorModes;
    using TrainingManager;
    using UnityEngine;
    using VehicleDynamics;
    using VehicleFactory;
    using Zenject;

    public interface IContextService
    {
        T GetVariableValue<T>(string name);
    }

    /// <summary>
    /// Variables of the running context, read from the product configuration.
    /// </summary>
    public class ContextService : IContextService
    {
        public T GetVariableValue<T>(string name)
        {
            // A missing key leaves the default of T, so an absent int variable reads as 0 and an
            // absent string reads as null.
            JALTALORMonoInstaller.Configuration.TryGetValue(name, out T value);
            return value;
        }
    }

    /// <summary>
    /// An installer of a product, run after the main installer.
    /// </summary>
    public abstract class ProductInstaller : MonoInstaller { }

    /// <summary>
    /// The main installer: reads the configuration, sets the simulator mode and binds the product's services.
    /// </summary>
    public class JALTALORMonoInstaller : MonoInstaller
    {
        [SerializeField] private string configurationFile = "Configuration.json";
        [SerializeField] private Mode simulatorMode = Mode.Simulation;

        public static ProductConfiguration Configuration { get; private set; }
        public static SimulatorModesService SimMode { get; private set; }

        public override void InstallBindings()
        {
            // The file sits in the program's base directory and is read at this point, so a
            // missing or malformed file stops installation.
            Configuration = new ProductConfiguration(Path.Combine(AppContext.BaseDirectory, configurationFile));
            SimMode = new SimulatorModesService(simulatorMode);

            // The container gets the same objects the static properties hold, so injected access
            // and static access always agree.
            Container.Bind<IConfiguration>().FromInstance(Configuration);
            Container.Bind<ISimulatorModes>().FromInstance(SimMode);
            // AsSingle makes one instance per container, shared by everything that resolves the
            // interface.
            Container.Bind<IVehicleService>().To<VehicleService>().AsSingle();
            Container.Bind<IVehicleConfigurationParserService>().To<VehicleConfigurationParserService>().AsSingle();
            Container.Bind<INetworkMessageService>().To<NetworkMessageService>().AsSingle();
            Container.Bind<IContextService>().To<ContextService>().AsSingle();
            Container.Bind<IGameObjectCreationService>().To<GameObjectCreationService>().AsSingle();
            Container.Bind<ITrainingManagerService>().To<TrainingManagerService>().AsSingle();
            Container.Bind<ISceneReplayService>().To<SceneReplayService>().AsSingle();
        }
    }
}
