namespace Mock
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Mock of the excavator's cabin controls: the device writes the values and raises the events.
    /// </summary>
    public class MockExcavatorInput : MonoBehaviour
    {
        public bool externalInputsEnabled;
        public bool Ignition;
        public float LeftTrack;
        public float RightTrack;
        public float Swing;
        public float Boom;
        public float Stick;
        public float Bucket;
        public float GearWheel;

        public Action EventGearModeChanged;
    }
}
