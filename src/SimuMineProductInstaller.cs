/*
 * Zenject installer that chooses the physics stack from the Algorix_Enabled configuration flag.
 * When the flag is present and true, it binds the simulation plugin for the current mode,
 * collision and cargo services, object managers, cargo zone modules, the AGX network physics
 * manager and an AGX-backed user vehicle factory. Otherwise it binds only the plain
 * NetworkPhysicsManager. Every binding is a singleton, and the components marked
 * FromNewComponentOnNewGameObject each get their own new GameObject.
 */
using System;
using AGXUnity;
using ControlBases.Log;
using TellaDor.Context;
using TellaDor.Coordinator.Models;
using TellaDor.MultiplayerTools;
using TellaDor.Plugin.Contexts;
using TellaDor.Services;
using TellaDor.Services.Algoryx;
using TellaDor.Services.Algoryx.Balancer;
using TellaDor.Services.Algoryx.Plugins;
using TellaDor.Services.Algoryx.Utils;
using Services.Instructor;
using Tellador.Arms.Services;
using Tellador.DynamicObject.Services;
using Tellador.TMEvaluations.Services;
using Tellador.TMEvaluations.Services.General;
using TellaDor.Services.Orchestrator.Plugins;
using TellaDor.Services.Orchestrator.Plugins.AlgorixPlugin;
using Tellador.Services.PayloadCalculator;
using TellaDor.Vehicles;
using TellaDor.Vehicles.PlayerControl.Controls;
using TellaDor.Vehicles.Services;
using TellaDor.Vehicles.Stability.BackLean;
using TellaDor.Vehicles.Stability.CrabEffect;
using TellaDor.Vehicles.Stability.Gyroscopic;
using TellaDor.Vehicles.Stability.MaximumTiltAngle;
using TellaDor.Vehicles.Stability.ShockLoaded;
using TellaDor.Vehicles.View;
using SimulatorTrainingMode.UserControl.MaintenanceMode.BatteryUpload;
using SimulatorTrainingMode.UserControl.MaintenanceMode.DropBolt;
using SimulatorTrainingMode.UserControl.MaintenanceMode.LubricationPoint;
using SimulatorTrainingMode.UserControl.MaintenanceMode.WheelMounting;
using SimulatorTrainingMode.UserControl.Simulation;
using TerrainMachineModeling.Services.InteractionSystem;
using UnityEngine;
using Zenject;
using Utils.Services;
using Rewired;
using Rewired.ControllerExtensions;
using Rewired.Integration.UnityUI;
using SimuMine.Services;
using SimuMine.Services.DiagnosticAlgorithmFailure;
using Tellador.Services.Camera;
using JALTALORDiagnosticFailureGenerator;
using TMC.Enums;
using TMU.Diagnostics.Models;
using UserControl.MaintenanceMode;
using VariableResolver.Zenject;
using RewiredConsts;

public class SimuMineProductInstaller : ProductInstaller
{
    [Inject] private IContextService context;

    public override void InstallBindings()
    {            

        // A missing key and a false value both take the else branch.
        if (JALTALORMonoInstaller.Configuration.TryGetValue("Algorix_Enabled", out bool algorixEnabled) && algorixEnabled)
        {
            InstallPlugins();
            InstallAlgoryxService();
            InstallDymanicObjectsService();
            InstallNetworkAGXPhysicsManager();

            // The factory builds an IUserVehicle from an int and an Action<IUserVehicle> through
            // AlgoryxUserVehicleFactory.
            Container.BindIFactory<int, Action<IUserVehicle>, IUserVehicle>().FromFactory<VehicleFactory.AlgoryxUserVehicleFactory>();
            
        }else
            InstallNetworkPhysicsManager();
    }

    private void InstallNetworkAGXPhysicsManager()
    {        
         // BindInterfacesTo exposes the manager under every interface it implements, all resolving
         // to one instance on a new GameObject.
         Container.BindInterfacesTo<AlgoryxNetworkPhysicsManager>().FromNewComponentOnNewGameObject().AsSingle();
    }

    private void InstallNetworkPhysicsManager()
    {        
        Container.Bind<NetworkPhysicsManager>().FromNewComponentOnNewGameObject().AsSingle();
        // FromResolve points IInitializable at the same singleton, so Zenject calls its Initialize
        // at startup without creating a second instance.
        Container.Bind<IInitializable>().To<NetworkPhysicsManager>().FromResolve();
    }   


    private void InstallAlgoryxService()
    {
        // Each interface of these services resolves to one shared instance.
        Container.BindInterfacesTo<AlgoryxCollisionsService>().AsSingle();
        Container.BindInterfacesTo<CargoCollisionPlugin>().AsSingle();
    }
    
    private void InstallDymanicObjectsService()
    {
        Container.BindInterfacesTo<SceneObjectsService>().AsSingle();
        Container.BindInterfacesTo<AGXDynamicObjectsManager>().FromNewComponentOnNewGameObject()
            .WithGameObjectName("AGXDynamicObjectsManager")
            .AsSingle();
        Container.BindInterfacesTo<AGXStaticObjectsManager>().AsSingle();
        
        
        // Both cargo modules are placed under a shared CargoModules group object in the scene
        // hierarchy.
        Container.BindInterfacesTo<CargoIsTranslatedBetweenZonesModule>()
            .FromNewComponentOnNewGameObject()
            .WithGameObjectName("CargoIsTranslatedModule")
            .UnderTransformGroup("CargoModules")
            .AsSingle();

        Container.BindInterfacesTo<CargoIsTranslatedCheckingDistance>()
            .FromNewComponentOnNewGameObject()
            .WithGameObjectName("CargoIsTranslatedCheckingDistance")
            .UnderTransformGroup("CargoModules")
            .AsSingle();
    }
    
    private void InstallPlugins()
    {
        // The plugin is bound for instructor, replay and simulation modes; any other mode gets no
        // simulation plugin.
        if (JALTALORMonoInstaller.SimMode.IsInstructorMode())
        {                 
            Container.BindInterfacesTo<AlgoryxSimulationPlugin>().AsSingle();
        }

        if (JALTALORMonoInstaller.SimMode.IsReplayMode())
        {
            Container.BindInterfacesTo<AlgoryxSimulationPlugin>().AsSingle();
        }

        if (JALTALORMonoInstaller.SimMode.IsSimulationMode())
        {
            Container.BindInterfacesTo<AlgoryxSimulationPlugin>().AsSingle();
        }

    }
    
    private void InstallTMUtils() 
    {
        bool tmExercise =  context.GetVariableValue<bool>("ExerciseType");
     }

}
