/*
 * Builds a machine in the mine scene and checks that its ignition key, drive train and dump-body
 * controller cooperate. The hoist constraint stays locked while the engine is off and follows the
 * bucket command once it runs. A spawn locks it, then holds it at its spawned position for a time
 * before driving resumes.
 */
using AGXUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleDynamics;
using VehicleDynamics.AGX;
using VehicleDynamics.ComponentBasedModel;
using Xunit;

public class VehicleTests
{
    // A machine run by its vehicle outside test_scene: drive train, dump-body controller and ignition key.
    static (Vehicle vehicle, IgnitionKey key, DriveTrainController driveTrain, DumperController controller, Constraint hoist) Machine()
    {
        SceneManager.LoadScene("mine");
        var root = new GameObject("Machine");
        var vehicle = root.AddComponent<Vehicle>();
        var key = root.AddComponent<IgnitionKey>();
        var dynamics = new GameObject("Dynamics");
        dynamics.transform.SetParent(root.transform);
        var driveTrain = dynamics.AddComponent<ExcavatorDriveTrain>().Prefab()
            .Set("_leftHinges", new Constraint[0]).Set("_rightHinges", new Constraint[0]);
        var hoist = Host.Constraint(root.transform, "Hoist", ConstraintType.Prismatic);
        var controller = dynamics.AddComponent<DumperController>().Set("hoistPrismatic", hoist);
        // One frame runs before returning, so each test starts from a machine that has already
        // updated once.
        Engine.RunFrame();
        return (vehicle, key, driveTrain, controller, hoist);
    }

    [Fact]
    public void IgnitionKeyStartsAndStopsTheEngineAndTheControllerLocksWhileItIsOff()
    {
        var (_, key, driveTrain, controller, hoist) = Machine();
        controller.SetBucketValue(1);
        Engine.RunFrame();
        Assert.False(driveTrain.IsEngineStarted());
        Assert.True(hoist.Lock().Enable);

        key.State = IgnitionState.On;
        Engine.RunFrame();
        Assert.True(driveTrain.IsEngineStarted());
        // The hoist lags the engine by a frame, so a second frame is needed before its lock drops
        // and its speed turns positive.
        Engine.RunFrame();
        Assert.False(hoist.Lock().Enable);
        Assert.True(hoist.Speed() > 0);

        key.State = IgnitionState.Off;
        Engine.RunFrames(2);
        Assert.False(driveTrain.IsEngineStarted());
        Assert.True(hoist.Lock().Enable);
        Assert.Equal(0, hoist.Speed());
    }

    [Fact]
    public void SpawnLocksThenResetsAndTrimsForOneSecond()
    {
        var (vehicle, key, _, controller, hoist) = Machine();
        key.State = IgnitionState.On;
        controller.SetBucketValue(1);
        Engine.RunFrames(2);

        vehicle.StartSpawn();
        Engine.RunFrame();
        Assert.True(hoist.Lock().Enable);

        // The hoist is moved to 0.4 while spawning, and the lock asserted below sits at that same
        // position.
        hoist.Native().setCurrentAngle(0.4);
        vehicle.FinishSpawn();
        Assert.False(hoist.Lock().Enable);
        Assert.True(hoist.GetController<TargetSpeedController>().Enable);

        // At 0.5 s the hoist is held at 0.4. By 1.1 s in total the lock is released and the
        // earlier bucket command drives it again, so the hold ends between those two times.
        Engine.RunFor(0.5f);
        Assert.True(hoist.Lock().Enable);
        Assert.Equal(0.4f, hoist.Lock().Position);

        Engine.RunFor(0.6f);
        Assert.False(hoist.Lock().Enable);
        Assert.True(hoist.Speed() > 0);
    }
}
