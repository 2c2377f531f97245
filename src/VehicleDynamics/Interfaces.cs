/*
 * Shared enums and interfaces through which vehicle components expose their state: ignition key
 * position, travel speed mode, load, hydraulic lock, boom and bucket values, throttle and
 * steering; the rest are empty markers.
 */
namespace VehicleDynamics
{
    using System;

    /// <summary>
    /// IgnitionKey starts at Off and raises OnStatusChanged only when a new state differs from the
    /// current one.
    /// </summary>
    public enum IgnitionState { Off, On, Ignite }

    public interface IIgnitionController
    {
        event Action<IgnitionState> OnStatusChanged;
    }

    public enum AngularSpeedMode { TURTLE, RABBIT }

    public interface IRabbitTurtleControl
    {
        AngularSpeedMode CurrentMode { get; }
    }

    public interface ILoadManager
    {
        float LoadValueNormalized { get; }
    }

    public interface IHydraulicLock
    {
        bool IsLocked { get; }
    }

    public interface IWheelLoaderAGX
    {
        float BoomValue { get; }
        float BucketValue { get; }
    }

    public interface IThrotle
    {
        float NormalizedThrotle { get; set; }
    }

    public interface ISteer
    {
        float NormalizedSteer { get; set; }
    }

    public interface IWheelLoaderXE { }
    public interface IBucket { }
    public interface IXEBrakes { }
    public interface IEngineExtended { }
    public interface IGraderAGX { }
    public interface IVehicleRigidbody { }
    public interface IVehicleSizeQuery { }

    public struct CollisionData { }
}
