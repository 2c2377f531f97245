/*
 * Drives ShovelManager and the soil-particle detectors through scenes built in code. The nested
 * Shovel helper makes a terrain and a machine whose ShovelDescriptor holds shovels from
 * Host.ShovelParameters, then adds a ShovelManager with a particle weight of 20. Each test then
 * feeds particles, load percentages or mass variations and advances Engine frames. Most assertions
 * come after a frame, since detectors and managers react during the frame rather than on the call.
 * Load percentages name a shovel by ID starting at 1, while descriptor arrays are indexed from 0.
 */
using System.Linq;
using AGXUnity;
using AGXUnity.Collide;
using AGXUnity.Model;
using AGXUnity.Utils;
using Mock;
using TellaDor.Configuration;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics;
using Xunit;
using Zenject;

public class ShovelTests
{
    /// <summary>
    /// Detector is always the first shovel's detector, so AddParticles and the detector tests feed
    /// shovel ID 1 even when the descriptor holds more shovels.
    /// </summary>
    class Shovel
    {
        public DeformableTerrain Terrain;
        public ShovelManager Manager;
        public ShovelDescriptor Descriptor;
        public ShovelParticlesDetector Detector;

        public Shovel(string scene, int shovels = 1, GameObject managerObject = null)
        {
            // A null scene keeps the current scene, which the wheel-loader test needs so the
            // manager can go onto an object it built beforehand.
            if (scene != null) SceneManager.LoadScene(scene);
            Terrain = new GameObject("Terrain").AddComponent<DeformableTerrain>();
            var machine = new GameObject("Loader");
            Descriptor = machine.AddComponent<ShovelDescriptor>();
            // Shovel IDs run from 1 up to the count, so shovels: 2 gives IDs 1 and 2 at indexes 0
            // and 1.
            Descriptor.shovels = Enumerable.Range(1, shovels).Select(id => Host.ShovelParameters(machine.transform, id, Terrain)).ToArray();
            Detector = (ShovelParticlesDetector)Descriptor.shovels[0].detector;
            // Without a supplied object the manager gets its own child of the machine; a supplied
            // object receives the component where it is.
            if (managerObject == null)
            {
                managerObject = new GameObject("ShovelManager");
                managerObject.transform.SetParent(machine.transform);
            }
            // A particleWeight of 20 is the factor behind the load numbers asserted below, and two
            // downloads per frame set the emission pace in the remote-vehicle test.
            Manager = managerObject.AddComponent<ShovelManager>().Set("particleWeight", 20f).Set("shovelDescriptor", Descriptor).Set("numOfParticlesToDowloadPerFrame", 2);
        }

        /// <summary>New soil particles, in the first bucket where it is on the terrain and inShovel holds.</summary>
        public void AddParticles(int count, bool inShovel = true)
        {
            // Each particle is created on the terrain first; because of the null-conditional call
            // it stays outside any bucket if the shovel tool has not been added to the terrain.
            for (int i = 0; i < count; i++)
            {
                var particle = Terrain.Native.getSoilSimulationInterface().createSoilParticle();
                if (inShovel) Terrain.Native.getToolCollection(Detector.shovel.Native)?.getSoilParticleAggregate().getInnerBodyParticles().Add(particle);
            }
        }

        /// <summary>
        /// Index of the first active sand mound of the given shovel, or -1 when none is active.
        /// </summary>
        public int ActiveMound(int shovel = 0) => System.Array.FindIndex(Descriptor.shovels[shovel].sandMounds, m => m.activeSelf);
    }

