/*
 * Tests AGXAssetTMStep, which spawns the AGX prefab variants of training-manager assets marked for
 * AGX physics, and tests the product installer's bindings with Algorix on and off. Program loads
 * the mine scene and builds a scene context from the given configuration file. Asset makes an
 * enabled physics asset at (1, 2, 3) turned 90 degrees about y. Prefabs are supplied with
 * Engine.AddResource under the variant names the step looks up, and a frame runs so the installers
 * bind before the step is instantiated from the container.
 */
using System;
using System.IO;
using System.Linq;
using AGXUnity;
using AGXUnity.Model;
using TellaDor.Context;
using TellaDor.Services;
using TellaDor.Services.Algoryx;
using TellaDor.Vehicles;
using TrainingManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

public class TrainingManagerTests
{
    static SceneContext Program(string configurationFile = "Configuration.json")
    {
        SceneManager.LoadScene("mine");
        var context = new GameObject("SceneContext").AddComponent<SceneContext>();
        var installers = new GameObject("Installers");
        context.Installers.Add(installers.AddComponent<JALTALORMonoInstaller>().Set("configurationFile", configurationFile));
        context.Installers.Add(installers.AddComponent<SimuMineProductInstaller>());
        return context;
    }

    static TMAsset Asset(string prefab, string name) =>
        new TMAsset { Prefab = prefab, AgxPhysics = true, Name = name, Enabled = true, Position = new Vector3(1, 2, 3), Angle = new Vector3(0, 90, 0) };

    [Fact]
    public void StepCreatesTheAGXVariantOfEachPhysicsAsset()
    {
        var context = Program();
        var terrain = new GameObject("Terrain").AddComponent<DeformableTerrain>();
        var prefab = new GameObject("Truck_PF AGX Variant");
        prefab.AddComponent<RigidBody>();
        prefab.AddComponent<MultiTag>().Tags.Add(Tags.AGXBucketProp);
        var bucket = new GameObject("Bucket");
        bucket.transform.SetParent(prefab.transform);
        bucket.AddComponent<BucketManager>();
        bucket.AddComponent<BucketParticlesDetector>();
        // The prefab is registered under its AGX variant name, while the asset below names the TM
        // variant; the step maps one name to the other.
        Engine.AddResource("Truck_PF AGX Variant", prefab);
        // The cone has no RigidBody and the crusher no MultiTag, which covers the cases where a
        // component is absent.
        var cone = new GameObject("BigCone_PF_Base_AGX_Variant");
        cone.AddComponent<MultiTag>();
        Engine.AddResource(cone.name, cone);
        var ramp = new GameObject("tolvaRamp_PF AGX Variant");
        ramp.AddComponent<RigidBody>();
        ramp.AddComponent<MultiTag>();
        Engine.AddResource(ramp.name, ramp);
        var crusher = new GameObject("Chancadora_Prop_PF_AGX_Variant");
        crusher.AddComponent<RigidBody>();
        Engine.AddResource(crusher.name, crusher);
        Engine.RunFrame();

        var step = context.Container.Instantiate<AGXAssetTMStep>();
        var exercise = new TellaDor.ExerciseConfiguration();
        var assets = exercise.ExerciseTemplate.TrainingManagerExercise.Assets;
        assets.Add(Asset("Truck_PF Variant_TM", "Truck1"));
        assets.Add(Asset("BigCone_PF", "Cone"));
        assets.Add(Asset("tolvaRamp_PF Variant_TM", "Ramp"));
        assets.Add(Asset("Chancadora_Prop_PF_Variant_TM", "Crusher"));
        // An asset with AgxPhysics false is not spawned by this step.
        assets.Add(new TMAsset { Prefab = "Truck_PF Variant_TM", AgxPhysics = false });
        var printed = Output.Of(() => step.InitializeInScene(exercise));
        // Only the cone logs a missing RigidBody, and only once.
        Assert.Single(printed.Split('\n'), line => line.Contains("Could not find AGX.Rigidbody component in TM loadable asset: BigCone_PF"));

        // Spawned objects are collected by MultiTag, so the crusher is absent, and the cone
        // appears even though it has no body.
        var spawned = GameObject.FindObjectsOfType<MultiTag>().Select(t => t.gameObject).ToArray();
        Assert.Equal(new[] { "Truck1", "Cone", "Ramp" }, spawned.Select(g => g.name));
        var truck = spawned[0];
        Assert.NotSame(prefab, truck);
        var smartAssets = ((TrainingManagerService)context.Container.Resolve<ITrainingManagerService>()).SmartObjects;
        // The first three smart objects hold the same spawned instances, in the same order.
        Assert.Equal(spawned, smartAssets.Select(a => a.ParentObject).Take(3));
        var body = truck.GetComponent<RigidBody>();
        // Asset x of 1 ends up as -1 on the native body, and the 90-degree turn gives a rotation w
        // of cos 45°, about 0.7071.
        Assert.Equal(-1, body.Native.getPosition().x);
        Assert.Equal(-1, spawned[2].GetComponent<RigidBody>().Native.getPosition().x);
        Assert.Equal(0.7071, body.Native.getRotation().w, 3);
        // The spawned bucket's manager and detector are bound to the scene's terrain.
        Assert.Same(terrain, truck.GetComponentInChildren<BucketManager>().Terrain);
        Assert.Same(terrain, truck.GetComponentInChildren<BucketParticlesDetector>().terrain);
        var collisions = (AlgoryxCollisionsService)context.Container.Resolve<IAlgoryxCollisionsService>();
        Assert.Same(truck.GetComponent<MultiTag>(), collisions.DynamicRigidBodies[body]);
        Assert.Same(spawned[2].GetComponent<MultiTag>(), collisions.DynamicRigidBodies[spawned[2].GetComponent<RigidBody>()]);
        // Three bodies are registered as dynamic, and the truck and the ramp each map to their own
        // MultiTag; finalizing removes every entry.
        Assert.Equal(3, collisions.DynamicRigidBodies.Count);

        step.FinalizeInScene();
        Assert.Empty(collisions.DynamicRigidBodies);
    }

