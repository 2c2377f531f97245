namespace VehicleDynamics
{
    using System;
    using UnityEngine;

    /// <summary>
    /// The ignition key of a machine: holds the key's position and tells when it changes.
    /// </summary>
    public class IgnitionKey : MonoBehaviour, IIgnitionController
    {
        private IgnitionState _state = IgnitionState.Off;

        public event Action<IgnitionState> OnStatusChanged;

        public IgnitionState State
        {
            get => _state;
            set
            {
                if (_state == value)
                    return;

                _state = value;
                OnStatusChanged?.Invoke(_state);
            }
        }
    }
}
