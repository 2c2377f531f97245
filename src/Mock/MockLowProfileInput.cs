namespace Mock
{
    using System;
    using UnityEngine;
    using VehicleDynamics;

    /// <summary>
    /// Mock of the LPR2900's cabin controls: the device writes the values and raises the events.
    /// </summary>
    public class MockLowProfileInput : MonoBehaviour
    {
        public bool externalInputsEnabled;
        public bool Ignition;
        public float Throttle;
        public float FrontBrake;
        public float Steer;
        public float Clutch;
        public float Bucket;
        public float Boom;
        public bool Parking;

        public Action<LPR2900GearBox.LeverGears> EventGearShift;
        public Action EventDesireGearUp;
        public Action EventDesireGearDown;
        public Action EventThrottleDown;
    }
}
