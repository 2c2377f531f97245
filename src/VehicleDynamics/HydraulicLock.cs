namespace VehicleDynamics
{
    using UnityEngine;

    /// <summary>
    /// The cabin's hydraulic lock lever: while locked, the attachments do not move.
    /// </summary>
    public class HydraulicLock : MonoBehaviour, IHydraulicLock
    {
        [SerializeField] private bool isLocked;

        public bool IsLocked { get => isLocked; set => isLocked = value; }
    }
}
