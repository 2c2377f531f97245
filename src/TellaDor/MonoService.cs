namespace CirclonService
{
    using System.Linq;
    using UnityEngine;

    public delegate void ServiceReady(MonoService service);
    public delegate void ServiceInitializationFailed(MonoService service, int errorCode, int reason, string message);

    public enum ServiceInitializationFailReason { FailedForInternalError }

    /// <summary>
    /// A service of the scene that reports when it is ready or why it failed.
    /// </summary>
    public abstract class MonoService : MonoBehaviour
    {
        public abstract string ServiceName { get; }
        public abstract event ServiceReady OnServiceReady;
        public abstract event ServiceInitializationFailed OnServiceFailed;

        public bool IsServiceReady { get; protected set; }

        /// <summary>
        /// True when another instance of this service is already running in the scene.
        /// </summary>
        protected bool CheckInstance()
        {
            return FindObjectsOfType<MonoService>().Any(s => s != this && s.GetType() == GetType() && s.IsServiceReady);
        }
    }
}
