/*
 * Holds the wheel loader's cabin inputs: floats for the axes and bools for the switches. Actions
 * cover the discrete presses. The lever gear shift event passes the chosen XEGearBox lever
 * position, and the other events carry no data.
 */
namespace Mock
{
    using System;
    using UnityEngine;
    using VehicleDynamics;

    /// <summary>
    /// Mock of the wheel loader's cabin controls: the device writes the values and raises the events.
    /// </summary>
    public class MockWheelLoaderInput : MonoBehaviour
    {
        public bool externalInputsEnabled;
        public bool Ignition;
        public float Throttle;
        public float Steer;
        public float Clutch;
        public float FrontBrake;
        public float Bucket;
        public float Boom;
        public bool Parking;

        public Action EventGearUp;
        public Action EventGearDown;
        public Action<XEGearBox.LeverGears> EventLeverGearShift;
        public Action EventProgressiveGearUp;
        public Action EventProgressiveGearDown;
        public Action EventToogleThrottleLocked;
        public Action EventFloatingModeEnableToogle;

        /// <summary>
        /// Boom and bucket kickout each have the same four events, in the same order: toggle, save
        /// position, top mode and bottom mode.
        /// </summary>
        public Action EventKickoutBoomButtonToogle;
        public Action EventKickoutBoomSavePos;
        public Action EventKickoutBoomTopModeActive;
        public Action EventKickoutBoomBottomModeActive;

        public Action EventKickoutBucketButtonToogle;
        public Action EventKickoutBucketSavePos;
        public Action EventKickoutBucketTopModeActive;
        public Action EventKickoutBucketBottomModeActive;
    }
}
