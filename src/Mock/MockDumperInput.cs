namespace Mock
{
    using System;
    using UnityEngine;
    using VehicleDynamics;

    /// <summary>
    /// Mock of the 775 dumper's cabin controls: the device writes the values and raises the events.
    /// </summary>
    public class MockDumperInput : MonoBehaviour
    {
        public bool externalInputsEnabled;
        public bool Ignition;
        public float Throttle;
        public float FrontBrake;
        public bool FrontBrakeBool;
        public float Steer;
        public float Bucket;
        public bool Parking;
        public float ManualRetarder;

        public Action<GearboxAutomaticGear> EventLeverGearShift;
        public Action EventDesireGearUp;
        public Action EventDesireGearDown;
        public Action EventARCButtonDown;
        public Action EventEngineBrakeButtonDown;
        public Action EventFrontBrakesOnButtonDown;
    }
}