    [Fact]
    public void AnUnmappedPrefabIsLoggedAsAnError()
    {
        var context = Program();
        Engine.RunFrame();
        var step = context.Container.Instantiate<AGXAssetTMStep>();
        var exercise = new TellaDor.ExerciseConfiguration();
        exercise.ExerciseTemplate.TrainingManagerExercise.Assets.Add(Asset("Crane_TM", "Crane"));
        var printed = Output.Of(() => step.InitializeInScene(exercise));
        // An asset name missing from the mapping dictionary is logged as an error that names the
        // asset.
        Assert.Contains("Error: Could not find \"Crane_TM\" in TM-AGX mapping dictionary", printed);
    }

    [Fact]
    public void ProductInstallerBindsTheAGXServicesWhenAlgorixIsEnabled()
    {
        var context = Program();
        Engine.RunFrame();
        var container = context.Container;
        Assert.IsType<AlgoryxCollisionsService>(container.Resolve<IAlgoryxCollisionsService>());
        Assert.IsType<VehicleFactory.AlgoryxUserVehicleFactory>(container.Resolve<IFactory<int, Action<IUserVehicle>, IUserVehicle>>());
        var initializables = container.ResolveAll<IInitializable>().Select(i => i.GetType().Name).ToArray();
        // The expected names and their order are those of the IInitializable bindings resolved
        // with Algorix enabled.
        Assert.Equal(new[] { "AlgoryxSimulationPlugin", "CargoCollisionPlugin", "SceneObjectsService", "AGXDynamicObjectsManager", "AGXStaticObjectsManager",
            "CargoIsTranslatedBetweenZonesModule", "CargoIsTranslatedCheckingDistance", "AlgoryxNetworkPhysicsManager" }, initializables);
        // The cargo modules also exist as child objects under CargoModules; Skip(1) leaves out the
        // parent itself.
        var modules = GameObject.FindObjectsOfType<Transform>().Single(t => t.name == "CargoModules");
        Assert.Equal(new[] { "CargoIsTranslatedModule", "CargoIsTranslatedCheckingDistance" },
            modules.GetComponentsInChildren<Transform>().Skip(1).Select(t => t.name));
        Assert.Contains(GameObject.FindObjectsOfType<Transform>(), t => t.name == "AGXDynamicObjectsManager");
    }

    [Fact]
    public void WithoutAlgorixOnlyThePlainNetworkPhysicsManagerIsBound()
    {
        // A copy of the configuration with Algorix_Enabled switched to false; it is deleted only
        // after the frame in which the installers run.
        var file = Path.GetTempFileName();
        File.WriteAllText(file, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Configuration.json")).Replace("\"Algorix_Enabled\": \"true\"", "\"Algorix_Enabled\": \"false\""));
        var context = Program(file);
        Engine.RunFrame();
        File.Delete(file);
        // Only the plain network physics manager is bound, and resolving the collisions service
        // throws.
        Assert.IsType<TellaDor.MultiplayerTools.NetworkPhysicsManager>(Assert.Single(context.Container.ResolveAll<IInitializable>()));
        Assert.Throws<ZenjectException>(() => context.Container.Resolve<IAlgoryxCollisionsService>());

        var ramp = new GameObject("tolvaRamp_PF AGX Variant");
        ramp.AddComponent<RigidBody>();
        ramp.AddComponent<MultiTag>();
        Engine.AddResource(ramp.name, ramp);
        var step = context.Container.Instantiate<AGXAssetTMStep>();
        var exercise = new TellaDor.ExerciseConfiguration();
        exercise.ExerciseTemplate.TrainingManagerExercise.Assets.Add(Asset("tolvaRamp_PF Variant_TM", "Ramp"));
        step.InitializeInScene(exercise);
        // Without the AGX services bound, the step still spawns the ramp with x at -1.
        Assert.Equal(-1, GameObject.FindObjectsOfType<RigidBody>().Single().Native.getPosition().x);
        step.FinalizeInScene();
    }
}