    [Fact]
    public void ShovelLoadFollowsTheParticlesInTheBucket()
    {
        var shovel = new Shovel("test_scene", shovels: 2);
        var initializer = shovel.Terrain.gameObject.AddComponent<ShovelManagerInitializer>();
        initializer.shovelDescriptors = new[] { shovel.Descriptor };
        // Two 0.3-second runs bracket the initializer's start: parameters are still null after the
        // first run and set after the second.
        Engine.RunFor(0.3f);
        Assert.Null(shovel.Manager.ShovelParameters);
        Engine.RunFor(0.3f);
        Assert.Equal(1, shovel.Manager.GetParamID());
        Assert.Equal(0.7, shovel.Terrain.GetProperties().getSoilParticleSizeScaling(), 3);
        Assert.Equal(50, shovel.Manager.GetMaxPatricles());

        // Ten particles at weight 20 give a load of 200, and against a maximum of 50 particles, 10
        // / 50 is the normalized 0.2, reported as 20 percent optimal load.
        shovel.AddParticles(10);
        Engine.RunFrame();
        Assert.Equal(10, shovel.Manager.GetCurrentNumOfParticles());
        Assert.Equal(200, shovel.Manager.GetCurrentLoad());
        Assert.Equal(0.2f, shovel.Manager.LoadValueNormalized, 3);
        Assert.Equal(20, shovel.Manager.GetOptimalLoadPercent(), 3);

        // The configuration is injected before switching to shovel ID 2 with its maximum of 40. A
        // mass variation of 4 is then expected as load 100, which is 25 per particle rather than
        // the 20 set in the helper.
        var container = new DiContainer();
        container.Bind<IConfiguration>().FromInstance(new ProductConfiguration(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Configuration.json")));
        container.Inject(shovel.Manager);
        shovel.Manager.SetDetectorAndParameters(shovel.Descriptor.shovels[1]);
        Assert.Equal(2, shovel.Manager.GetParamID());
        Assert.Equal(40, shovel.Manager.GetMaxPatricles());
        ((ShovelParticlesDetector)shovel.Descriptor.shovels[1].detector).CallOnMassVariation(4);
        Assert.Equal(100, shovel.Manager.GetCurrentLoad());
    }

    [Fact]
    public void RemoteVehicleEmitsFromTheEmptyingPointWhileItsLoadDrops()
    {
        var shovel = new Shovel("mine");
        // The third argument is true here, so this manager runs as a remote vehicle whose load is
        // set through SetLoadPercentage with shovel ID 1.
        shovel.Manager.InitializedByService(shovel.Descriptor.shovels[0], shovel.Terrain, true, TellaDor.SimulatorModes.Mode.Instructor);
        var emitter = shovel.Descriptor.shovels[0].emptying.GetComponent<ParticleSystem>();
        // A rising load emits nothing. Only the drop from 0.5 to 0.3 starts emission, and 4
        // particles after two frames matches the two per frame given to
        // numOfParticlesToDowloadPerFrame.
        shovel.Manager.SetLoadPercentage(0.5f, 1);
        Engine.RunFrame();
        Assert.Equal(0, emitter.particleCount);

        shovel.Manager.SetLoadPercentage(0.3f, 1);
        Engine.RunFrames(2);
        Assert.Equal(4, emitter.particleCount);
    }

    [Fact]
    public void SandMoundBandsShowOneModelOfTheCurrentShovel()
    {
        var shovel = new Shovel("mine", shovels: 2);
        shovel.Manager.InitializedByService(shovel.Descriptor.shovels[0], shovel.Terrain, false, TellaDor.SimulatorModes.Mode.Instructor);
        // No mound is active right after initialization, before any load is set.
        Assert.Equal(-1, shovel.ActiveMound());
        // Each pair is a load fraction and the mound index expected for it: 0.01 shows none, 0.05
        // the first, and a load above 1, such as 1.2, the seventh.
        var bands = new (float load, int mound)[] { (0.01f, -1), (0.05f, 0), (0.2f, 1), (0.3f, 2), (0.5f, 3), (0.7f, 4), (1.0f, 5), (1.2f, 6) };
        foreach (var (load, mound) in bands)
        {
            shovel.Manager.SetLoadPercentage(load, 1);
            Assert.Equal(mound, shovel.ActiveMound());
            // At most one mound is active at a time, so each band replaces the previous one rather
            // than adding to it.
            Assert.Equal(mound < 0 ? 0 : 1, shovel.Descriptor.shovels[0].sandMounds.Count(m => m.activeSelf));
        }
        // The second argument selects shovel ID 2, which sits at index 1, and the same call leaves
        // the first shovel with no mound shown.
        shovel.Manager.SetLoadPercentage(0.5f, 2);
        Assert.Equal(-1, shovel.ActiveMound(0));
        Assert.Equal(3, shovel.ActiveMound(1));
    }

    [Fact]
    public void DetectorsReportChangesAndFindTheTerrain()
    {
        var shovel = new Shovel("mine");
        // -1 is a sentinel that no report in this test produces, so it shows whether an event
        // fired.
        float reported = -1;
        shovel.Detector.OnMassVariation += v => reported = v;
        // The shovel tool must be on the terrain first; otherwise AddParticles finds no tool
        // collection to place particles in.
        shovel.Terrain.Add(shovel.Detector.shovel);
        shovel.AddParticles(3);
        Engine.RunFrame();
        Assert.Equal(3, reported);
        reported = -1;
        // Particles left on the terrain outside the bucket do not change the bucket's mass, so no
        // event fires.
        shovel.AddParticles(2, inShovel: false);
        Engine.RunFrame();
        Assert.Equal(-1, reported);

        var zone = new GameObject("UnloadZone").AddComponent<UnloadZoneParticlesDetector>();
        zone.shovel = new GameObject("ZoneTool").AddComponent<DeformableTerrainShovel>();
        zone.terrain = shovel.Terrain;
        shovel.Terrain.Add(zone.shovel);
        zone.OnMassVariation += v => reported = v;
        // Moving two existing terrain particles into the zone tool's inner body list is enough for
        // the zone detector to report 2 on the next frame.
        var inner = shovel.Terrain.Native.getToolCollection(zone.shovel.Native).getSoilParticleAggregate().getInnerBodyParticles();
        inner.AddRange(shovel.Terrain.GetParticles().Take(2));
        Engine.RunFrame();
        Assert.Equal(2, reported);

        var bucket = new GameObject("BucketProp").AddComponent<BucketParticlesDetector>();
        // A frame alone leaves the bucket detector without a terrain; InitParticlesDetector is
        // what finds the scene's terrain.
        Engine.RunFrame();
        Assert.Null(bucket.terrain);
        bucket.InitParticlesDetector();
        Assert.Same(shovel.Terrain, bucket.terrain);
    }

    [Fact]
    public void HopperCountsEachTouchingParticleAndRemovesIt()
    {
        var shovel = new Shovel("mine");
        var hopper = new GameObject("Hopper");
        hopper.AddComponent<Box>();
        var detector = hopper.AddComponent<HopperParticlesDetector>();
        detector.terrain = shovel.Terrain;
        float count = 0;
        detector.OnMassVariation += v => count = v;
        shovel.AddParticles(3);
        Engine.RunFrame();

        // The contacts are written straight into the space's particle–geometry list, so the next
        // frame sees particles 0 and 1 touching the hopper's box and particle 2 touching another
        // box.
        var space = Simulation.Instance.Native.getSpace();
        var geometry = hopper.GetComponent<Box>().NativeGeometry.id;
        var other = new GameObject("Ground").AddComponent<Box>().GetInitialized<Box>().NativeGeometry.id;
        var particles = shovel.Terrain.GetParticles().ToArray();
        space.getParticleGeometryContacts().Add(new agx.ParticleGeometryContactPtr(particles[0].id, geometry));
        space.getParticleGeometryContacts().Add(new agx.ParticleGeometryContactPtr(particles[1].id, geometry));
        space.getParticleGeometryContacts().Add(new agx.ParticleGeometryContactPtr(particles[2].id, other));
        Engine.RunFrame();
        // Only the two hopper contacts count, and those particles are removed, which leaves
        // particle 2 on the terrain.
        Assert.Equal(2, count);
        Assert.Equal(new[] { particles[2] }, shovel.Terrain.GetParticles());

        // The reported value is a running total: one more contact raises it from 2 to 3 rather
        // than reporting 1.
        space.getParticleGeometryContacts().Add(new agx.ParticleGeometryContactPtr(particles[2].id, geometry));
        Engine.RunFrame();
        Assert.Equal(3, count);
        Assert.Empty(shovel.Terrain.GetParticles());
    }

    [Fact]
    public void SinksCountersAndRemoversTakeWhatTouchesThem()
    {
        var shovel = new Shovel("mine");
        var gbs = shovel.Terrain.Native.getSoilSimulationInterface();
        var sink = new GameObject("Sink");
        sink.AddComponent<Box>();
        sink.AddComponent<ParticleSink>().terrain = shovel.Terrain;
        var counter = new GameObject("Counter");
        counter.AddComponent<Box>();
        counter.AddComponent<ParticlesCounter>();
        var remover = new GameObject("Remover");
        remover.AddComponent<Box>();
        remover.AddComponent<ParticlesRemover>();
        var detector = new GameObject("Detector");
        detector.AddComponent<Box>();
        detector.AddComponent<SimpleParticlesDetector>();
        var group = shovel.Terrain.gameObject.AddComponent<SoilContactGroup>();
        group.CollisionGroupTag = "Soil";
        var load = new GameObject("Load").AddComponent<MultipleShovelLoad>();
        var second = new GameObject("Terrain2").AddComponent<DeformableTerrain>();
        load.terrain = new[] { shovel.Terrain, second };
        (load.terrain1, load.terrain2, load.shovel) = (shovel.Terrain, second, shovel.Detector.shovel);
        shovel.Terrain.Add(load.shovel);
        second.Add(load.shovel);
        // Key P makes one particle at height 3, the only particle in the granular system at that
        // point.
        Engine.PressKey(KeyCode.P);
        Engine.RunFrame();
        Assert.Equal(3, Assert.Single(gbs.getGranularBodySystem().getParticles()).getPosition().y);
        // The group's tag is registered as its 32-bit FNV-1a hash.
        Assert.Contains("Soil".To32BitFnv1aHash(), gbs.getCollisionGroups());

        // Creates a new soil particle and a contact between it and the target's box for the next
        // frame.
        void Touch(GameObject target)
        {
            var particle = gbs.createSoilParticle();
            Simulation.Instance.Native.getSpace().getParticleGeometryContacts()
                .Add(new agx.ParticleGeometryContactPtr(particle.id, target.GetComponent<Box>().NativeGeometry.id));
        }
        Touch(sink);
        Touch(counter);
        Touch(remover);
        // Output.Of captures what the frame prints. After that frame three of the four particles
        // are gone, and the counter both prints and stores a count of one.
        var printed = Output.Of(() => Engine.RunFrame());
        Assert.Contains("particlesCounter 1", printed);
        Assert.Equal(1, counter.GetComponent<ParticlesCounter>().numOfParticles);
        Assert.Single(gbs.getGranularBodySystem().getParticles());

        // One particle goes into the load tool's inner list on the first terrain only, so the
        // printed line shows 1 for the first terrain and 0 for the second.
        shovel.Terrain.Native.getToolCollection(load.shovel.Native).getSoilParticleAggregate().getInnerBodyParticles().Add(gbs.createSoilParticle());
        Engine.RunFor(10);
        Touch(detector);
        printed = Output.Of(() => Engine.RunFrame());
        Assert.Contains("colisiono", printed);
        Assert.Contains("p1  = 1 p2 0", printed);
    }

    [Fact]
    public void LoadingEffectsFollowTheWheelLoadersBucket()
    {
        // The shovel manager goes onto the wheel loader's Dynamics object, and no scene is loaded,
        // so the loader's objects stay in place.
        var loader = new WheelLoader<MockWheelLoaderInput, XEGearBox>();
        var shovel = new Shovel(null, managerObject: loader.Dynamics);
        shovel.Manager.InitializedByService(shovel.Descriptor.shovels[0], shovel.Terrain, false, TellaDor.SimulatorModes.Mode.Simulation);
        ParticleSystem Fx(string name) => new GameObject(name).AddComponent<ParticleSystem>();
        var (front, stones, smoke, ambient) = (Fx("Front"), Fx("Stones"), Fx("StonesSmoke"), Fx("Ambient"));
        // The FX manager gets the loader's dynamics controller and its four particle systems by
        // field name.
        var fx = new GameObject("Fx").AddComponent<ShovelFXParticlesManager>()
            .Set("dynamicsController", loader.Dynamics)
            .Set("fxPaticlesShovelFront", front).Set("fxPaticlesShovelStones", stones)
            .Set("fxPaticlesShovelStonesSmoke", smoke).Set("fxPaticlesShovelAmbiental", ambient);
        fx.fxPaticlesEnable = true;
        Engine.RunFrame();

        // A first mass of 5 starts the stones, smoke and ambient effects but not the front one.
        shovel.Detector.CallOnMassVariation(5);
        Assert.True(stones.isEmitting && smoke.isEmitting && ambient.isEmitting);
        Assert.False(front.isEmitting);

        // Stones stopped by hand stay stopped on a further rise to 8 while the loader stands
        // still. Once the body has a velocity of 2 along z, the next rise to 9 restarts them.
        stones.Stop();
        shovel.Detector.CallOnMassVariation(8);
        Assert.False(stones.isEmitting);
        loader.DriveTrain.Get<RigidBody>("_bodyRigidbody").Native.setVelocity(new agx.Vec3(0, 0, 2));
        shovel.Detector.CallOnMassVariation(9);
        Assert.True(stones.isEmitting);

        // A drop from 9 to 3 starts the front effect.
        shovel.Detector.CallOnMassVariation(3);
        Assert.True(front.isEmitting);
    }
}
